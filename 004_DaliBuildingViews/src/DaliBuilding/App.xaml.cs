/*
 * Starts the WPF application by setting a default window style, hooking three global
 * unhandled-exception sources and building a MEF container from six assembly catalogs. It then
 * resolves the application controller and calls Initialise followed by Run. A startup failure is
 * logged and shown, and the app shuts down. Exceptions from the hooked sources go to
 * HandleException, which logs them and, unless the process is terminating, opens the feedback
 * dialog or a plain error message.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Controllers;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Properties;
using Dali.Common;
using System.Diagnostics;
using System.Waf.Applications;
using Lorsalix.App.UI.WPF.Helper;
using Lorsalix.App.Common;

namespace DaliBuilding
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private CompositionContainer container;
        private IApplicationController controller;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Implicit styles match only the exact type, so classes derived from Window would not
            // pick up the Window style from the application resources. Overriding the default
            // applies that style to every subclass. FindResource throws if no such resource
            // exists.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = FindResource(typeof(Window)) });
            //... register with dispatcher's unhandled exception event and store dispatcher object
            this.DispatcherUnhandledException += this.AppDispatcherUnhandledException;

            //... for exceptions in app domain that aren't caught
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;

            //handler exception from aggregate async calls
            TaskScheduler.UnobservedTaskException += AppUnobservedTaskException;
            
            //--------------MEF----------------
            AggregateCatalog aggrCatalog = new AggregateCatalog();
            aggrCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Controller).Assembly));
            aggrCatalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
            aggrCatalog.Catalogs.Add(new AssemblyCatalog(typeof(IApplicationController).Assembly));
            aggrCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Dali.Common.IData).Assembly));
            aggrCatalog.Catalogs.Add(new AssemblyCatalog(typeof(SimpleWizard.Presentations.Views.MainView).Assembly));
            aggrCatalog.Catalogs.Add(new AssemblyCatalog(typeof(SimpleWizard.Applications.Controllers.ApplicationController).Assembly));
            container = new CompositionContainer(aggrCatalog);
            var batch = new CompositionBatch();
            // Registers the container as an export of itself, so composed parts can import it and
            // resolve further parts.
            batch.AddExportedValue(container);
            container.Compose(batch);
            
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;

            // OnStartup runs on the UI thread, so this is the dispatcher's context. It is stored
            // before Initialise and Run, so it is already set when they execute.
            ThreadContextHelper.UserInterfaceContext = SynchronizationContext.Current;


            // This call lies outside the try block, so an export that cannot be resolved is not
            // reported through the startup messages below.
            controller = container.GetExportedValue<IApplicationController>();
            try
            {
                controller.Initialise();
                controller.Run();
            }
            catch (DaliException ex)
            {
                DaliLogger.Error("Fail to start DALIBuildings.", ex);
                // A DaliException message is shown as is, and {0} is a line break used twice to
                // leave a blank line before the reason.
                ShowError(string.Format("Fail to start DALIBuildings. {0}{0}Reason: {1}", Environment.NewLine, ex.Message));
                this.Shutdown();
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Fail to start DALIBuildings.", ex);
                // Any other exception shows only the generic UnknownError text, while the full
                // exception goes to the log.
                ShowError(string.Format("Fail to start DALIBuildings. {0}{0}Reason: {1}", Environment.NewLine, DaliBuilding.Properties.Resources.UnknownError));
                this.Shutdown();
            }
        }

        protected override void OnLoadCompleted(NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // The controller is shut down before the container because disposing the container
            // disposes the parts it created.
            this.controller.Shutdown();
            this.container.Dispose();
            base.OnExit(e);
        }

        private void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception, isTerminating: false);
            // Marking the exception handled keeps the dispatcher loop, and so the application,
            // running.
            e.Handled = true;
        }

        private static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be a non-Exception object, in which case null is passed and
            // HandleException does nothing.
            HandleException(e.ExceptionObject as Exception, e.IsTerminating);
        }

        private static void AppUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs eventArgs)
        {
            // Marking the exception observed stops the runtime from escalating it. Of the
            // aggregate, only its first inner exception is reported.
            eventArgs.SetObserved();
            // exceptions from aggregate exceptions won't be wrapped with DaliException
            // there is no way to know which async operation causes the error
            HandleException(eventArgs.Exception.InnerException ?? eventArgs.Exception, isTerminating: false);
        }

        private static void HandleException(Exception e, bool isTerminating)
        {
            if (e != null)
            {
                System.Diagnostics.Trace.TraceError(e.ToString());
                DaliLogger.Error("Unhandled error.", e);
                // When the process is terminating, the error is only traced and logged, and no
                // feedback dialog is requested.
                if (!isTerminating)
                {
                    CommandHelper.Execute(() =>
                    {
                        ShowErrorReportingDialog();
                    });
                }
            }
        }

        private static void ShowErrorReportingDialog()
        {
            try
            {
                // A null view model, or any exception while preparing or showing the dialog, falls
                // back to the plain UnknownError message. That failure is logged rather than
                // passed back to the exception handlers.
                var userFeedback = ViewModelFactory.DefaultFactory.Get<UserFeedbackViewModel>();
                if (userFeedback != null)
                {
                    userFeedback.ResetMessage("An unexpected error has occured");

                    var owner = ViewModelFactory.DefaultFactory.MainView;
                    userFeedback.ShowDialog(owner);
                }
                else
                {
                    ShowError(DaliBuilding.Properties.Resources.UnknownError);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Failed to show Error Reporting dialog on unhandled exception.", ex);
                ShowError(DaliBuilding.Properties.Resources.UnknownError);
            }
        }

        private static void ShowError(string message)
        {
            // No message service may be registered yet early in startup, so a plain MessageBox
            // titled with the product name is used instead.
            if (MessageServiceHelper.DefaultService != null)
            {
                // display error message using registered default service
                MessageServiceHelper.DefaultService.ShowError(message);
            }
            else
            {
                // display hard written message
                MessageBox.Show(message, ApplicationInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
