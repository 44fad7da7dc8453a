using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Rem
{
    /// <summary>
    /// Test ids use explicit numbers. Renumbering a member changes the integer its name stands for,
    /// so keep existing numbers fixed.
    /// </summary>
    [ParentEnum(typeof(TestId))]
    public enum RemTestId
    {
        /// <summary>
        /// Zero is the default of an uninitialised field, so it must stay Undefined.
        /// </summary>
        Undefined = 0,			// UN,  Undefined
		REUR = 17,				// UE,  REUR         REM Unaided Real Ear
		REUG = 18,				// UE,  REUG         REM Unaided Gain
		REIG = 19,				// UE,  REIG         REM Insert Gain

		// Client testing
		REAR = 20,				// AC,  REAR         REM Aided Real Ear
		/// <summary>
		/// Numbers 17 to 25 are fixed values. New tests go after them, not in between.
		/// </summary>
		REAG = 21,				// AC,  REAG         REM Aided Gain
		REOR = 22,				// OM,  REOR         REM Output RE
		REOG = 23,				// OM,  REOG         REM Output Gain
		REOE = 24,				// OM,  REOE         REM Output Earphone
        RECD = 25,              // UE,  RECD         REM E2E RECD

        /// <summary>
        /// Members from here on carry no short code in their comments.
        /// </summary>
        LiveSpeechMap = 26,

        HlLiveSpeechMap = 27,

        Percentiles = 28,
        MPO = 29,

        /// <summary>
        /// Slots 30 to 36 are held free so later tests can take a number without shifting the
        /// others.
        /// </summary>
        RemReserve1 = 30,		// RemReserve1
		RemReserve2 = 31,		// RemReserve2
		RemReserve3 = 32,		// RemReserve3
		RemReserve4 = 33,		// RemReserve4
		RemReserve5 = 34,		// RemReserve5
		RemReserve6 = 35,		// RemReserve6
		/// <summary>
		/// Marks the upper end of the reserved range.
		/// </summary>
		RemReserveLast = 36,	// RemReserveLast
    }
}
