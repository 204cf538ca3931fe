using Lorsalix.App.Common;
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    /// <summary>
    /// Line Tree View item.
    /// </summary>
    public class LineTreeViewItem : AbstractTreeViewItem<LineInfo>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LineTreeViewItem class.
        /// </summary>
        /// <param name="lineInfo">Line (Data) for this item.</param>
        /// <param name="master">Tree View item to which this object belongs. Only one item can be top-level at a time.</param>
        /// <param name="parent">The parent item for this Tree View item. Can be null.</param>
        public LineTreeViewItem(LineInfo lineInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(lineInfo, master, parent)
        {
            // Shows the controller's own name for this line. Any Line value other than LineA takes
            // the LineB name. lineInfo and lineInfo.Controller must not be null, or this throws
            // NullReferenceException.
            _Label = lineInfo.Line == DaliLine.LineA ? lineInfo.Controller.LineA : lineInfo.Controller.LineB;
            _Icon = "/images/line_ico.png";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Line (A or B) for this item.
        /// </summary>
        public DaliLine Line { get; protected set; }

        /// <summary>
        /// Gets the type of object represented by this Tree View item. 
        /// E.g, Site, Controller, Line... or Unknown if it's impossible to identify.
        /// </summary>
        public override TreeViewItemType ItemType { get { return TreeViewItemType.Line; } }
        #endregion
    }
}
