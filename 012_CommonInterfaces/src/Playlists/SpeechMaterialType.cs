/*
 * Kinds of speech material, as held in ISpeechMaterial.Type.
 */
namespace Common.Interfaces.Playlists
{
    public enum SpeechMaterialType
    {
        WordList,
        QuickSIN,
    }
}
