namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The type of the database
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// No database is used
        /// </summary>
        None = 1,

        /// <summary>
        /// Sqlite is used
        /// </summary>
        SQLite = 2,

        /// <summary>
        /// SqlExpress is used
        /// </summary>
        SQLExpress = 3,

        /// <summary>
        /// OtoAccess is used
        /// </summary>
        OtoAccess = 4,

        /// <summary>
        /// Noah4 is used
        /// </summary>
        Noah = 5,

        /// <summary>
        /// PostgreSQL is used
        /// </summary>
        PostgreSQL = 6
    }
}
