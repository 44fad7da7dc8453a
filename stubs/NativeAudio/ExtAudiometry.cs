// Stand-in for the native external-audiometry SDK control (CExtAudiometryCtrl, CExtSDK) through which
// an outside conformance-test rig follows the audiometer's settings. No rig is ever connected: Open
// fails, and what the control is told goes nowhere.
namespace CExtSDK
{
    public class CConfigInfo
    {
        /// <summary>The audiometer settings the rig reads again when told they changed.</summary>
        public enum CParameter
        {
            ParamEarside,
            ParamFrequency,
            ParamLevel,
            ParamSignalType,
            ParamTransducer,
        }
    }

    public class CAudTransducer
    {
        /// <summary>Reference standard of the transducer levels.</summary>
        public enum CStandard
        {
            Default,
            HTL25dB,
        }
    }
}

public class CExtAudiometryCtrl
{
    /// <summary>Connects to the rig; false, as none is connected.</summary>
    public bool Open()
    {
        return false;
    }

    public void Close()
    {
    }

    public void NotifyConfigurationChanged(CExtSDK.CConfigInfo.CParameter parameter)
    {
    }

    public void SetStandard(CExtSDK.CAudTransducer.CStandard standard)
    {
    }

    /// <summary>Ambient conditions (°C, %RH, hPa) for the rig's record; null when not measured.</summary>
    public void SetEnvironment(double? temperature, double? humidity, double? pressure)
    {
    }
}
