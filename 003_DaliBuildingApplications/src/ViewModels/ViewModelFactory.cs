/*
 * Resolves view models by type from a MEF CompositionContainer and gives activatable ones the
 * shared activate and deactivate commands. Initialise creates a single static default instance,
 * reached through DefaultFactory, which throws until then. The factory also keeps the main view
 * model, so MainView can return its view. Get<T> calls Create, which logs resolution errors and
 * returns null instead of throwing.
 */
using System;
using System.Windows.Input;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Reflection;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Dali.Common;


namespace DaliBuilding.Applications.ViewModels
{
    public class ViewModelFactory
    {
        #region Variables

        protected MainViewModel _MainViewModel;
        private CompositionContainer _Container;

        /// <summary>
        /// Set only by Initialise; calling Initialise again replaces it.
        /// </summary>
        private static ViewModelFactory _DefaultFactory;

        #endregion

        #region Constructor

        public ViewModelFactory(CompositionContainer container, ICommand activateViewCommand, ICommand deactivateViewCommand)
        {
            _Container = container;

            ActivateViewCommand = activateViewCommand;
            DectivateViewCommand = deactivateViewCommand;
        }

        #endregion


        #region Properties

        public static ViewModelFactory DefaultFactory
        {
            get
            {
                if (_DefaultFactory == null)
                {
                    // Reading DefaultFactory before Initialise throws a DaliException instead of
                    // returning null.
                    throw new DaliException("Default ViewModelFactory has not been initialised", true);
                }

                return _DefaultFactory;
            }
        }

        public MainViewModel MainViewModelInstance
        {
            get { return _MainViewModel; }
            protected set { _MainViewModel = value; }
        }

        public object MainView
        {
            get
            {
                // Null until Initialise assigns the main view model.
                if (_MainViewModel == null)
                {
                    return null;
                }

                return _MainViewModel.View;
            }
        }

        public ICommand ActivateViewCommand
        {
            get;
            protected set;
        }

        public ICommand DectivateViewCommand
        {
            get;
            protected set;
        }

        #endregion


        #region Public/Protected Methods

        public T Get<T>()
            where T : ViewModel
        {
            Type viewModelType = typeof(T);
            // Create returns null when resolution fails, and as T also yields null when the result
            // is not a T. A null result can therefore come from either case.
            ViewModel viewModel = Create(viewModelType);

            // If there is a MEF error, when T is None ViewModel, the program will
            // throw an exception here with error "Cast is not valid"
            // Solution is to ensure that T's viewmodel declare Export attribute in its declaration
            return viewModel as T;
        }

        public static void Initialise(MainViewModel mainViewModel, CompositionContainer container, ICommand activateViewCommand, ICommand deactivateViewCommand)
        {
            _DefaultFactory = new ViewModelFactory(container, activateViewCommand, deactivateViewCommand);

            // This must be done after creating the base ViewModelFactory
            _DefaultFactory.MainViewModelInstance = mainViewModel;
        }

        private ViewModel Create(Type viewModelType)
        {
            ViewModel viewModel = null;

            try
            {
                // Type.EmptyTypes selects the parameterless GetExportedValue<T>() overload.
                // MakeGenericMethod then closes it over the runtime type, because Create receives
                // a Type and not a generic argument.
                MethodInfo getExportedValueMethod = typeof(CompositionContainer).GetMethod("GetExportedValue", Type.EmptyTypes);
                MethodInfo getExportedValueOfT = getExportedValueMethod.MakeGenericMethod(viewModelType);
                // GetExportedValue throws when no export, or more than one, matches, and
                // reflection's Invoke wraps that exception in a TargetInvocationException.
                viewModel = getExportedValueOfT.Invoke(_Container, null) as ViewModel;

                if (viewModel != null)
                {
                    if (viewModel is IActivatableViewModel)
                    {
                        IActivatableViewModel activatableViewModel = viewModel as IActivatableViewModel;
                        // Every resolved activatable view model receives the factory's commands,
                        // replacing any commands it already had.
                        activatableViewModel.ActivateViewCommand = ActivateViewCommand;
                        activatableViewModel.DeactivateViewCommand = DectivateViewCommand;
                    }
                }
            }
            catch (TargetInvocationException ex)
            {
                // Try to unwrap
                DaliLogger.Error("Error on ViewModelFactory.Create()", ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                // In either catch the error is logged, and Create returns whatever viewModel
                // holds, which is null if resolution itself failed.
                DaliLogger.Error("Error on ViewModelFactory.Create()", ex);
            }

            return viewModel;
        }

        #endregion
    }
}
