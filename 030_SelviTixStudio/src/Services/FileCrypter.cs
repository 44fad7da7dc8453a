using System;
using System.IO;
using System.Security.Cryptography;
using Common.Interfaces.Configuration;
using Common.SuiteTools;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// The file work of the -encrypt and -decrypt command line options: an encrypted copy "x.cext"
    /// of "x.ext" and back. The program allows them to supervisors only (App).
    /// </summary>
    public static class FileCrypter
    {
        /// <summary>
        /// Writes an encrypted copy; with no output name, "x.ext" becomes "x.cext" in the same
        /// folder. Returns the output file.
        /// </summary>
        public static string EncryptFile(string inFile, string outFile, string password, IConfiguration configuration)
        {
            if (String.IsNullOrEmpty(inFile))
                throw new FileNotFoundException();

            if (String.IsNullOrEmpty(outFile))
            {
                string ext = Path.GetExtension(inFile).Replace(".", "");
                outFile = Path.GetDirectoryName(inFile) + "\\" + Path.GetFileNameWithoutExtension(inFile) + ".c" + ext;
            }

            // An empty or missing password uses the configuration's built-in encryptor.
            var cryptoTransform = String.IsNullOrEmpty(password) ?
               configuration.EncryptorTransform : SuiteProps.CreateCryptoTransform(password, true);

            using (Stream rfs = new FileStream(inFile, FileMode.Open, FileAccess.Read))
            using (Stream cfs = new CryptoStream(new FileStream(outFile, FileMode.Create, FileAccess.Write), cryptoTransform, CryptoStreamMode.Write))
            {
                // The buffer holds 64 cipher input blocks per read.
                var blocks = new byte[cryptoTransform.InputBlockSize * 64];
                int size;
                while ((size = rfs.Read(blocks, 0, blocks.Length)) > 0)
                    cfs.Write(blocks, 0, size);

                rfs.Close();

                cfs.Flush();
                cfs.Close();
            }

            return outFile;
        }

        /// <summary>
        /// Reverses EncryptFile; with no output name, "x.cext" becomes "x.ext". As there, an empty
        /// or missing password uses the built-in decryptor. Returns the output file.
        /// </summary>
        public static string DecryptFile(string inFile, string outFile, string password, IConfiguration configuration)
        {
            if (String.IsNullOrEmpty(inFile))
                throw new FileNotFoundException();

            if (String.IsNullOrEmpty(outFile))
            {
                string ext = Path.GetExtension(inFile).Replace(".c", "");
                outFile = Path.Combine(Path.GetDirectoryName(inFile), Path.GetFileNameWithoutExtension(inFile) + "." + ext);
            }

            var cryptoTransform = String.IsNullOrEmpty(password) ?
               configuration.DecryptorTransform : SuiteProps.CreateCryptoTransform(password, false);

            using (Stream wfs = new FileStream(outFile, FileMode.Create, FileAccess.Write))
            using (Stream cfs = new CryptoStream(new FileStream(inFile, FileMode.Open, FileAccess.Read), cryptoTransform, CryptoStreamMode.Read))
            {
                var blocks = new byte[cryptoTransform.InputBlockSize * 64];
                int size;
                while ((size = cfs.Read(blocks, 0, blocks.Length)) > 0)
                    wfs.Write(blocks, 0, size);

                cfs.Close();

                wfs.Flush();
                wfs.Close();
            }

            return outFile;
        }
    }
}
