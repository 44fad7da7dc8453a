namespace Common.Interfaces.Data
{
    /// <summary>
    /// Result of IDatabase.Connect. Only Success means connected.
    /// </summary>
    public enum ConnectionResult
    {
        Undefined,
        Success,
        Canceled,
        NotRegistered,
        Failed
    }
}
