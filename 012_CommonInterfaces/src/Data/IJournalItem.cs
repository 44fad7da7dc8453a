using Common.Interfaces.Enums;
using System.Linq;

namespace Common.Interfaces.Data
{
    /// <summary> Is on two places one place is received from ncm and the other saved in database.</summary>
    public interface IJournalItem
    {
        /// <summary>
        /// The module this item belongs to.
        /// </summary>
        ModuleId ModuleId { get; set; }
        string RtfString { get; set; }
        /// <summary>
        /// IsModified is settable, so callers mark or clear changes.
        /// </summary>
        bool IsModified { get; set; }
        bool HasData { get; }
    }
}
