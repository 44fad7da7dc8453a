namespace Common.Data.Common
{
    using global::Common.Interfaces.Data;

    using Seldavex.MvvmTools.Collections.Interfaces;
    using Seldavex.MvvmTools.Helpers.Implementations;

    using Newtonsoft.Json;

    /// <summary>
    /// Class SimpleClient.
    /// Implements the <see cref="Client" />
    /// </summary>
    /// <seealso cref="Client" />
    public class SimpleClient : Client
    {
        /// <summary>
        /// Gets the sessions.
        /// </summary>
        /// <value>The sessions.</value>
        [JsonIgnore]
        [CloneIgnore]
        public override IObservableCollection<ISession?> Sessions => null;
        /// <summary>
        /// Gets the journals.
        /// </summary>
        /// <value>The journals.</value>
        [JsonIgnore]
        [CloneIgnore]
        public override IObservableCollection<IJournal> Journals => null;
    }
}
