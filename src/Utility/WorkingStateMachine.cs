namespace LiveUpdate.Utility
{
    /// <summary>
    /// The working state of the process, with explicit values so the numbering stays stable.
    /// </summary>
    public enum WorkingStateMachine
    {
        Idle = 0,
        Pure_Checking = 1,
        Pure_Updating = 2,
        Auto_Checking = 3,
        Auto_Updating = 4,
        /// <summary>
        /// Check again after new LU installed.
        /// </summary>
        Checking_After_Updating = 5,
    }
}
