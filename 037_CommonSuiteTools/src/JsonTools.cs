/*
 * Loads and saves objects as JSON with Newtonsoft Json.NET, working on files, streams, byte
 * arrays, strings and XML documents, with optional encryption through an ICryptoTransform. The
 * Flags value is turned into serializer settings by DefaultSerializer or
 * DefaultSerializerSettings, and it also decides how errors are handled. Path overloads pick the
 * configuration's encryptor or decryptor when Encrypted is set and then call the core file
 * methods. Byte-array overloads wrap a MemoryStream and pass through the stream overloads, which
 * build a reader or writer and call the StreamReader/StreamWriter cores. Most loaders fill an
 * existing object instead of creating one, and most methods catch failures, log them through
 * ProcessError and return false, null or default unless ThrowException asks for a rethrow.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Formatting = Newtonsoft.Json.Formatting;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SuiteTools
{
    #region Json Tools functions

    /// <summary>
    /// Stateless static helpers. The only shared objects are the configuration's crypto transforms
    /// and the singleton resolver and binder, and the crypto transforms are locked while in use.
    /// </summary>
    public class JsonTools
    {
        /// <summary>
        /// Bit options that are combined with |. One group maps to serializer settings (type names,
        /// formatting, nulls, object creation, resolver, enum converter). The rest control the file
        /// or error handling (Encrypted, NoUTF8BOM, WriteThrough, HideFile, AllowInvalid,
        /// ThrowException).
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            Encrypted = 0x01,
            NoTypenames = 0x02,
            NoFormatting = 0x04,
            IgnoreNull = 0x08,
            ReplaceObjects = 0x10,
            NoUTF8BOM = 0x20,
            BaseClassFirst = 0x40,
            WriteThrough = 0x80,
            StringEnumConverter = 0x100,
            HideFile = 0x200,
            AllowInvalid = 0x0400,
            ThrowException = 0x0800,
            /// <summary>Indented even where NoFormatting is set</summary>
            Indent = 0x1000,
            /// <summary>Reference loops and members that fail are left out instead of failing the whole text</summary>
            Lazy = 0x2000,
            /// <summary>Data is read as JSON text, never as BSON (the only way these loaders read it)</summary>
            DisableBsonReader = 0x4000,
            /// <summary>A byte order mark before the text is skipped (the loaders' readers detect and skip it)</summary>
            SkipBom = 0x8000,
            /// <summary>
            /// NoFormatting plus IgnoreNull, giving single-line output without null members. Type
            /// names are still written because NoTypenames is not part of it.
            /// </summary>
            Compact = NoFormatting | IgnoreNull,
            /// <summary>
            /// Compact plus NoTypenames and NoUTF8BOM. The BOM bit only takes effect in overloads
            /// that read it to choose UTF8Encoding(false).
            /// </summary>
            Minimal = NoTypenames | Compact | NoUTF8BOM,
            /// <summary>Plain JSON for reading: no type names, enums by name</summary>
            ReadableText = NoTypenames | StringEnumConverter,
        }

        #region Json public object interface

        /// <summary>
        /// Core loader. It fills the existing obj from the reader's JSON with Populate, so members
        /// that are missing from the text keep their current values. Null arguments throw inside
        /// the try, so by default they are logged and reported as false instead of reaching the
        /// caller.
        /// </summary>
        public static bool Load(object obj, StreamReader streamReader, JsonSerializer serializer, Flags flags = Flags.None)
        {
            try
            {
                if (obj == null || streamReader == null || (serializer == null)) throw new ArgumentException();

                serializer.Populate(streamReader, obj);
                return true;
            }
            catch (Exception e)
            {
                // AllowInvalid only suppresses logging. The exception is still rethrown when
                // ThrowException is also set, and otherwise the method falls through to false.
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e, obj, GetFileStreamName(streamReader));
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }

            return false;
        }

        /// <summary>
        /// Unlike the reader overload, null arguments here throw ArgumentException straight to the
        /// caller because the check sits outside any try. The reader made by CryptoFileHelper is
        /// disposed before returning.
        /// </summary>
        public static bool Load(object obj, Stream stream, JsonSerializer serializer, ICryptoTransform cryptoTransform = null, Flags flags = Flags.None)
        {
            if (obj == null || stream == null || (serializer == null)) throw new ArgumentException();

            using (StreamReader streamReader = CryptoFileHelper.CreateStreamReader(stream, cryptoTransform))
            {
                return Load(obj, streamReader, serializer, flags);
            }
        }
        /// <summary>
        /// Returns false without logging or throwing when the file does not exist, even if
        /// ThrowException is set. Callers such as LoadSetting rely on this to fall through to the
        /// next location.
        /// </summary>
        public static bool Load(object obj, string path, JsonSerializer serializer, ICryptoTransform cryptoTransform, Flags flags = Flags.None)
        {
            try
            {
                if (obj == null || path == null || (serializer == null)) throw new ArgumentException();
                if (!File.Exists(path)) return false;

                if (cryptoTransform != null)
                {
                    // Locks the shared transform for the whole read. A single ICryptoTransform
                    // keeps block state between calls, so two threads must not run it at the same
                    // time.
                    lock (cryptoTransform)
                    {
                        using (StreamReader streamReader = CryptoFileHelper.CreateStreamReader(path, cryptoTransform))
                        {
                            serializer.Populate(streamReader, obj);
                        }
                    }
                }
                else
                {
                    using (StreamReader streamReader = FileHelper.OpenText(path))
                    {
                        serializer.Populate(streamReader, obj);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e, obj, path);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }
        /// <summary>
        /// Same as the overload above with no transform, so the file is read as plain text.
        /// </summary>
        public static bool Load(object obj, string path, JsonSerializer serializer, Flags flags = Flags.None) => Load(obj, path, serializer, null, flags);

        /// <summary>
        /// Core writer. Errors are always logged here, because AllowInvalid is checked only by the
        /// loaders.
        /// </summary>
        public static bool Save(object obj, StreamWriter streamWriter, JsonSerializer serializer, Flags flags = Flags.None)
        {
            try
            {
                if (obj == null || streamWriter == null || (serializer == null)) throw new ArgumentException();

                serializer.Serialize(streamWriter, obj);
                streamWriter.Flush();

                // Flush moves the writer's buffered text into the base stream, but a CryptoStream
                // holds back the last padded block until FlushFinalBlock. Without this step the
                // encrypted output would be cut short and could not be decrypted. The
                // HasFlushedFinalBlock check stops a second call from throwing.
                if (streamWriter.BaseStream is CryptoStream cryptoStream)
                {
                    if (!cryptoStream.HasFlushedFinalBlock) cryptoStream.FlushFinalBlock();
                }
                return true;
            }
            catch (Exception e)
            {
                ProcessError(e, obj, GetFileStreamName(streamWriter));
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }

        /// <summary>
        /// With leaveOpen true, the underlying stream stays usable after the writer is disposed.
        /// The byte-array Save depends on this to read the MemoryStream afterwards.
        /// </summary>
        public static bool Save(object obj, Stream stream, JsonSerializer serializer, ICryptoTransform cryptoTransform = null, Flags flags = Flags.None, Encoding encoding = null, bool leaveOpen = false)
        {
            if (obj == null || stream == null || (serializer == null)) throw new ArgumentException();

            using (StreamWriter streamWriter = CryptoFileHelper.CreateStreamWriter(stream, cryptoTransform, encoding, leaveOpen))
            {
                return Save(obj, streamWriter, serializer, flags);
            }
        }

        /// <summary>
        /// Writes the file atomically enough to keep the old content on failure. When the target
        /// exists, output goes to a sibling ".~save" file and is swapped in only after
        /// serialization succeeded. For example, saving "user.json" writes "user.json.~save" and
        /// then replaces "user.json" with it.
        /// </summary>
        public static bool Save(object obj, string filePath, JsonSerializer serializer, ICryptoTransform cryptoTransform, Flags flags = Flags.None, Encoding encoding = null)
        {
            try
            {
                if (obj == null || filePath == null) throw new ArgumentException();
                // A null serializer is replaced by one built from flags, unlike the stream and
                // writer overloads, which reject null.
                if (serializer == null) serializer = DefaultSerializer(flags);

                // Creates the parent directory so that a first save into a new settings folder
                // does not fail.
                FileHelper.CreateDirectory(Path.GetDirectoryName(filePath));

                string synonym = null;
                if (File.Exists(filePath)) synonym = filePath + ".~save";

                if (cryptoTransform != null)
                {
                    lock (cryptoTransform)
                    {
                        // SequentialScan is always requested. WriteThrough is added only when its
                        // flag is set, and a zero value leaves the option out.
                        using (StreamWriter streamWriter = CryptoFileHelper.CreateStreamWriter(synonym ?? filePath, cryptoTransform, encoding, (flags.HasFlag(Flags.WriteThrough) ? FileOptions.WriteThrough : 0) | FileOptions.SequentialScan))
                        {
                            serializer.Serialize(streamWriter, obj);
                            streamWriter.Flush();
                            // Needed for the same reason as in the writer core: the final
                            // encrypted block is written only by FlushFinalBlock.
                            if (streamWriter.BaseStream is CryptoStream cryptoStream && !cryptoStream.HasFlushedFinalBlock) cryptoStream.FlushFinalBlock();
                            streamWriter.Close();
                        }
                    }
                }
                else
                {
                    using (StreamWriter streamWriter = FileHelper.CreateFile(synonym ?? filePath, encoding, (flags.HasFlag(Flags.WriteThrough) ? FileOptions.WriteThrough : 0) | FileOptions.SequentialScan))
                    {
                        serializer.Serialize(streamWriter, obj);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }

                if (synonym != null)
                {
                    // File.Move fails when the destination exists, so the old file is deleted
                    // first. An exception thrown earlier leaves the original untouched because
                    // control jumps to the catch before this point.
                    File.Delete(filePath);
                    File.Move(synonym, filePath);
                }

                AllowFileAccess(filePath);

                // SetAttributes replaces the whole attribute set, so after this call Hidden is the
                // only attribute on the file.
                if (flags.HasFlag(Flags.HideFile)) File.SetAttributes(filePath, FileAttributes.Hidden);
                return true;
            }
            catch (Exception e)
            {
                ProcessError(e, obj, filePath);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }
        public static bool Save(object obj, string path, JsonSerializer serializer, Flags flags = Flags.None, Encoding encoding = null) => Save(obj, path, serializer, null, flags, encoding);

        /// <summary>
        /// One shared resolver instance for every serializer that is built with BaseClassFirst.
        /// </summary>
        public static JsonBaseClassFirstContractResolver BaseClassFirstContractResolver => JsonBaseClassFirstContractResolver.Instance;

        /// <summary>
        /// Builds a fresh serializer from flags. For example, Flags.Compact gives Formatting.None,
        /// nulls ignored, TypeNameHandling.Auto and the default resolver, while Flags.None gives
        /// indented output with nulls and type names. Indent overrides NoFormatting. The Lazy flag
        /// is not read here, so these serializers still fail on member errors.
        /// </summary>
        public static JsonSerializer DefaultSerializer(Flags flags = Flags.None, params JsonConverter[] converters)
        {
            var result = new JsonSerializer
            {
                Formatting = flags.HasFlag(Flags.NoFormatting) && !flags.HasFlag(Flags.Indent) ? Formatting.None : Formatting.Indented,
                TypeNameHandling = flags.HasFlag(Flags.NoTypenames) ? TypeNameHandling.None : TypeNameHandling.Auto,
                NullValueHandling = flags.HasFlag(Flags.IgnoreNull) ? NullValueHandling.Ignore : NullValueHandling.Include,
                ObjectCreationHandling = flags.HasFlag(Flags.ReplaceObjects) ? ObjectCreationHandling.Replace : ObjectCreationHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                SerializationBinder = JsonSuiteTypesBinder.Instance,
                ContractResolver = flags.HasFlag(Flags.BaseClassFirst) ? BaseClassFirstContractResolver : null,
            };

            // Null entries in converters are skipped, and a null array adds nothing.
            if (converters != null)
                foreach (var c in converters)
                    if (c != null)
                        result.Converters.Add(c);

            // Adds a StringEnumConverter only if the caller did not already pass one, so enums are
            // never handled by two converters.
            if (flags.HasFlag(Flags.StringEnumConverter) && !result.Converters.Any(c => c is StringEnumConverter))
                result.Converters.Add(new StringEnumConverter());

            return result;
        }

        /// <summary>
        /// Same mapping as DefaultSerializer, but returned as settings for the JsonConvert methods,
        /// with Lazy support added. The converters array is stored directly as the Converters list.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings(Flags flags = Flags.None, params JsonConverter[] converters)
        {
            var result = new JsonSerializerSettings
            {
                Formatting = flags.HasFlag(Flags.NoFormatting) && !flags.HasFlag(Flags.Indent) ? Formatting.None : Formatting.Indented,
                TypeNameHandling = flags.HasFlag(Flags.NoTypenames) ? TypeNameHandling.None : TypeNameHandling.Auto,
                NullValueHandling = flags.HasFlag(Flags.IgnoreNull) ? NullValueHandling.Ignore : NullValueHandling.Include,
                ObjectCreationHandling = flags.HasFlag(Flags.ReplaceObjects) ? ObjectCreationHandling.Replace : ObjectCreationHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                SerializationBinder = JsonSuiteTypesBinder.Instance,
                ContractResolver = flags.HasFlag(Flags.BaseClassFirst) ? BaseClassFirstContractResolver : null,
                Converters = converters,
            };

            // When Converters is null, the lifted ?. and ! give null, and ?? true turns that into
            // true. A null list therefore counts as having no enum converter.
            if (flags.HasFlag(Flags.StringEnumConverter) && (!result.Converters?.Any(c => c is StringEnumConverter) ?? true))
            {
                if (result.Converters == null) result.Converters = new System.Collections.Generic.List<JsonConverter>();
                // An array passed through params is fixed-size, so Add on it would throw
                // NotSupportedException even though IsReadOnly reports false. It is copied to a
                // List first for that reason.
                if (result.Converters is Array || result.Converters.IsReadOnly) result.Converters = result.Converters.ToList();
                result.Converters.Add(new StringEnumConverter());
            }
            // Marks every serialization error as handled, so Json.NET skips the failing member or
            // loop and carries on with the rest.
            if (flags.HasFlag(Flags.Lazy)) result.Error = (s, e) => e.ErrorContext.Handled = true;
            return result;
        }

        public static bool Load(object obj, string path, ICryptoTransform cryptoTransform, Flags flags = Flags.None, params JsonConverter[] converters) => Load(obj, path, DefaultSerializer(flags, converters), cryptoTransform, flags);
        /// <summary>
        /// NoUTF8BOM becomes a UTF8Encoding without a preamble. Otherwise the encoding is left null
        /// and the writer helper chooses it.
        /// </summary>
        public static bool Save(object obj, string path, ICryptoTransform cryptoTransform, Flags flags = Flags.None, params JsonConverter[] converters) => Save(obj, path, DefaultSerializer(flags, converters), cryptoTransform, flags, flags.HasFlag(Flags.NoUTF8BOM) ? new UTF8Encoding(false) : null);

        /// <summary>
        /// Encrypted selects the configuration's DecryptorTransform, and the matching Save uses
        /// EncryptorTransform. Without the flag the file is plain text.
        /// </summary>
        public static bool Load(object obj, string path, Flags flags = Flags.None, params JsonConverter[] converters) => Load(obj, path, flags.HasFlag(Flags.Encrypted) ? SuiteProps.Configuration.DecryptorTransform : null, flags, converters);
        public static bool Load(object obj, string fileName, params JsonConverter[] converters) => Load(obj, fileName, Flags.None, converters);

        public static bool Save(object obj, string path, Flags flags = Flags.None, params JsonConverter[] converters) => Save(obj, path, flags.HasFlag(Flags.Encrypted) ? SuiteProps.Configuration.EncryptorTransform : null, flags, converters);
        public static bool Save(object obj, string fileName, params JsonConverter[] converters) => Save(obj, fileName, Flags.None, converters);

        /// <summary>
        /// Serializes into memory and returns the bytes. data is null and the result false when
        /// saving failed or produced no bytes. Flags.None is passed on, so errors are logged and
        /// never rethrown here. The default serializer is Compact, which keeps type names.
        /// </summary>
        public static bool Save(object obj, out byte[] data, JsonSerializer serializer = null, ICryptoTransform cryptoTransform = null, Encoding encoding = null)
        {
            using (var stream = new MemoryStream())
            {
                bool result = false;
                if (serializer == null) serializer = DefaultSerializer(Flags.Compact);
                // leaveOpen true matters: Save disposes its writer before returning, and
                // MemoryStream.Length would throw ObjectDisposedException on a closed stream.
                result = Save(obj, stream, serializer, cryptoTransform, Flags.None, encoding, true);
                if (result && stream.Length > 0)
                {
                    data = stream.ToArray();
                    return true;
                }
            }
            data = null;
            return false;
        }
        /// <summary>
        /// Formatting and null handling are forced to compact values whatever flags say, so only
        /// the type-name, resolver and enum options from flags survive.
        /// </summary>
        public static bool Save(object obj, out byte[] data, Flags flags = Flags.None, ICryptoTransform cryptoTransform = null, params JsonConverter[] converters)
        {
            var serializer = DefaultSerializer(flags, converters);
            serializer.Formatting = Formatting.None;
            serializer.NullValueHandling = NullValueHandling.Ignore;
            return Save(obj, out data, serializer, cryptoTransform, flags.HasFlag(Flags.NoUTF8BOM) ? new UTF8Encoding(false) : null);
        }
        /// <summary>
        /// The converter-only form defaults to NoTypenames, so its output carries no $type
        /// properties.
        /// </summary>
        public static bool Save(object obj, out byte[] data, params JsonConverter[] converters) => Save(obj, out data, Flags.NoTypenames, null, converters);
        public static bool Save(object obj, out byte[] data, Flags flags = Flags.None, params JsonConverter[] converters) => Save(obj, out data, flags, null, converters);

        /// <summary>
        /// Null or empty data returns false without logging or throwing. Otherwise the bytes take
        /// the stream path, so a failure is handled as AllowInvalid and ThrowException in flags
        /// direct.
        /// </summary>
        public static bool Load(object obj, byte[] data, JsonSerializer serializer, Flags flags, ICryptoTransform cryptoTransform = null)
        {
            if (data == null || data.Length == 0) return false;
            using (var stream = new MemoryStream(data))
            {
                return Load(obj, stream, serializer, cryptoTransform, flags);
            }
        }

        /// <summary>
        /// Creates a new T instead of filling an existing object. Empty data yields default(T).
        /// This method has no try, so decryption and parse errors reach the caller.
        /// </summary>
        public static T Load<T>(byte[] data, JsonSerializer serializer = null, ICryptoTransform cryptoTransform = null)
        {
            if (data == null || data.Length == 0) return default(T);
            if (serializer == null) serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.None,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                NullValueHandling = NullValueHandling.Ignore
            };
            T result;
            using (var stream = new MemoryStream(data))
            {
                if (cryptoTransform != null)
                {
                    // The lock keeps concurrent callers from sharing the transform's block state.
                    // The CryptoStream in Read mode decrypts while the JSON reader pulls text.
                    lock (cryptoTransform)
                    {
                        using (var streamReader = new StreamReader(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read)))
                        {
                            using (var jsonReader = new JsonTextReader(streamReader))
                            {
                                result = serializer.Deserialize<T>(jsonReader);
                            }
                        }
                    }
                }
                else
                {
                    using (var streamReader = StreamHelper.CreateStreamReader(stream, false, 1024))
                    {
                        using (var jsonReader = new JsonTextReader(streamReader))
                        {
                            result = serializer.Deserialize<T>(jsonReader);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses fixed settings (no type names, nulls ignored). Here flags only decide error
        /// handling further down, not serializer behaviour. Null converter entries are skipped.
        /// </summary>
        public static bool Load(object obj, byte[] data, Flags flags = Flags.None, ICryptoTransform cryptoTransform = null, params JsonConverter[] converters)
        {
            var serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.None,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                NullValueHandling = NullValueHandling.Ignore
            };

            foreach (var c in converters)
                if (c != null)
                    serializer.Converters.Add(c);

            return Load(obj, data, serializer, flags, cryptoTransform);
        }
        public static bool Load(object obj, byte[] data, Flags flags, params JsonConverter[] converters) => Load(obj, data, flags, null, converters);

        #endregion

        #region Json public static functions

        public static string SaveText(object obj, Flags flags = Flags.None) => SaveText(obj, flags, null);

        public static string SaveText(object obj, JsonSerializerSettings settings) => SaveText(obj, Flags.None, settings);

        /// <summary>
        /// A null obj throws outside the try. When no settings are given, NoTypenames is always
        /// added, so the returned text carries no $type properties. The result is null when
        /// serialization fails and ThrowException is not set.
        /// </summary>
        public static string SaveText(object obj, Flags flags, JsonSerializerSettings settings)
        {
            if (obj == null) throw new ArgumentException();

            try
            {
                if (settings == null) settings = DefaultSerializerSettings(flags | Flags.NoTypenames);
                return JsonConvert.SerializeObject(obj, settings);
            }
            catch (Exception e)
            {
                ProcessError(e, obj);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return null;
        }

        public static bool LoadText(object obj, string json) => LoadText(obj, json, null);

        /// <summary>
        /// A null json returns false without logging. The text is merged into the existing obj
        /// rather than creating a new instance.
        /// </summary>
        public static bool LoadText(object obj, string json, JsonSerializerSettings settings, Flags flags = Flags.None)
        {
            try
            {
                if (json == null) return false;
                if (settings == null) settings = DefaultSerializerSettings(Flags.NoTypenames);
                JsonConvert.PopulateObject(json, obj, settings);
                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e, obj);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }

        /// <summary>
        /// Unlike SaveText, default settings here keep type names unless flags contain NoTypenames.
        /// Returns default(T) on failure when ThrowException is not set.
        /// </summary>
        public static T DeserializeObject<T>(string json, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            try
            {
                if (settings == null) settings = DefaultSerializerSettings(flags);
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return default;
        }

        #endregion

        #region Json public XML interface

        /// <summary>
        /// Goes through JSON text first and then converts it to an XmlDocument, with rootName
        /// wrapping the top-level properties. The result is null on failure when ThrowException is
        /// not set.
        /// </summary>
        public static XmlDocument SaveXml(object obj, string rootName = null, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            if (obj == null) throw new ArgumentException();
            try
            {
                if (settings == null) settings = DefaultSerializerSettings(Flags.NoTypenames | Flags.IgnoreNull);
                // Switches off type names only for this call and then puts the caller's value
                // back, so $type entries do not appear as XML nodes.
                var tmp = settings.TypeNameHandling;
                settings.TypeNameHandling = TypeNameHandling.None;
                string text = JsonConvert.SerializeObject(obj, settings);
                var result = JsonConvert.DeserializeXmlNode(text, rootName, false);
                settings.TypeNameHandling = tmp;
                return result;
            }
            catch (Exception e)
            {
                ProcessError(e, obj);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return null;
        }

        /// <summary>
        /// The directory is created before serializing. A null document from the overload above is
        /// reported as false without a second log entry.
        /// </summary>
        public static bool SaveXml(object obj, string path, string rootName = null, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException();
            try
            {
                FileHelper.CreateDirectory(Path.GetDirectoryName(path));
                XmlDocument doc = SaveXml(obj, rootName, settings, flags);
                if (doc == null) return false;

                doc.Save(path);

                AllowFileAccess(path);
                return true;
            }
            catch (Exception e)
            {
                ProcessError(e, obj, path);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }

        /// <summary>
        /// Uses the same settings that SaveXml uses by default (no type names, nulls left out) and
        /// adds the given converters.
        /// </summary>
        public static XmlDocument SaveXml(object obj, string rootName = null, params JsonConverter[] converters)
        {
            return SaveXml(obj, rootName, DefaultSerializerSettings(Flags.NoTypenames | Flags.IgnoreNull, converters));
        }

        public static bool SaveXml(object obj, string path, string rootName = null, params JsonConverter[] converters)
        {
            return SaveXml(obj, path, rootName, DefaultSerializerSettings(Flags.NoTypenames | Flags.IgnoreNull, converters));
        }

        /// <summary>
        /// Turns the XML into compact JSON and merges it into obj. With omitRootObject true the
        /// root element is dropped, so its children map straight onto obj's members.
        /// </summary>
        public static bool LoadXml(object obj, XmlDocument xml, bool omitRootObject = false, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            try
            {
                string text = JsonConvert.SerializeXmlNode(xml, Formatting.None, omitRootObject);
                if (text == null) return false;
                if (settings == null) settings = DefaultSerializerSettings(Flags.NoTypenames);
                JsonConvert.PopulateObject(text, obj, settings);
                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e, obj);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }

        public static bool LoadXml(object obj, string path, bool omitRootObject = false, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException();
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver makes XmlDocument skip fetching external DTDs and entities while
                // loading the file.
                doc.XmlResolver = null;
                doc.Load(path);
                return LoadXml(obj, doc, omitRootObject, settings, flags);
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e, obj, path);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }

        public static bool LoadXml(object obj, string path, bool omitRootObject, params JsonConverter[] converters)
        {
            return LoadXml(obj, path, omitRootObject, DefaultSerializerSettings(Flags.NoTypenames, converters));
        }

        public static bool LoadXml(object obj, XmlDocument xml, bool omitRootObject, params JsonConverter[] converters)
        {
            return LoadXml(obj, xml, omitRootObject, DefaultSerializerSettings(Flags.NoTypenames, converters));
        }

        #endregion

        #region Json setting files' functions

        /// <summary>
        /// Always forces Encrypted and tries three folders in order, stopping at the first load
        /// that succeeds. For example, a file absent from CommonSettingsPath but present in
        /// OemDefaultSettingsPath is loaded from there. A file that exists but fails to parse also
        /// falls through. Because loading populates, a partial read can leave obj partly filled
        /// before the next attempt.
        /// </summary>
        public static bool LoadSetting(object obj, string fileName, Flags flags = Flags.None, params JsonConverter[] converters)
        {
            flags |= Flags.Encrypted;

            return Load(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), flags, converters) ||
                   Load(obj, Path.Combine(SuiteProps.Configuration.OemDefaultSettingsPath, fileName), flags, converters) ||
                   Load(obj, Path.Combine(SuiteProps.Configuration.DefaultSettingsPath, fileName), flags, converters);
        }

        /// <summary>
        /// Same lookup order with Encrypted as the only flag.
        /// </summary>
        public static bool LoadSetting(object obj, string fileName, params JsonConverter[] converters)
        {
            const Flags flags = Flags.Encrypted;

            return Load(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), flags, converters) ||
                   Load(obj, Path.Combine(SuiteProps.Configuration.OemDefaultSettingsPath, fileName), flags, converters) ||
                   Load(obj, Path.Combine(SuiteProps.Configuration.DefaultSettingsPath, fileName), flags, converters);
        }

        /// <summary>
        /// Writes only to CommonSettingsPath, the first folder LoadSetting checks, so a saved copy
        /// takes precedence over both default folders.
        /// </summary>
        public static bool SaveSetting(object obj, string fileName, Flags flags = Flags.None, params JsonConverter[] converters)
        {
            return Save(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), flags | Flags.Encrypted, converters);
        }

        public static bool SaveSetting(object obj, string fileName, params JsonConverter[] converters)
        {
            const Flags flags = Flags.Encrypted;
            return Save(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), flags, converters);
        }

        #endregion

        #region Json interfaces for cloneable objects

        /// <summary>
        /// Deep copies by a JSON round trip. It deserializes as source's runtime type, so a derived
        /// instance stays derived even when T is a base type. Type names are kept, so polymorphic
        /// members round-trip too. The Clone streaming context is passed to serialization
        /// callbacks. Errors propagate to the caller.
        /// </summary>
        public static T Clone<T>(T source, params JsonConverter[] converters)
        {
            if (source == null) return default(T);
            var settings = DefaultSerializerSettings(Flags.NoFormatting, converters);
            settings.Context = new StreamingContext(StreamingContextStates.Clone);
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, settings), source.GetType(), settings);
        }

        public static bool Copy(object source, object target, JsonConverter[] converters) => Copy(source, target, Flags.None, converters);

        /// <summary>
        /// Serializes source and populates target with the result, so target's members that are
        /// absent from source's JSON keep their values. A null source returns false without
        /// logging.
        /// </summary>
        public static bool Copy(object source, object target, Flags flags, JsonConverter[] converters)
        {
            if (source == null) return false;
            try
            {
                var settings = DefaultSerializerSettings(Flags.NoFormatting, converters);
                settings.Context = new StreamingContext(StreamingContextStates.Clone);
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(source, settings), target, settings);
                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) ProcessError(e, source);
                if (flags.HasFlag(Flags.ThrowException)) throw;
            }
            return false;
        }
        public static bool Copy(object source, object target) => Copy(source, target, null);

        #endregion

        #region Non public helper functions

        private static void ProcessError(Exception e, object obj = null, string fileName = null)
        {
            string className = obj?.GetType().FullName;
            if (!string.IsNullOrEmpty(className)) e.Data["JsonClass"] = className;
            if (!string.IsNullOrEmpty(fileName))
            {
                e.Data["JsonFile"] = Path.GetFileName(fileName);
                ErrorLogger.Log(Path.GetFileNameWithoutExtension(fileName), e);
            }
            else
            {
                ErrorLogger.Log("JsonTools", e);
            }
        }

        /// <summary>
        /// Returns a name only when the base stream is a FileStream. Errors on memory or crypto
        /// streams therefore log under the generic key.
        /// </summary>
        private static string GetFileStreamName(StreamReader reader) => (reader?.BaseStream as FileStream)?.Name;
        private static string GetFileStreamName(StreamWriter writer) => (writer?.BaseStream as FileStream)?.Name;

        /// <summary>
        /// Thin pass-through to FileHelper, used after each successful file save, with everyone
        /// passed unchanged.
        /// </summary>
        public static void AllowFileAccess(string path, bool everyone = false)
        {
            FileHelper.AllowFileAccess(path, everyone);
        }

        public static void AllowDirectoryAccess(string path, bool everyone = false)
        {
            FileHelper.AllowDirectoryAccess(path, everyone);
        }

        #endregion
    }
    #endregion
}
