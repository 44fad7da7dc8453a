using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// GetAudioFormat must be read first, because GetStream returns raw bytes in that format.
    /// </summary>
    public interface IExternalAudioStream
    {
        ///<summary>
        /// Gets the audio format of the stream. The "out" parameters indicate how to convert the 
        /// raw byte format from GetStream() to audio. 
        /// E.g. the most common format of 2 channel, 16 bit PCM would yield:
        /// samplesPerSecond: 44100
        /// channels: 2
        /// bitsPerSample: 16
        /// isFloat: false
        /// so in this case to convert the byte array to a 16 bit (2 byte) array, 
        /// two bytes should be "merged" into one short (16 bit) in memory. 
        /// However, WaveIn is now an option that allow flexibility to choose 8, 16, 32 or even 64 bits!
        ///</summary>
        void GetAudioFormat(out int samplesPerSecond, out int channels, out int bitsPerSample, out bool isFloat);

        /// <summary>
        /// Gets raw data as a byte array to make it easy to pass in through a bluetooth connection.
        /// If there is not enough data in the buffer to create a complete bufferSize buffer, the 
        /// the method must block until enough new data is in the buffer. Thus the application controls
        /// the rate it receives data based on the buffersize and process time it takes to process each
        /// buffer.
        /// If at some point this is not possible, simply "drop" some data and request again.
        /// </summary>
        byte[] GetStream(int bufferSize);

        /// <summary>
        /// Reset discards any buffered data, so the next GetStream call waits for fresh samples.
        /// </summary>
        void Reset();
    }
}
