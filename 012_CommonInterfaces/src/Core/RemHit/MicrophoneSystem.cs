/*
 * The microphone system an IFftControl reports: the REM probe or the box.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum MicrophoneSystem
    {
        RemProbe,
        Box,
    }
}
