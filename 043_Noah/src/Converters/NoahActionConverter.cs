using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Noah.Common;
using Noah.Enums;
using NoahData;

namespace Noah.Converters
{
    /// <summary>
    /// Moves a session into a Noah action and back: the private data holds the whole session, the
    /// public data the Noah XML that other modules read (HIT data: the HIT standard XML).
    /// </summary>
    internal static class NoahActionConverter
    {
        public static bool PopulateAction(NoahSession session, Himsa.Noah.Modules.Action action)
        {
            using (var stream = new MemoryStream())
            {
                if (!session.SaveBackup(stream, true))
                {
                    return false;
                }

                session.PrivateData.SessionData = stream.ToArray();
            }

            action.SetPrivateData(session.PrivateData.Data);
            if (session.ModuleId == ModuleId.Hit)
            {
                action.SetPublicData(Encoding.UTF8.GetBytes(HitDataSetConverter.GenerateXml(session).ToString()));
            }

            return true;
        }

        /// <summary>
        /// Another action to store in place of the given one; none is needed for these modules.
        /// </summary>
        public static Himsa.Noah.Modules.Action ConvertSaveAction(ModuleId moduleId, Himsa.Noah.Modules.Action action) => null;

        /// <summary>
        /// The data sets read from an action's public data; null when it holds none, empty when its
        /// data type has no reader here.
        /// </summary>
        public static IEnumerable<IDataSet> ParseAction(Himsa.Noah.Modules.Action action, NoahHelper noahHelper)
        {
            var data = action.GetPublicData();
            if (data == null || data.Length == 0)
            {
                return null;
            }

            switch ((NoahDataTypeCode)action.DataType.Code)
            {
                case NoahDataTypeCode.HitLeft:
                case NoahDataTypeCode.HitRight:
                    using (var stream = new MemoryStream(data))
                    {
                        return HitDataSetConverter.GetDataSet(XElement.Load(stream));
                    }
                default:
                    return Enumerable.Empty<IDataSet>();
            }
        }
    }
}
