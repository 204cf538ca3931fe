/*
 * Shared contracts for the application layer: small capability interfaces for bindable items,
 * service interfaces for messages, file pickers, help, busy indication, group commands and
 * controllers, and two enums. View models and controllers depend only on these shapes, and the
 * implementations are supplied separately.
 */
using System;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using Lorsalix.App.Common;
using Dali.Data;
using DaliBuilding.Applications.ViewModels;


namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Lets selection state be read and set the same way on any bindable item, whatever its
    /// concrete type.
    /// </summary>
    public interface ISelectableObject
    {
        bool IsSelected { get; set; }
    }
    /// <summary>
    /// Implemented by items that switch between the Building and Network values of ViewMode below.
    /// </summary>
    public interface ISupportMultiMode
    {
        ViewMode CurrentViewMode { get; set; }
    }

    public interface IBusyIndicator
    {
        void Show();
        void Show(string message);
        void Hide();
    }
    /// <summary>
    /// Extends the framework's IMessageService with yes/no, nullable-bool and free-text prompts.
    /// MainWindow is typed as object, and the overloads that take an owner let a caller choose a
    /// different parent window.
    /// </summary>
    public interface IDaliMessageService : IMessageService
    {
        object MainWindow { get; set; }

        bool ShowYesNoQuestion(string message);
        bool? ShowQuestion(string message);
        string ShowStringQuestion(string message);
        string ShowStringQuestion(object owner, string message);

        void ShowMessage(string message);
        void ShowWarning(string message);
        void ShowError(string message);
        void ShowError(object owner, Exception ex);
        void ShowError(Exception ex);
    }
    public interface IFileSelectionService
    {
        /// <summary>
        /// Every picker returns a FileSelectionResult rather than a bare path, and each overload
        /// differs only in which starting path or directory it accepts.
        /// </summary>
        FileSelectionResult ShowFolderSelection(string selectedPath);
        FileSelectionResult ShowExistingFileSelection(string selectedFile, string filter);
        FileSelectionResult ShowExistingFileSelection(string selectedFile, string initialDirectory, string filter);
        FileSelectionResult ShowFileSelection(string initialDirectory, string filter);
        FileSelectionResult ShowSaveFileSelection(string suggestedFile, string initialDirectory, string filter);
    }
    public interface IGroupCommandsService
    {
        object MainWindow { get; set; }
        /// <summary>
        /// Produces the command text for one group, identified by a byte id within the given
        /// controller.
        /// </summary>
        string GetGroupCommandString(ControllerInfo info, byte groupID);
    }
    public interface IHelpFileService
    {
        /// <summary>
        /// Help is pointed at a file once, and a temporary context id is set and cleared separately
        /// from the current context. ShowHelp can also open an explicit topic.
        /// </summary>
        void Initialise(string helpFilePath);

        void SetCurrentContext(int topicId);
        void ClearCurrentContext();

        void SetTemporaryContextId(int topicId);
        void ClearTemporaryContextId();

        void ShowHelp();
        void ShowHelp(int topicId);
    }
    public interface IControllerService
    {
        /// <summary>
        /// SaveNewController reports success as a bool. The two events use the
        /// NewControllerAddedHandler and ControllerMarkedOnline delegates declared in the
        /// ViewModels namespace.
        /// </summary>
        bool SaveNewController(ControllerInfo newControllerInfo);
        event NewControllerAddedHandler OnNewControllerAdded;

        void MarkAsOnline(ControllerInfo controller);
        event ControllerMarkedOnline OnControllerMarkedOnline;
    }

    public enum ViewMode
    {
        Building,
        Network
    }
    public enum SyncDataSource
    {
        Controller,
        Database,
        UserDefined,
        None
    }
}
