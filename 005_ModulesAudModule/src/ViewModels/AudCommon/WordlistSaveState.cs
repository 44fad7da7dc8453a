/*
 * Holds optional speech test values and, on Restore, writes back only those that were set, in
 * order ear side, masking signal, level lock, then masking level, which goes to Level2.
 */
using Common.Interfaces.Enums;

namespace Modules.AudModule.ViewModels.AudCommon
{
	internal class WordlistSaveState
	{
		private readonly BaseSpeechTestViewModel m_speechTest;

		public Earside? Earside;
		public SignalType? MaskingSignalType;
		public bool? IsLevelLocked;
		public int? MaskingLevel;

		internal WordlistSaveState(BaseSpeechTestViewModel speechTest)
		{
			m_speechTest = speechTest;
		}

		public void Restore()
		{
			if (Earside.HasValue)
				m_speechTest.Earside = Earside.Value;
			if (MaskingSignalType.HasValue)
				m_speechTest.MaskingSignalType = MaskingSignalType.Value;
			if (IsLevelLocked.HasValue)
				m_speechTest.IsLevelLocked = IsLevelLocked.Value;
			if (MaskingLevel.HasValue)
				m_speechTest.Level2 = MaskingLevel.Value;
		}
	}
}
