namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// A single item in the navigation path.
    /// </summary>
    public class NavigationPathItem
    {
        /// <summary>
        /// Text to display.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The view the navigation path belongs to.
        /// </summary>
        public string ViewId { get; set; }

        /// <summary>
        /// Determine whether this is the last item.
        /// </summary>
        public bool IsLastItem { get; set; }
    }
}
