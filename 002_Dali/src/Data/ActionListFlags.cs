namespace Dali.Data
{
    /// <summary>
    /// The flags of an action list (ActionList.Flags), sent to the controller with the list
    /// (DaliSocket.PrimeList).
    /// </summary>
    public enum ActionListFlags : short
    {
        /// <summary>
        /// The list starts at its first command; a new list is given it.
        /// </summary>
        FirstCommand = 1
    }
}
