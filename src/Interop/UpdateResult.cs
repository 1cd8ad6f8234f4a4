namespace LiveUpdate.Interop
{
    /// <summary>
    /// Result codes of a check, as the main window receives them with message 1124; the
    /// engine's failures take the 0x700010xx form that the main window's switch reads.
    /// </summary>
    public enum UpdateResult : uint
    {
        SUCCESS = UpdateConstants.DEF_ERROR_SUCCESS,
        INTERNET_NOT_AVAILABLE = 0x70001004,
        /// <summary>
        /// The item buffer was too small for the engine's answer, so the call is made again.
        /// </summary>
        NOT_COMPLETED = 0x70001001,
    }

    /// <summary>
    /// Restart flags of UpdateWrapper.Update, combined with +.
    /// </summary>
    public static class RESTART_FLAG
    {
        public const uint DURING_UPDATE = 0x01;
        public const uint AFTER_UPDATE = 0x02;
    }

    public enum SWITEM_SEVERITY
    {
        SWITEM_SEVERITY_CRITICAL = UpdateConstants.DEF_SEVERITY_CRITICAL,
    }
}
