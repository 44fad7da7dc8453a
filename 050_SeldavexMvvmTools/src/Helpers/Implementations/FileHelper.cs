using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class FileHelper
    {
        /// <summary>Creates the directory (and its parents) if it does not exist and allows access to it</summary>
        public static void CreateDirectory(string path, bool everyone = false)
        {
            if (string.IsNullOrEmpty(path) || Directory.Exists(path))
                return;
            Directory.CreateDirectory(path);
            AllowDirectoryAccess(path, everyone);
        }

        public static StreamReader OpenText(string path)
        {
            return new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        /// <summary>Creates or overwrites the file; UTF-8 with BOM unless another encoding is given</summary>
        public static StreamWriter CreateFile(string path, Encoding encoding = null, FileOptions options = FileOptions.None)
        {
            return new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, options),
                encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// The name with each character a file name cannot hold replaced by '_'; the wildcards '*'
        /// and '?' stay when <paramref name="replaceWildcards"/> is false, so a search pattern keeps working
        /// </summary>
        public static string GetSafeFileName(this string fileName, bool replaceWildcards = true)
        {
            if (fileName == null)
                return null;
            var invalid = Path.GetInvalidFileNameChars();
            var chars = fileName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if ((chars[i] == '*' || chars[i] == '?') && !replaceWildcards)
                    continue;
                if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '*' || chars[i] == '?')
                    chars[i] = '_';
            }
            return new string(chars);
        }

        /// <summary>Deletes the files of the directory that match the pattern, all but the newest <paramref name="keepCount"/></summary>
        public static void Cleanup(string directory, string pattern, int keepCount)
        {
            if (!Directory.Exists(directory))
                return;
            var files = new DirectoryInfo(directory).GetFiles(pattern);
            Array.Sort(files, (a, b) => b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));
            for (int i = keepCount; i < files.Length; i++)
                files[i].Delete();
        }

        /// <summary>Grants the local users (or everyone) full control of the file; leaves it as it is where rights cannot be set</summary>
        public static void AllowFileAccess(string path, bool everyone = false)
        {
            try
            {
                var security = File.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(Account(everyone), FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(path, security);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Grants the local users (or everyone) full control of the directory and what it holds; leaves it as it is where rights cannot be set</summary>
        public static void AllowDirectoryAccess(string path, bool everyone = false)
        {
            try
            {
                var security = Directory.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(Account(everyone), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, security);
            }
            catch (Exception)
            {
            }
        }

        static IdentityReference Account(bool everyone)
        {
            return new SecurityIdentifier(everyone ? WellKnownSidType.WorldSid : WellKnownSidType.BuiltinUsersSid, null);
        }
    }
}
