namespace Common.Interfaces.Data
{
    /// <summary>
    /// Result of IDatabase.Connect. Only Ok means connected.
    /// </summary>
    public enum ConnectionResult
    {
        Undefined,
        Ok,
        Canceled,
        NotRegistered,
        Failed
    }
}
