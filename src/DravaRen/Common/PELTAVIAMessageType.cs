namespace DravaRen.Common
{
    /// <summary>
    /// The kind of a log message (LogServiceHelper.Log's second argument, by name).
    /// </summary>
    public enum PELTAVIAMessageType
    {
        Error,
    }
}
