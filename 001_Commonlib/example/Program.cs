/*
 * Runs a command-line walk through the update and crypto helpers, taking the server URL, current
 * version, app secret and public key from args[0] to args[3]. It fills the static
 * UpdateCheckHelper settings before any call. It then asks for an update with the old protocol and
 * with the new one. When the new check returns details, it downloads the package into the temp
 * folder and compares the MD5 reported at the end with the announced one. It finishes with a
 * SHA-256 of "abc" and an AES encrypt-and-decrypt round trip under a fresh random key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Common4W;
using Commonlib;
using CybeTo;

namespace Example
{
    /// <summary>
    /// Example.exe serverUrl currentVersion appSecret publicKey: checks for an update with both
    /// protocols, downloads the package and prints its MD5, then a SHA-256 and an AES round trip.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // With fewer than four arguments these indexings throw IndexOutOfRangeException;
            // args[3] fills both key fields.
            string url = args[0];
            Version currentVersion = new Version(args[1]);
            UpdateCheckHelper.appSecret = args[2];
            UpdateCheckHelper.PublicKey = args[3];
            UpdateCheckHelper.PublicKeyNew = args[3];

            Console.WriteLine("old protocol: " + Describe(UpdateCheckHelper.UpdateInfoExist(url, currentVersion)));
            QueryPackageVO query = new QueryPackageVO { language = "en-US", currentVersion = args[1] };
            DetailData detail = UpdateCheckHelper.UpdateInfoExist(url, currentVersion, "en-US", false, query);
            Console.WriteLine("new protocol: " + Describe(detail));

            if (detail != null)
            {
                // downloadUrl serves both as a path relative to the server URL and as the file
                // name under the temp folder.
                string savePath = Path.Combine(Path.GetTempPath(), detail.downloadUrl);
                string md5 = "";
                UpdateCheckHelper.DownloadFile(url + detail.downloadUrl, savePath, (state, done, total, hash) =>
                {
                    // State 2 is the report that carries the finished file's hash, as the download
                    // test checks; md5 stays empty if that report never comes.
                    if (state == 2)
                        md5 = hash;
                });
                Console.WriteLine("downloaded " + savePath + ", MD5 " + md5 + (md5 == detail.fileMd5 ? ", as announced" : ", announced " + detail.fileMd5));
            }

            Console.WriteLine("SHA-256 of \"abc\": " + AESTool.GetSha256("abc"));
            // A 32-byte key means AES-256, and a 16-byte IV is one AES block.
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
                random.GetBytes(iv);
            }
            byte[] cipher = EncryptionMethod.Encrypt2(Encoding.UTF8.GetBytes("AES round trip, 往返"), key, iv);
            Console.WriteLine("AES: " + EncryptionMethod.AESDecrypt(Convert.ToBase64String(cipher), key, iv));
        }

        private static string Describe(DetailData detail)
        {
            if (detail == null)
                return "no newer version";
            return string.Format("version {0}.{1}.{2}, package {3}", detail.maxVersion, detail.minVersion, detail.NewFiexdVeresion, detail.downloadUrl);
        }
    }
}
