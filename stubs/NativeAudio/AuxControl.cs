// Stand-in for the C functions of the PixAudio engine that the VRA aux control
// (Modules.VROA.AUXControl) calls: activation of a mixer, muting of a gain filter and the volumes
// of the inputs of a mux. The objects keep what they are given; a null object is ignored.
using System;

public static unsafe class VROAAuxControlMethods
{
    /// <summary>Activates the mixer of a device, at full volume when asked.</summary>
    public static void pix_signal_activate(CPixAudioMixer* mixer, bool setMaxVolume)
    {
        if (mixer != null)
            mixer->Activate(setMaxVolume);
    }

    /// <summary>Mutes channel 0 or 1 of a gain filter; 2 mutes both.</summary>
    public static void pix_filter_level_mute(CPixGainFilter* filter, bool mute, int channel)
    {
        if (filter != null)
            CPixGainFilter.setMute(filter, mute, channel);
    }

    /// <summary>Linear volume of the left and right channel of an input of the mux.</summary>
    public static void pix_connect_set_volume(CPixAudioMux* mux, int input, double left, double right)
    {
        if (mux == null)
            return;
        if (input < 0 || input >= mux->InputCount)
            throw new ArgumentOutOfRangeException(nameof(input));
        mux->Volumes[2 * input] = left;
        mux->Volumes[2 * input + 1] = right;
    }

    /// <summary>Number of inputs of the mux.</summary>
    public static int pix_connect_get_size(CPixAudioMux* mux)
    {
        return mux != null ? mux->InputCount : 0;
    }
}

public unsafe partial struct CPixAudioMux
{
    /// <summary>Linear volume of the left and right channel of each input.</summary>
    public fixed double Volumes[2 * MaxInputs];
}
