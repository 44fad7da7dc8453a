/*
 * Builds text readers and writers that sit either directly on a stream or on a CryptoStream
 * wrapped around it; a null transform gives plain text. The path overloads open the file and pass
 * it on: shared read access for reading, and exclusive create-or-truncate for writing. Disposing
 * the returned reader or writer closes the file.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.SuiteTools
{
    /// <summary>
    /// Text readers and writers on files or streams, encrypted or decrypted on the way when a transform is given.
    /// </summary>
    public static class CryptoFileHelper
    {
        public static StreamReader CreateStreamReader(string path, ICryptoTransform cryptoTransform)
        {
            return CreateStreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read), cryptoTransform);
        }

        public static StreamReader CreateStreamReader(Stream stream, ICryptoTransform cryptoTransform)
        {
            return cryptoTransform == null
                ? new StreamReader(stream)
                : new StreamReader(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read));
        }

        public static StreamWriter CreateStreamWriter(string path, ICryptoTransform cryptoTransform, Encoding encoding = null,
            FileOptions options = FileOptions.None)
        {
            return CreateStreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, options),
                cryptoTransform, encoding);
        }

        public static StreamWriter CreateStreamWriter(Stream stream, ICryptoTransform cryptoTransform, Encoding encoding = null,
            bool leaveOpen = false)
        {
            if (cryptoTransform != null)
                stream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write, leaveOpen);
            // UTF-8 is used when no encoding is given. With a transform, the CryptoStream takes
            // leaveOpen, so the writer must close it to flush the final block; without one, the
            // writer keeps the stream open itself.
            return new StreamWriter(stream, encoding ?? Encoding.UTF8, 1024, leaveOpen && cryptoTransform == null);
        }
    }
}
