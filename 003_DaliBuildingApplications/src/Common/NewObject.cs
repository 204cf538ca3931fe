using System.Waf.Foundation;
using Dali.Common;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// A helper object to encapsulate a new data object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NewObject<T> : Model where T : IData
    {
        protected bool _ShouldSaveToDatabase;

        /// <summary>
        /// Outside callers can only set Object here. Subclasses may replace it, which raises no
        /// PropertyChanged.
        /// </summary>
        public NewObject(T newObject)
        {
            Object = newObject;
        }

        /// <summary>
        /// The flag that indicates whether the object has to be saved to database
        /// </summary>
        public bool ShouldSaveToDatabase
        {
            get { return _ShouldSaveToDatabase; }
            set
            {
                // Assigning the current value again raises no PropertyChanged.
                if (_ShouldSaveToDatabase != value)
                {
                    _ShouldSaveToDatabase = value;
                    RaisePropertyChanged(() => ShouldSaveToDatabase);
                }
            }
        }

        /// <summary>
        /// The object being created
        /// </summary>
        public T Object { get; protected set; }
    }
}
