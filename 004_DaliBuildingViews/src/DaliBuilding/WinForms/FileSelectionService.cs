/*
 * Shows Windows Forms folder, open and save dialogs and reports each outcome as a
 * FileSelectionResult, exported to MEF under IFileSelectionService. The public methods only
 * forward their arguments to two private helpers, one for opening and one for saving. Each dialog
 * maps OK to a successful result that holds the chosen path. Any other outcome, such as Cancel,
 * becomes an unsuccessful result with an empty path.
 */
using DaliBuilding.Applications.Common;
using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace DaliBuilding.WinForms
{
    [Export(typeof(IFileSelectionService))]
    public class FileSelectionService : IFileSelectionService
    {
        public FileSelectionResult ShowFolderSelection(string selectedPath="")
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // An empty path leaves the dialog at its default starting folder.
            if (!string.IsNullOrEmpty(selectedPath))
            {
                dialog.SelectedPath = selectedPath;
            }
            DialogResult result = dialog.ShowDialog();
            FileSelectionResult selectionResult = null;
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                selectionResult = new FileSelectionResult
                {
                    SelectedPath = dialog.SelectedPath,
                    SelectionSuccessful = true
                };
            }
            else
            {
                selectionResult = new FileSelectionResult
                {
                    SelectedPath = string.Empty,
                    SelectionSuccessful = false
                };
            }
            return selectionResult;
        }

        private FileSelectionResult DoShowFileSelection(string selectedFile = "", string filter = "", string initialDirectory = "")
        {
            // Filter uses the Windows Forms label|pattern format, and an empty string shows all
            // files. With Multiselect off, FileName holds the single chosen file.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = filter,
                Multiselect = false
            };
            if (!string.IsNullOrEmpty(selectedFile))
            {
                // The two blocks run in order, so when both a file and a directory are given, the
                // directory block wins and CheckFileExists ends up false. With only a file given,
                // the dialog requires that the typed name exists.
                dialog.CheckFileExists = true;
                dialog.FileName = selectedFile;
            }
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                dialog.CheckFileExists = false;
                dialog.InitialDirectory = initialDirectory;
            }
            DialogResult result = dialog.ShowDialog();
            FileSelectionResult selectionResult = null;
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                selectionResult = new FileSelectionResult
                {
                    SelectedPath = dialog.FileName,
                    SelectionSuccessful = true
                };
            }
            else
            {
                selectionResult = new FileSelectionResult
                {
                    SelectedPath = string.Empty,
                    SelectionSuccessful = false
                };
            }
            return selectionResult;
        }

        private FileSelectionResult DoShowSaveFileSelection(string suggestedFile = "", string filter = "", string initialDirectory = "")
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = filter
            };
            // Empty arguments keep the dialog defaults, so no name is suggested and the usual
            // starting folder is used.
            if (!string.IsNullOrEmpty(suggestedFile))
            {
                dialog.FileName = suggestedFile;
            }
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            DialogResult result = dialog.ShowDialog();
            FileSelectionResult selectionResult = null;
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                selectionResult = new FileSelectionResult
                {
                    SelectedPath = dialog.FileName,
                    SelectionSuccessful = true
                };
            }
            else
            {
                selectionResult = new FileSelectionResult
                {
                    SelectedPath = string.Empty,
                    SelectionSuccessful = false
                };
            }
            return selectionResult;
        }

        public FileSelectionResult ShowExistingFileSelection(string selectedFile, string filter)
        {
            // No initial directory is passed, so with a non-empty file the dialog requires that
            // the chosen file exists.
            return DoShowFileSelection(selectedFile, filter);
        }

        public FileSelectionResult ShowExistingFileSelection(string selectedFile, string initialDirectory, string filter)
        {
            return DoShowFileSelection(selectedFile, filter, initialDirectory);
        }

        public FileSelectionResult ShowFileSelection(string initialDirectory, string filter)
        {
            // No file is preselected. A non-empty directory sets CheckFileExists false, so any
            // typed name is accepted.
            return DoShowFileSelection(initialDirectory: initialDirectory, filter: filter);
        }

        public FileSelectionResult ShowSaveFileSelection(string suggestedFile, string initialDirectory, string filter)
        {
            return DoShowSaveFileSelection(suggestedFile: suggestedFile, initialDirectory: initialDirectory, filter: filter);
        }


    }
}
