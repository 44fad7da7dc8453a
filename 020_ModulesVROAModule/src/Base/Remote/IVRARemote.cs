/*
 * Local operations for starting and stopping the VRA session and for loading and showing reward
 * files.
 */
using Common.Interfaces.Enums;

namespace Modules.VROAModule.Base.Remote
{
    public interface IVRARemote
    {
        /// <summary>
        /// Returns the screen sides that are available for rewards once VRA starts.
        /// </summary>
        ScreenSide[] StartVRA();
        void StopVRA();
        void ShowReward(ScreenSide screenSide, string fileName, int rewardLength);
        void LoadReward(string fileName);
    }
}
