/*
 * Static helper hub for the suite, covering gzip compression of streams, byte arrays and
 * BinaryFormatter object graphs, SHA-256 hashing, AES encryption of strings and bytes, WPF message
 * and input boxes, service lookup, resource lookup and JSON saving. When no transform is passed,
 * the encryption helpers fall back to the transforms exposed by the shared Configuration. That
 * Configuration is resolved through the service provider and cached in a static field. The dialog
 * helpers route through the registered IDialogHelper and marshal UI work onto the application
 * dispatcher through Invoke; without a dialog helper, the message boxes drop to the standard WPF
 * MessageBox. The compression helpers log their errors and turn them into null or false, while the
 * crypto helpers either swallow errors the same way or let them propagate, depending on the
 * method.
 */
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Common.SuiteTools
{
    /// <summary>
    /// Holds only static members and two static fields (the converter list and the cached
    /// configuration), so its state is shared across the whole process.
    /// </summary>
    public class SuiteProps
    {
        /// <summary>
        /// These converters are added first to every serializer built by the encrypting SaveJson
        /// overload. StringEnumConverter writes enum values by name instead of by number, and the
        /// same instances are reused for every call.
        /// </summary>
        private static readonly List<JsonConverter> m_converters = new List<JsonConverter>
        {
            new Newtonsoft.Json.Converters.StringEnumConverter()
        };

        /// <summary>
        /// Backing field for Configuration. It is filled lazily from the service provider or set
        /// directly, and the encryption helpers read it when no transform is passed.
        /// </summary>
        private static IConfiguration m_configuration;

        /// <summary>
        /// Compresses into a caller-owned stream. The writer callback writes uncompressed data into
        /// the gzip stream, and its return value becomes the result. The gzip stream is opened with
        /// leaveOpen, so the caller's stream survives its disposal.
        /// </summary>
        public static bool CompressData(Stream stream, Func<Stream, bool> streamWriter)
        {
            if (streamWriter == null || stream == null)
                return false;

            try
            {
                using (var compressionStream = new GZipStream(stream, CompressionLevel.Optimal, true))
                {
                    var success = streamWriter(compressionStream);
                    // Close flushes the remaining compressed data and the gzip footer into the
                    // target stream, which stays open because of leaveOpen.
                    compressionStream.Close();
                    return success;
                }
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by the writer callback, is logged under the
                // SuiteZip name and reported as false.
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Compresses into a fresh in-memory buffer and returns its bytes. It returns null when the
        /// writer is null, reports failure or throws.
        /// </summary>
        public static byte[] CompressData(Func<Stream, bool> streamWriter)
        {
            if (streamWriter == null)
                return null;

            try
            {
                using (var compressedStream = new MemoryStream())
                {
                    using (var compressionStream = new GZipStream(compressedStream, CompressionLevel.Optimal, true))
                    {
                        var success = streamWriter(compressionStream);
                        compressionStream.Close();
                        // A false from the writer discards whatever was already compressed.
                        if (!success)
                            return null;
                    }

                    // The buffer is read only after the gzip stream is disposed, so it holds the
                    // complete archive; leaveOpen keeps the MemoryStream usable at this point.
                    var data = compressedStream.ToArray();
                    return data;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Compresses a whole array in one write. An empty array returns null rather than an empty
        /// archive. A null array throws inside the try at data.Length and also ends as a logged
        /// null.
        /// </summary>
        public static byte[] CompressData(byte[] data)
        {
            if (data != null && data.Length == 0)
                return null;

            try
            {
                using (var compressedStream = new MemoryStream())
                {
                    using (var compressionStream = new GZipStream(compressedStream, CompressionLevel.Optimal, true))
                    {
                        compressionStream.Write(data, 0, data.Length);
                        compressionStream.Close();
                    }

                    var result = compressedStream.ToArray();
                    return result;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Hands a decompressing view of the stream to the reader callback and returns the
        /// callback's verdict. Unlike the stream-based compress overload, leaveOpen is not set
        /// here, so disposing the gzip stream also closes the caller's stream.
        /// </summary>
        public static bool DecompressData(Stream stream, Func<Stream, bool> streamReader)
        {
            if (stream == null || streamReader == null)
                return false;

            try
            {
                using (var decompressionStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    return streamReader(decompressionStream);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// The guard reads as (non-null empty data) or (null reader), because &amp;&amp; binds
        /// tighter than ||. Null data passes the guard and then fails in the MemoryStream
        /// constructor; that failure is caught, logged and returned as false.
        /// </summary>
        public static bool DecompressData(byte[] data, Func<Stream, bool> streamReader)
        {
            if (data != null && data.Length == 0 || streamReader == null)
                return false;

            try
            {
                using (var ms = new MemoryStream(data))
                {
                    using (var decompressionStream = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        return streamReader(decompressionStream);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Inflates a whole gzip array into a new array. Empty input gives null, and so does
        /// corrupt data once the exception has been logged.
        /// </summary>
        public static byte[] DecompressData(byte[] data)
        {
            if (data != null && data.Length == 0)
                return null;

            try
            {
                using (var ms = new MemoryStream(data))
                {
                    using (var decompressionStream = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        using (var unzippedStream = new MemoryStream())
                        {
                            // CopyTo reads the gzip stream until it reports end of data, so the
                            // decompressed size need not be known in advance.
                            decompressionStream.CopyTo(unzippedStream);
                            return unzippedStream.ToArray();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Serializes an object graph with BinaryFormatter straight into a gzip stream and returns
        /// the compressed bytes. If serialization fails, for example on a type not marked
        /// serializable, the error is logged and null is returned.
        /// </summary>
        public static byte[] CompressObject(object obj)
        {
            try
            {
                using (var compressedStream = new MemoryStream())
                {
                    using (var compressionStream = new GZipStream(compressedStream, CompressionLevel.Optimal, true))
                    {
                        // TypesWhenNeeded writes type information only where the declared type
                        // does not already determine it. Simple records assembly names without
                        // version details. Together they keep the output smaller.
                        var formatter = new BinaryFormatter
                        {
                            TypeFormat = FormatterTypeStyle.TypesWhenNeeded,
                            AssemblyFormat = FormatterAssemblyStyle.Simple
                        };

                        formatter.Serialize(compressionStream, obj);
                        // The close must come before ToArray, which runs inside this using block,
                        // because only closing writes the last compressed block and the gzip
                        // footer into compressedStream.
                        compressionStream.Close();
                        return compressedStream.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Reverse of CompressObject: it inflates the bytes and deserializes them with a default
        /// BinaryFormatter, which reads the type information the compressor wrote. Null or corrupt
        /// input is logged and yields null.
        /// </summary>
        public static object DecompressObject(byte[] data)
        {
            try
            {
                using (var ms = new MemoryStream(data))
                {
                    using (var decompressionStream = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        var formatter = new BinaryFormatter();
                        var obj = formatter.Deserialize(decompressionStream);
                        return obj;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SuiteZip", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Uses the same BinaryFormatter settings as CompressObject but without compression.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public static byte[] BinarizeObject(object obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter
                {
                    TypeFormat = FormatterTypeStyle.TypesWhenNeeded,
                    AssemblyFormat = FormatterAssemblyStyle.Simple
                };

                formatter.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Counterpart of BinarizeObject. A null array or unreadable data throws to the caller.
        /// </summary>
        public static object DebinarizeObject(byte[] data)
        {
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream(data))
            {
                var obj = formatter.Deserialize(ms);
                return obj;
            }
        }

        /// <summary>
        /// Builds an AES transform from the password alone. The key is the 32-byte SHA-256 of the
        /// whole UTF-8 password, giving AES-256, and the IV is the SHA-256 of the password's first
        /// character. The same password therefore always yields the same key and IV, which lets an
        /// encryptor and a decryptor made in separate calls pair up. Nothing is caught: a null
        /// password throws, and an empty one makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        [SecuritySafeCritical]
        public static ICryptoTransform CreateCryptoTransform(string password, bool isEncryptor)
        {
            byte[] iv;
            byte[] key;
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                var s = password;
                iv = sha256.ComputeHash(Encoding.UTF8.GetBytes(s.Substring(0, 1)));
                key = sha256.ComputeHash(Encoding.UTF8.GetBytes(s));
                // Array.Resize keeps the first 16 of the 32 hash bytes, the IV length AES requires
                // for its 16-byte block.
                Array.Resize(ref iv, 16);
            }

            // With zero padding, the encryptor fills the last block with zero bytes and the
            // decryptor does not remove them. For example, 20 input bytes encrypt to 32 and
            // decrypt back to 32 bytes, the last 12 being zeros; 16 input bytes stay at 16.
            using (var aes = new AesCryptoServiceProvider { IV = iv, Key = key, Padding = PaddingMode.Zeros })
                return isEncryptor ? aes.CreateEncryptor() : aes.CreateDecryptor();
        }

        [SecuritySafeCritical]
        public static byte[] Hash(byte[] data)
        {
            using (var sha256 = new SHA256CryptoServiceProvider())
                return sha256.ComputeHash(data);
        }

        [SecuritySafeCritical]
        public static byte[] Hash(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Hash(bytes);
        }

        /// <summary>
        /// Hashes the secret's UTF-16 bytes rather than UTF-8, so the digest differs from
        /// Hash(string) for the same text. For example, "ab" hashes the four bytes 61 00 62 00 here
        /// but the two bytes 61 62 there.
        /// </summary>
        [SecuritySafeCritical]
        public static byte[] Hash(SecureString sText)
        {
            var ptr = Marshal.SecureStringToBSTR(sText);
            // A BSTR stores its length in bytes in the four bytes just before the character data.
            // Offset -4 therefore gives the byte count, twice the character count, without the
            // terminator.
            var byteLen = Marshal.ReadInt32(ptr, -4);
            var bArr = new byte[byteLen];

            // Pinning stops the garbage collector from moving the array, which would leave copies
            // of the plaintext behind before the finally block clears it.
            var handle = GCHandle.Alloc(bArr, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(ptr, bArr, 0, byteLen);
                Marshal.ZeroFreeBSTR(ptr);

                var result = Hash(bArr);
                return result;
            }
            finally
            {
                Array.Clear(bArr, 0, bArr.Length);
                handle.Free();
            }
        }

        /// <summary>
        /// Returns the lowercase hex of the UTF-8 SHA-256 digest, which is always 64 characters (32
        /// bytes times two). Null or empty input gives the empty string rather than the hash of
        /// zero bytes.
        /// </summary>
        [SecuritySafeCritical]
        public static string HashString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var hashValue = SuiteProps.Hash(text);
            var resultString = new StringBuilder();
            foreach (var hexDigit in hashValue)
                resultString.Append(hexDigit.ToString("x2"));

            return resultString.ToString();
        }

        /// <summary>
        /// Streams the file through SHA-256 and formats the result like HashString. BitConverter
        /// produces "AB-CD-..."; removing the dashes and lowercasing gives the same 64-character
        /// form. A file holding UTF-8 text without a byte-order mark therefore hashes equal to
        /// HashString of that text. Any failure to open or read the file returns null.
        /// </summary>
        [SecuritySafeCritical]
        public static string FileHashString(string filePath)
        {
            try
            {
                using (var sha256 = SHA256.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        var hash = sha256.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", string.Empty)
                            .ToLowerInvariant();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Derives the AES key and IV from password and salt with Rfc2898DeriveBytes. The first 32
        /// derived bytes become the key and the next 16 the IV, because each GetBytes call
        /// continues the same derived stream. The salt is encoded as ASCII; a salt shorter than
        /// eight bytes makes the derivation throw. Every failure returns null.
        /// </summary>
        [SecurityCritical]
        public static string EncryptString(string password, string clearText, string salt, Encoding encoding = null)
        {
            try
            {
                using (var rfc = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt)))
                {
                    var encryptor = new AesCryptoServiceProvider
                    {
                        Key = rfc.GetBytes(32),
                        IV = rfc.GetBytes(16)
                    };

                    return EncryptString(clearText, encryptor.CreateEncryptor(), encoding);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Encrypts the encoded text (UTF-8 unless another encoding is given) and returns Base64.
        /// With no transform passed, it uses the configuration's EncryptorTransform. If that is
        /// also missing, the lock on null throws and the method returns null like any other
        /// failure.
        /// </summary>
        public static string EncryptString(string clearText, ICryptoTransform cryptoTransform = null,
            Encoding encoding = null)
        {
            try
            {
                var bytes = encoding != null ? encoding.GetBytes(clearText) : Encoding.UTF8.GetBytes(clearText);

                using (var output = new MemoryStream())
                {
                    if (cryptoTransform == null)
                        cryptoTransform = (Configuration as IConfiguration)?.EncryptorTransform;

                    // The lock serializes use of one transform instance, since the configured
                    // transform is a single object shared by every caller and two CryptoStreams
                    // should not run through it at once.
                    lock (cryptoTransform)
                    {
                        // Disposing the CryptoStream writes the final padded block into output.
                        // ToArray still works afterwards because a MemoryStream keeps its contents
                        // after being closed.
                        using (var encStream = new CryptoStream(output, cryptoTransform, CryptoStreamMode.Write))
                        {
                            encStream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    var encBytes = output.ToArray();
                    var cipherText = Convert.ToBase64String(encBytes);
                    return cipherText;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Mirror of the password-based EncryptString. It makes the same derivation calls in the
        /// same order, key first and then IV, so the same password and salt reproduce the same key
        /// and IV. Failures such as bad Base64 or a short salt return null.
        /// </summary>
        public static string DecryptString(string password, string cipherText, string salt, Encoding encoding = null)
        {
            try
            {
                using (var rfc = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt)))
                {
                    var encryptor = new AesCryptoServiceProvider
                    {
                        Key = rfc.GetBytes(32),
                        IV = rfc.GetBytes(16)
                    };

                    return DecryptString(cipherText, encryptor.CreateDecryptor(), encoding);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Decodes the Base64, decrypts through a read-mode CryptoStream and decodes the plaintext
        /// with the given encoding or UTF-8, which must match the encoding used to encrypt. A null
        /// transform falls back to the configuration's DecryptorTransform, under the same lock as
        /// encryption.
        /// </summary>
        public static string DecryptString(string cipherText, ICryptoTransform cryptoTransform = null,
            Encoding encoding = null)
        {
            try
            {
                var bytes = Convert.FromBase64String(cipherText);
                using (var inputStream = new MemoryStream(bytes))
                {
                    if (cryptoTransform == null)
                        cryptoTransform = (Configuration as IConfiguration)?.DecryptorTransform;
                    lock (cryptoTransform)
                    {
                        using (var csDecrypt = new CryptoStream(inputStream, cryptoTransform, CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new StreamReader(csDecrypt, encoding ?? Encoding.UTF8))
                            {
                                var text = srDecrypt.ReadToEnd();
                                return text;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Encrypts a byte array with the same transform fallback and lock as EncryptString, but
        /// without Base64 and without a catch. A missing transform or a crypto error throws to the
        /// caller.
        /// </summary>
        public static byte[] EncryptBytes(byte[] bytes, ICryptoTransform cryptoTransform = null)
        {
            if (cryptoTransform == null)
                cryptoTransform = (Configuration as IConfiguration)?.EncryptorTransform;

            using (var outputStream = new MemoryStream())
            {
                lock (cryptoTransform)
                {
                    using (var cryptoStream = new CryptoStream(outputStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // FlushFinalBlock pads and writes the last block while outputStream is
                        // still open, before ToArray reads it.
                        cryptoStream.FlushFinalBlock();
                    }
                }

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Decryption also runs in write mode: cipher bytes go in and the plaintext collects in
        /// outputStream, mirroring EncryptBytes with the decryptor transform.
        /// </summary>
        public static byte[] DecryptBytes(byte[] bytes, ICryptoTransform cryptoTransform = null)
        {
            if (cryptoTransform == null)
                cryptoTransform = (Configuration as IConfiguration)?.DecryptorTransform;

            using (var outputStream = new MemoryStream())
            {
                lock (cryptoTransform)
                {
                    using (var cryptoStream = new CryptoStream(outputStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                }

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Shows a message through the registered IDialogHelper on the UI thread. When no title or
        /// icon is given, one is chosen from the buttons. With no dialog helper it falls back to
        /// the standard WPF box, which takes no custom icon.
        /// </summary>
        public static MessageBoxResult MessageBox(string message, string title,
            MessageBoxButton button = MessageBoxButton.OK, UIElement icon = null)
        {
            if (Dialog == null)
                return WinMessageBox(FormatMessage(message), title, button);

            return Invoke(() => Dialog.ShowMessageBox(title ?? DefaultTitle(button),
                FormatMessage(message), button, icon ?? DefaultIcon(button)));
        }

        public static MessageBoxResult MessageBoxWithTimeout(string message, string title, TimeSpan timeout,
            MessageBoxButton button = MessageBoxButton.OK, UIElement icon = null)
        {
            if (Dialog == null)
                return WinMessageBox(FormatMessage(message), title, button);

            return Invoke(() => Dialog.ShowMessageBoxWithTimeout(title ?? DefaultTitle(button),
                FormatMessage(message), button, icon ?? DefaultIcon(button), timeout));
        }

        private static string FormatMessage(string message)
        {
            // Turns each backslash followed by the letter n, as stored in text resources, into a
            // real line break. Null becomes the empty string.
            return message?.Replace("\\n", "\n") ?? string.Empty;
        }

        /// <summary>
        /// In this overload the title always comes from DefaultTitle, so an OK button gets the
        /// Warning caption and Yes/No buttons get the Question caption.
        /// </summary>
        public static MessageBoxResult MessageBox(string message, MessageBoxButton button = MessageBoxButton.OK,
            UIElement icon = null)
        {
            if (Dialog == null)
                return WinMessageBox(message, null, button);

            return Invoke(() =>
                Dialog.ShowMessageBox(DefaultTitle(button), FormatMessage(message), button, icon ?? DefaultIcon(button)));
        }

        /// <summary>
        /// Bypasses IDialogHelper entirely. An icon of None is replaced with the Question or
        /// Exclamation image chosen from the buttons.
        /// </summary>
        public static MessageBoxResult WinMessageBox(string message, string title = null,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return System.Windows.MessageBox.Show(message, title ?? DefaultTitle(button), button,
                icon != MessageBoxImage.None ? icon : DefaultWinIcon(button));
        }

        /// <summary>
        /// The icon element is built through Invoke so it is created on the dispatcher thread,
        /// because a WPF element can only be used on the thread that created it.
        /// </summary>
        public static void InfoMessageBox(string message, string title = null)
        {
            MessageBox(message, title ?? ResourceString("Information"),
                MessageBoxButton.OK, Invoke(() => new Information()));
        }

        public static void WarningMessageBox(string message, string title = null)
        {
            MessageBox(message, title ?? ResourceString("Warning"), MessageBoxButton.OK,
                Invoke(() => new Warning()));
        }

        public static void ErrorMessageBox(string message, string title = null)
        {
            MessageBox(message, title ?? ResourceString("Error"),
                MessageBoxButton.OK, Invoke(() => new Error()));
        }

        public static void ErrorMessageBoxWithTimeout(string message, TimeSpan timeout, string title = null)
        {
            MessageBoxWithTimeout(message, title ?? ResourceString("Error"), timeout,
                MessageBoxButton.OK, Invoke(() => new Error()));
        }

        /// <summary>
        /// Logs the exception with a timestamp first, under the file name Error unless another is
        /// given. It then shows the text GetFullMessage builds with a blank-line separator.
        /// </summary>
        public static void ExceptionMessageBox(Exception e, string fileName = null, string title = null)
        {
            ErrorLogger.LogWithTime(fileName ?? "Error", e);

            ErrorMessageBox(e.GetFullMessage("\n\n"), title);
        }

        public static bool QuestionMessageBox(string message, string title = null,
            MessageBoxButton button = MessageBoxButton.YesNo)
        {
            var result = MessageBox(message, title ?? ResourceString("Question"), button,
                Invoke(() => new Question()));
            // Yes and OK count as agreement; any other result, such as No, Cancel or None, returns
            // false.
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }

        public static bool? QuestionExMessageBox(string message, string title = null,
            MessageBoxButton button = MessageBoxButton.YesNoCancel)
        {
            var result = MessageBox(message, title ?? ResourceString("Question"), button,
                Invoke(() => new Question()));

            // Gives a three-way answer: Cancel returns null, Yes or OK return true, and anything
            // else, such as No, returns false.
            return result != MessageBoxResult.Cancel ? (bool?)(result == MessageBoxResult.OK || result == MessageBoxResult.Yes) : null;
        }

        public static bool ConfirmationMessageBox(string message, string title = null,
            MessageBoxButton button = MessageBoxButton.YesNo)
        {
            var result = MessageBox(message, title ?? ResourceString("Confirmation"), button,
                Invoke(() => new Question()));
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }


        /// <summary>
        /// Builds its own call instead of using MessageBoxWithTimeout. The timeout only takes
        /// effect through IDialogHelper; without one, the standard box waits for the user, though
        /// the message is still formatted.
        /// </summary>
        public static bool ConfirmationMessageBoxWithTimeout(string message, TimeSpan timeout, string title = null,
            MessageBoxButton button = MessageBoxButton.YesNo)
        {
            var result = Dialog != null ? Invoke(() => Dialog.ShowMessageBoxWithTimeout(
                    title ?? ResourceString("Confirmation") ?? DefaultTitle(button), FormatMessage(message),
                    button, Invoke(() => new Question()) ?? DefaultIcon(button), timeout)) :
                WinMessageBox(FormatMessage(message),
                    title ?? ResourceString("Confirmation"), button);

            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }

        public static bool? ConfirmationExMessageBox(string message, string title = null,
            MessageBoxButton button = MessageBoxButton.YesNoCancel)
        {
            var result = MessageBox(message, title ?? ResourceString("Confirmation"), button,
                Invoke(() => new Question()));

            return result != MessageBoxResult.Cancel ? (bool?)(result == MessageBoxResult.OK || result == MessageBoxResult.Yes) : null;
        }

        /// <summary>
        /// Requires a registered IDialogHelper. Unlike the message boxes there is no standard-box
        /// fallback, so a null Dialog throws. The text goes in and the edited text comes back
        /// through ref.
        /// </summary>
        public static bool InputBox(ref string text, string title = null, string textTitle = null,
            Func<string, bool> validator = null, UIElement icon = null)
        {
            return Dialog.ShowInputBox(ref text, title, textTitle, validator, icon ?? Invoke(() => new EditIcon()));
        }

        /// <summary>
        /// Returns the Question caption for Yes/No-style buttons and Warning for the rest.
        /// DefaultIcon and DefaultWinIcon apply the same split, so title and icon agree.
        /// </summary>
        private static string DefaultTitle(MessageBoxButton button)
        {
            return button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.YesNo
                ? ResourceString("Question")
                : ResourceString("Warning");
        }

        /// <summary>
        /// Failures while creating the icon are swallowed, so the caller receives null instead of
        /// an exception.
        /// </summary>
        private static UIElement DefaultIcon(MessageBoxButton button)
        {
            try
            {
                return button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.YesNo
                    ? (UIElement)Invoke(() => new Question())
                    : Invoke(() => new Warning());
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static MessageBoxImage DefaultWinIcon(MessageBoxButton button)
        {
            return button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.YesNo
                ? MessageBoxImage.Question
                : MessageBoxImage.Exclamation;
        }

        /// <summary>
        /// Runs the function inline when already on the dispatcher thread or when there is no
        /// dispatcher. Otherwise it runs the function synchronously on the dispatcher, blocking
        /// until it returns its value.
        /// </summary>
        private static T Invoke<T>(Func<T> a)
        {
            return !InvokeRequired ? a.Invoke() : Application.Current.Dispatcher.Invoke(a);
        }

        /// <summary>
        /// Is false without a current Application or dispatcher, which makes Invoke run everything
        /// on the calling thread.
        /// </summary>
        private static bool InvokeRequired => Application.Current?.Dispatcher != null &&
                                              Application.Current.Dispatcher.Thread != Thread.CurrentThread;

        /// <summary>
        /// Forwards to SeldavexServiceProvider.ResolveOrDefault. Dialog, LogWindow, Configuration
        /// and StartWaitCursor all look up their services through this method.
        /// </summary>
        public static T Resolve<T>()
        {
            return SeldavexServiceProvider.ResolveOrDefault<T>();
        }

        public static T Register<T>(object implementation)
        {
            return SeldavexServiceProvider.Register<T>(implementation);
        }

        public static void UnRegister<T>()
        {
            SeldavexServiceProvider.UnRegister<T>();
        }

        public static void UnRegister(object implementation)
        {
            SeldavexServiceProvider.UnRegister(implementation);
        }

        /// <summary>
        /// Resolves lazily and caches the result. Once a non-null configuration is found it is kept
        /// even if the registration later changes, while a null result is retried on the next read.
        /// The setter replaces the cached instance directly.
        /// </summary>
        public static IConfiguration Configuration
        {
            get => m_configuration ?? (m_configuration = Resolve<IConfiguration>());
            set => m_configuration = value;
        }

        public static ButtonType ShowDialog(IDialogViewModel dialog)
        {
            return Dialog.ShowDialog(dialog);
        }

        /// <summary>
        /// Not cached: every access resolves again, so registering or unregistering a dialog helper
        /// changes message box behavior immediately.
        /// </summary>
        public static IDialogHelper Dialog => Resolve<IDialogHelper>();

        public static ILogWindow LogWindow => Resolve<ILogWindow>();

        /// <summary>
        /// Throws if no configuration is available, because Configuration is dereferenced without a
        /// null check. GetSetting only guards against a null SettingsManager.
        /// </summary>
        public static ISettingsManager SettingsManager => Configuration.SettingsManager;

        public static T GetSetting<T>() where T : class, IRootSettings
        {
            return SettingsManager?.GetSetting<T>();
        }

        public static string ResourceEnumString(object obj, bool shortText = false)
        {
            return EnumLocalizationConverter.Convert(obj, shortText ? "short" : null);
        }

        public static string ResourceEnumString(object obj, string prefix)
        {
            return EnumLocalizationConverter.Convert(obj, prefix);
        }

        /// <summary>
        /// TryFindResource gives null for a missing key, and unboxing null to the Color value type
        /// throws. ResourceBrush, by contrast, just returns null.
        /// </summary>
        public static Color ResourceColor(object obj)
        {
            return (Color)Application.Current.TryFindResource(obj);
        }

        public static Brush ResourceBrush(object obj)
        {
            return (Brush)Application.Current.TryFindResource(obj);
        }

        /// <summary>
        /// Looks the key up in the given manager, or in the shared localization resources, using
        /// Resources.Culture. It returns null for a missing key and converts stored backslash-n
        /// sequences into line breaks.
        /// </summary>
        public static string ResourceString(string key, ResourceManager resourceManager = null)
        {
            var s = (resourceManager ?? Resources.ResourceManager)?.GetString(key, Resources.Culture);
            return s?.Replace("\\n", "\n");
        }

        /// <summary>
        /// Spaces in the key become underscores before the lookup, so "Save As" reads the entry
        /// Save_As. A missing entry falls back to defaultString and then to the key as given,
        /// spaces included.
        /// </summary>
        public static string ResourceStringOrDefault(string key, ResourceManager resourceManager = null, string defaultString = null)
        {
            var s = (resourceManager ?? Resources.ResourceManager)?.GetString(key.Replace(' ','_'), Resources.Culture);
            return s?.Replace("\\n", "\n") ?? (defaultString ?? key);
        }

        public static void StartWaitCursor()
        {
            // Does nothing when no IBusyCursorService is registered.
            Resolve<IBusyCursorService>()?.StartBusy();
        }

        public static bool LoadJson(object obj, string path)
        {
            return JsonTools.Load(obj, path);
        }

        /// <summary>
        /// Saves without type names by default; the flags are passed to JsonTools unchanged.
        /// </summary>
        public static bool SaveJson(object obj, string path, JsonTools.Flags flags = JsonTools.Flags.NoTypenames)
        {
            return JsonTools.Save(obj, path, flags: flags);
        }

        /// <summary>
        /// Saves through an explicit serializer that writes indented output, writes $type only
        /// where the runtime type differs from the declared one, and records assembly names without
        /// version. The shared StringEnumConverter is added before any caller converters, and the
        /// object and transform are then handed to JsonTools.Save.
        /// </summary>
        public static void SaveJson(string path, object obj, ICryptoTransform cryptoTransform,
            JsonConverter[] converters = null)
        {
            var serializer = new JsonSerializer
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
            };

            m_converters.ForEach(converter => serializer.Converters.Add(converter));
            if (converters != null)
            {
                foreach (var converter in converters)
                    serializer.Converters.Add(converter);
            }

            JsonTools.Save(obj, path, serializer, cryptoTransform);
        }
    }
}
