/*
 * Reads the stored common audiogram for one ear from the active Aud session and turns it into
 * frequency and level points. It also reports whether the database in use is anything other than
 * SQLite.
 */
namespace AudApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Interfaces.Core.Aud;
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
    using System.Security.Policy;

    internal partial class AudService : MarshalByRefObject, IAudService
    {
        public bool HasDatabase => this.Database.DatabaseType != DatabaseType.SQLite;

        /// <summary>
        /// Each call overwrites the cached m_audData entry for the ear. With no session, no
        /// audiometry data set or no audiogram, the result is an empty list and never null.
        /// </summary>
        public IList<AudDataPoint> GetAudiogram(Earside earside)
        {
            ISession session = this.m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
            AudiometryCurveData audiogram = session?.OfType<AudiometryDataSet>().FirstOrDefault()?.GetCommonAudiogram(earside);
            this.m_audData[earside] = audiogram?.Select(p => new AudDataPoint(p.Frequency, p.Level)).ToList() ?? new List<AudDataPoint>();
            return this.m_audData[earside];
        }
    }
}
