/*
 * Keeps optional copies of a speech test's ear side, masking signal type, level lock and masking
 * level, and later writes the ones that hold a value back onto the test given to the constructor.
 */
using Common.Interfaces.Enums;

namespace Modules.AudBaseModule.ViewModels;

/// <summary>
/// A utility class to store the settings of a speech audiometry test to restore later.
/// </summary>
internal class WordlistSaveState
{
    public Earside? Earside;
    public SignalType? MaskingSignalType;
    public bool? IsLevelLocked;
    public int? MaskingLevel;

    private readonly BaseSpeechTestViewModel m_speechTest;

    internal WordlistSaveState(BaseSpeechTestViewModel speechTest)
    {
        m_speechTest = speechTest;
    }

    /// <summary>
    /// Null fields leave the matching test property unchanged, in the order ear side, signal type,
    /// lock, level.
    /// </summary>
    public void Restore()
    {
        if (Earside.HasValue)
            m_speechTest.Earside = Earside.Value;

        if (MaskingSignalType.HasValue)
            m_speechTest.MaskingSignalType = MaskingSignalType.Value;

        if (IsLevelLocked.HasValue)
            m_speechTest.IsLevelLocked = IsLevelLocked.Value;

        // The masking level goes into the test's Level2.
        if (MaskingLevel.HasValue)
            m_speechTest.Level2 = MaskingLevel.Value;
    }
}
