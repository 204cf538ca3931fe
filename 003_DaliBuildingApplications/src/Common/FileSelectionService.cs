using System.ComponentModel.Composition.Hosting;
using Dali.Common;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Result returned by the File Selection Service.
    /// </summary>
    public class FileSelectionResult
    {
        #region Constructor and destructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileSelectionResult()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Whether the file selections is successful
        /// </summary>
        private bool _SelectionSuccessful;
        /// <summary>
        /// Defaults to false, so a result reports an unsuccessful selection until a caller sets it.
        /// </summary>
        public bool SelectionSuccessful
        {
            get
            {
                return _SelectionSuccessful;
            }
            set
            {
                _SelectionSuccessful = value;
            }
        }

        /// <summary>
        /// The path selected by the user.
        /// </summary>
        public string SelectedPath { get; set; }

        #endregion
    }


    /// <summary>
    /// Helper class to retrieve the implementation of <see cref="IFileSelectionService"/>.
    /// </summary>
    public class FileSelectionServiceHelper
    {
        private static IFileSelectionService _FileSelectionService;
        /// <summary>
        /// Null until Initialise has run.
        /// </summary>
        public static IFileSelectionService DefaultService
        {
            get
            {
                return _FileSelectionService;
            }
        }

        public static void Initialise(CompositionContainer container)
        {
            // GetExportedValue throws unless the container holds exactly one IFileSelectionService
            // export. Calling Initialise again replaces the stored service.
            _FileSelectionService = container.GetExportedValue<IFileSelectionService>();
        }
    }
}
