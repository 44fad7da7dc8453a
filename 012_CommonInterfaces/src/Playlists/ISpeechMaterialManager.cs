/*
 * Exposes the known speech materials as one read-only sequence.
 */
using System.Collections.Generic;

namespace Common.Interfaces.Playlists
{
    /// <summary>Holds the speech materials.</summary>
    public interface ISpeechMaterialManager
    {
        IEnumerable<ISpeechMaterial> SpeechMaterials { get; }
    }
}
