/*
 * Wraps a raw object with an id, a description and a selection flag for selection lists. Through
 * the Model base, each setter raises PropertyChanged only when the value actually changes.
 */
using System.Waf.Foundation;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Selection UI object generic wrapper
    /// </summary>
    public class SelectableObject<T> : Model, ISelectableObject where T : class
    {
        protected int _Id;
        protected string _Description;
        protected bool _IsSelected;
        protected T _RawObject;

        public int Id
        {
            get { return _Id; }
            set
            {
                // Setting the same id again raises no notification, so bound views are not
                // refreshed.
                if (_Id != value)
                {
                    _Id = value;
                    RaisePropertyChanged(() => Id);
                }
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no change.
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public T RawObject
        {
            get { return _RawObject; }
            set
            {
                // T is only constrained to class, so != here compares references. Assigning a
                // different but equal object therefore still raises a change.
                if (_RawObject != value)
                {
                    _RawObject = value;
                    RaisePropertyChanged(() => RawObject);
                }
            }
        }
    }
}
