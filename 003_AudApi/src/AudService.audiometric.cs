namespace AudApi
{
    using System;
    using Common.Interfaces.Comm;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Helpers;
    using Common.Interfaces.Morpheus;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Hardware;

    using Common.Data.Aud.Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Data;
    using System.ServiceModel;
    using Common.Config.TestSettings.Aud.Common;
    using Seldavex.MvvmTools.Services;
    using Common.Data.Aud.Audiometry;
    using Common.Interfaces.Settings;
    using System.Security.Policy;
    using Common.Data.Aud.APHTone;

    internal partial class AudService : MarshalByRefObject, IAudService
    {
        public bool HasDatabase => this.Database.DatabaseType != DatabaseType.EmbeddedDatabase;
    }
}
