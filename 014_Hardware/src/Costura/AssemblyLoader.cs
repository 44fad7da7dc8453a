/*
 * Resolves assemblies that the runtime cannot find by loading them from resources embedded in the
 * executing assembly. Once Attach subscribes ResolveAssembly to the current domain's
 * AssemblyResolve event, each failed lookup first checks a cache of names already known to be
 * missing. It then returns a loaded assembly with the same name and culture. Failing that, it maps
 * the lowercased, culture-prefixed name to a resource, inflates it if deflate-compressed, and
 * loads it from bytes. The name tables are filled once by the static constructor and only read
 * afterwards, while the miss cache is shared across threads under a lock.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;

    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because resolve events may fire on several threads at once.
        /// </summary>
        readonly static object nullCacheLock = new object();
        /// <summary>
        /// Names for which no embedded resource was found. Only key presence matters; the stored
        /// value is always true.
        /// </summary>
        readonly static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lowercased simple name, culture-prefixed for satellite assemblies, to its
        /// manifest resource name.
        /// </summary>
        readonly static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as assemblyNames but for symbol resources. Nothing is added to it here, so
        /// assemblies load without symbols.
        /// </summary>
        readonly static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add(@"welvovex", @"costura.welvovex.dll.compressed");
            assemblyNames.Add(@"bouncycastle.cryptography", @"costura.bouncycastle.cryptography.dll.compressed");
            assemblyNames.Add(@"peldador.gen2.core", @"costura.peldador.gen2.core.dll.compressed");
            assemblyNames.Add(@"peldador.gen2.detector", @"costura.peldador.gen2.detector.dll.compressed");
            assemblyNames.Add(@"peldador.gen2.portablemea", @"costura.peldador.gen2.portablemea.dll.compressed");
            assemblyNames.Add(@"peldador.gen2.protocol", @"costura.peldador.gen2.protocol.dll.compressed");
        }

        /// <summary>
        /// Turns a null culture into the empty string, so null and neutral cultures compare equal
        /// in ReadExistingAssembly.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return string.Empty;
            }

            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture name match
        /// case-insensitively. Version and public key token are not compared, so any loaded version
        /// satisfies the request.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the lookup key. For example, MyLib with culture de-DE becomes de-de.mylib, and
        /// with a neutral culture it is just mylib.
        /// </summary>
        private static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            var resourceName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                resourceName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + resourceName).ToLowerInvariant();
            }

            return resourceName;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // The whole resource is inflated into memory because the deflate stream and its source
            // are disposed when this block ends. The position is rewound so the caller reads from
            // the start.
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var assemblyStream = new MemoryStream();
                    CopyTo(compressStream, assemblyStream);
                    assemblyStream.Position = 0;
                    return assemblyStream;
                }
            }

            // An uncompressed resource is returned as is, and this is null when no resource has
            // that name.
            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the key is absent, which ReadFromEmbeddedResources treats as not
        /// embedded.
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Returns null if no assembly resource matches. Otherwise it loads from raw bytes, adding
        /// symbol bytes when a symbol resource shares the same key.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var resourceName = GetAssemblyResourceName(requestedAssemblyName);

            byte[] assemblyBytes;
            using (var assemblyStream = LoadStream(assemblyNames, resourceName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyBytes = ReadStream(assemblyStream);
            }

            using (var symbolsStream = LoadStream(symbolNames, resourceName))
            {
                if (symbolsStream != null)
                {
                    var symbolsBytes = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyBytes, symbolsBytes);
                }
            }

            return Assembly.Load(assemblyBytes);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var unresolvedAssemblyName = e.Name;

            var requestedAssemblyName = new AssemblyName(unresolvedAssemblyName);

            // A name that failed before skips both the domain scan and the resource lookup.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(unresolvedAssemblyName))
                {
                    return null;
                }
            }

            var assembly = ReadExistingAssembly(requestedAssemblyName);
            if (assembly != null)
            {
                return assembly;
            }

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The miss is recorded before the retargetable fallback, so later requests for
                    // this name return null at once.
                    nullCache[unresolvedAssemblyName] = true;
                }
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        static int isAttached;

        /// <summary>
        /// Interlocked.Exchange lets only the first call proceed, even with concurrent callers, so
        /// the handler is never added twice. A first call with subscribe false still counts, and
        /// later calls with true then do nothing.
        /// </summary>
        public static void Attach(bool subscribe)
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            if (subscribe)
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += ResolveAssembly;
            }
        }
    }
}
