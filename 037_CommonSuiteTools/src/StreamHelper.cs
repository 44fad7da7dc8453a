using System.IO;
using System.Text;

namespace Common.SuiteTools
{
    public static class StreamHelper
    {
        /// <summary>A UTF-8 reader (byte order marks detected) on the stream</summary>
        public static StreamReader CreateStreamReader(this Stream stream, bool leaveOpen = false, int bufferSize = 1024)
        {
            return new StreamReader(stream, Encoding.UTF8, true, bufferSize, leaveOpen);
        }
    }
}
