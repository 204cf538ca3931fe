using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Opens the program's help file (Windows HTML Help) at a topic: the temporary context of an
    /// open dialog before the current context of the active screen, else the contents.
    /// </summary>
    [Export(typeof(IHelpFileService))]
    public class HelpFileService : IHelpFileService
    {
        private string _HelpFilePath;
        private int? _CurrentContextId;
        private int? _TemporaryContextId;

        public void Initialise(string helpFilePath)
        {
            _HelpFilePath = helpFilePath;
        }

        public void SetCurrentContext(int topicId)
        {
            _CurrentContextId = topicId;
        }

        public void ClearCurrentContext()
        {
            _CurrentContextId = null;
        }

        public void SetTemporaryContextId(int topicId)
        {
            _TemporaryContextId = topicId;
        }

        public void ClearTemporaryContextId()
        {
            _TemporaryContextId = null;
        }

        public void ShowHelp()
        {
            var topicId = _TemporaryContextId ?? _CurrentContextId;
            if (topicId.HasValue)
            {
                ShowHelp(topicId.Value);
            }
            else
            {
                Help.ShowHelp(null, _HelpFilePath);
            }
        }

        public void ShowHelp(int topicId)
        {
            Help.ShowHelp(null, _HelpFilePath, HelpNavigator.TopicId, topicId.ToString());
        }
    }
}
