namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Groups SignalType values into kinds of signal.
    /// </summary>
    public static class SignalTypeExtensions
    {
        /// <summary>True for the signals that have a test frequency (tones and narrow band noises)</summary>
        public static bool IsFrequencyDependent(this SignalType signalType)
        {
            switch (signalType)
            {
                case SignalType.Tone:
                case SignalType.Warble:
                case SignalType.PedN:
                case SignalType.NarrowBand:
                case SignalType.NarrowbandMasking:
                case SignalType.ToneGenerator1:
                case SignalType.ToneGenerator2:
                    return true;
            }
            return false;
        }

        /// <summary>True for the sounding signals without a test frequency (noises, speech, files, inputs)</summary>
        public static bool IsBroadband(this SignalType signalType)
        {
            return signalType != SignalType.None && signalType != SignalType.Silent && !signalType.IsFrequencyDependent();
        }

        public static bool IsSilent(this SignalType signalType)
        {
            return signalType == SignalType.Silent;
        }

        public static bool IsMicrophone(this SignalType signalType)
        {
            return signalType == SignalType.Microphone;
        }

        /// <summary>True for the recorded signals played from a file or a CD</summary>
        public static bool IsMedia(this SignalType signalType)
        {
            return signalType == SignalType.Wave || signalType == SignalType.Cd || signalType == SignalType.Speech
                   || (signalType >= SignalType.CustomSpeech1 && signalType <= SignalType.CustomSpeechLast);
        }

        /// <summary>
        /// Signals played from a file (wave and speech files), not from a disc or a live input.
        /// </summary>
        public static bool IsFile(this SignalType signalType)
        {
            return signalType.IsMedia() && signalType != SignalType.Cd;
        }

        /// <summary>
        /// Signals whose level varies and is watched on the VU meter: live inputs and media.
        /// </summary>
        public static bool IsVuMetered(this SignalType signalType)
        {
            return signalType.IsMicrophone() || !signalType.IsMono();
        }

        /// <summary>True for the one-channel signals, the same for either ear: all but media and line inputs</summary>
        public static bool IsMono(this SignalType signalType)
        {
            return !signalType.IsMedia() && signalType != SignalType.Aux && signalType != SignalType.External;
        }

        /// <summary>
        /// The input of the device that carries the signal: a microphone by microphone index, a tone
        /// generator, or else the sound of the PC on the USB channel of the index (0 or 1).
        /// </summary>
        public static InputType ToInputType(this SignalType signalType, int index)
        {
            switch (signalType)
            {
                case SignalType.None:
                case SignalType.Silent:
                    return InputType.Undefined;
                case SignalType.Microphone:
                    return index == 1 ? InputType.Mic2 : InputType.Mic1;
                case SignalType.ToneGenerator1:
                    return InputType.ToneGenerator1;
                case SignalType.ToneGenerator2:
                    return InputType.ToneGenerator2;
            }
            return index == 1 ? InputType.Usb2 : InputType.Usb1;
        }
    }
}
