namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Defines the test result for a specific milestones
    /// </summary>
    public enum VRAResult
    {
        /// <summary>
        /// Later values are implicit from 1; keep the order for stored results.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Conditioning response
        /// </summary>
        Conditioning,

        /// <summary>
        /// Response observed
        /// </summary>
        Present,

        /// <summary>
        /// No response observed
        /// </summary>
        Absent,

        /// <summary>
        /// Uncertain response
        /// </summary>
        Uncertain,

        /// <summary>
        /// Puppet
        /// </summary>
        Puppet,

        /// <summary>
        /// Placeholder
        /// </summary>
        Placeholder,

        /// <summary>
        /// No response; the play was stopped
        /// </summary>
        NoResponseStopPlay,

        /// <summary>
        /// No response up to the output limit
        /// </summary>
        Limit,

        /// <summary>
        /// The logged trial is pruned from the scoring
        /// </summary>
        Prune

    }
}
