namespace DALIUDPData
{
    /// <summary>
    /// Constants of the controller's trace records.
    /// </summary>
    public static class DALIConst
    {
        /// <summary>
        /// The value of a group settings action, in the order ActionCollection offers them.
        /// </summary>
        public enum AssignmentType
        {
            SetOverride = 0,
            ClearOverride = 1,
            ClearOverrideWithRecall = 2,
            SetOccupied = 3,
            ClearOccupied = 4,
        }
    }
}
