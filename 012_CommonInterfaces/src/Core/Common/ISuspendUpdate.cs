namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A specification for updating the control in order to avoid many unnecessary updates that
    /// results in consuming a lot of processor time and/or distorted signal output.
    /// </summary>
    public interface ISuspendUpdate
    {
        /// <summary>
        /// SuspendUpdate and ResumeUpdate should be paired around a batch of property changes, so
        /// the output is rebuilt only once.
        /// </summary>
        void SuspendUpdate();
        /// <summary>
        /// When doUpdate is true (the default), the pending changes are applied on resume; pass
        /// false to skip that update.
        /// </summary>
        void ResumeUpdate(bool doUpdate = true);
        /// <summary>
        /// IsUpdateSuspended is true between SuspendUpdate and ResumeUpdate.
        /// </summary>
        bool IsUpdateSuspended { get; }
    }

}
