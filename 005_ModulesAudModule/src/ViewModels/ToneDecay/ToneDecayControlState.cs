/*
 * Names tone decay control states: awaiting push, release, or presentation.
 */
using Common.Interfaces.Data;

namespace Modules.AudModule.ViewModels.ToneDecay
{
	public enum ToneDecayControlState
	{
		WaitingForPush,
		WaitingForRelease,
		WaitingToPresent,
	}
}
