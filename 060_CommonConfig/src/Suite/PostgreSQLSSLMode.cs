namespace Common.Config.Suite
{
    /// <summary>
    /// Whether the PostgreSQL connection uses SSL; Disable is the value of an unset field.
    /// </summary>
    public enum PostgreSQLSSLMode
    {
        Disable,
        Prefer,
        Require
    }
}
