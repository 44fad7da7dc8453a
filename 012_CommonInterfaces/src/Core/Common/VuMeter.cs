using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using System;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Delegate to capture new level events from a level meter.
    /// </summary>
    public delegate void VuLevelChangedDelegate(InputType signal, double level);

    /// <summary>
    /// Provides the input level of a paticular input on the audiometer.
    /// </summary>
    public interface IVuMeter
    {
        /// <summary>
        /// Specifies how often the new vu level event is called. Since it requires writing data to the transducer
        /// using this ageressive time less than 10 ms can cause problems. Use not less than 10 ms.
        /// </summary>
        int Period { get; set; }

        /// <summary>
        /// Turns the VU meter on and off. If IsActive == false, then registered callbacks will not be called, i.e.
        /// this will put the input listening on hold.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Specifies the averaging time for the vu meter. If zero, no averaging is performed and the RMS level
        /// is returned, if defined as e.g. 2, a 2 second averaging time is used. 
        /// </summary>
        double AveragingTime { get; set; }

        /// <summary>
        /// Registers a callback for new level events from a specific input.
        /// </summary>
        void RegisterCallback(InputType inputType, VuLevelChangedDelegate callback);

        /// <summary>
        /// Removes a callback for new level events from a specific input.
        /// </summary>
        void UnRegisterCallback(InputType inputType, VuLevelChangedDelegate callback);

        /// <summary>
        /// Removes a callback for new level events from any input.
        /// </summary>
        void UnRegisterCallback(VuLevelChangedDelegate callback);

        /// <summary>
        /// Removes all callbacks.
        /// </summary>
        void UnRegisterCallbacks();

        /// <summary>
        /// Saves the "state" of the vu meter and stop it from doing any job.
        /// Useful if the vu is currently in use by some other test, e.g. two vu meters 
        /// simultaneously can "fight" for the usage of the data.
        /// </summary>
        object SaveState();

        /// <summary>
        /// Restores the "state" of the vu meter reusing the data that was previously 
        /// prepared.
        /// </summary>
        bool RestoreState(object savedState);
    }
}
