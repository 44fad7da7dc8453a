/*
 * Names SISI control states: waiting, presenting, and ending.
 */
using Common.Interfaces.Data;

namespace Modules.AudModule.ViewModels.Sisi
{
	public enum SisiControlState
	{
		Waiting,
		Present,
		Ending
	}
}
