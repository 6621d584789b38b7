// Stand-in for the vendor's update server, which can't be had here. It answers what
// CybeTo.UpdateCheckHelper sends (old protocol: RSA PKCS#1 key; new protocol, with appId/ts/sign
// headers: RSA OAEP key, SHA-256 sign and AES-CFB data) with the newest package's details, and
// serves the files of one folder for the HTTP helpers and the download.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Stubs
{
    public class UpdateServer : IDisposable
    {
        private const string IvSeparator = "%IV1%";

        private readonly HttpListener listener = new HttpListener();
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
        private readonly string folder;
        private readonly string detailFile;
        private readonly string appSecret;

        /// <summary>
        /// Base URL, such as http://127.0.0.1:8765/
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Base64 SubjectPublicKeyInfo of this run's key, the form of UpdateCheckHelper.PublicKey
        /// </summary>
        public string PublicKey { get; private set; }

        public UpdateServer(int port, string folder, string detailFile, string appSecret)
        {
            this.folder = folder;
            this.detailFile = detailFile;
            this.appSecret = appSecret;
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            PublicKey = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.GetRsaPublicKey(rsa)).GetDerEncoded());
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    byte[] body = context.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase) ? Encoding.UTF8.GetBytes(Answer(context.Request)) : ReadFile(context.Request);
                    if (body == null)
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private byte[] ReadFile(HttpListenerRequest request)
        {
            string path = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(request.Url.AbsolutePath)));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Answers an update check with UpdateInfo JSON: code "200" and the details encrypted
        /// under the client's AES key, or another code when the request can't be read.
        /// </summary>
        private string Answer(HttpListenerRequest request)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string ts = request.Headers["ts"];
            string sign = request.Headers["sign"];
            bool newProtocol = request.Headers["appId"] != null && ts != null && sign != null;
            if (newProtocol && sign != Sha256Hex(body + ts + appSecret))
            {
                return Reply("401", "sign differs", null);
            }
            try
            {
                JObject reqData = JObject.Parse(body);
                byte[] encryptedKey = Convert.FromBase64String((string)reqData["aesKey"]);
                byte[] key = Convert.FromBase64String(Encoding.UTF8.GetString(rsa.Decrypt(encryptedKey, newProtocol)));
                if (newProtocol)
                {
                    string[] parts = ((string)reqData["data"]).Split(new[] { IvSeparator }, StringSplitOptions.None);
                    byte[] query = Cfb(false, key, Convert.FromBase64String(parts[1]), Convert.FromBase64String(parts[0]));
                    JObject.Parse(Encoding.UTF8.GetString(query));
                }
                byte[] iv = new byte[16];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(iv);
                }
                byte[] detail = Cfb(true, key, iv, File.ReadAllBytes(detailFile));
                return Reply("200", "success", Convert.ToBase64String(detail) + IvSeparator + Convert.ToBase64String(iv));
            }
            catch (Exception e)
            {
                return Reply("500", e.Message, null);
            }
        }

        private static string Reply(string code, string msg, string data)
        {
            return JsonConvert.SerializeObject(new { code = code, msg = msg, data = data });
        }

        private static string Sha256Hex(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in sha256.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// AES-CFB with 128-bit feedback and no padding: the data is filled with zeros to whole
        /// blocks and the result cut back to the data's length.
        /// </summary>
        private static byte[] Cfb(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            byte[] blocks = new byte[(data.Length + 15) / 16 * 16];
            Array.Copy(data, blocks, data.Length);
            using (RijndaelManaged aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CFB;
                aes.Padding = PaddingMode.None;
                aes.FeedbackSize = 128;
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv))
                {
                    byte[] result = transform.TransformFinalBlock(blocks, 0, blocks.Length);
                    Array.Resize(ref result, data.Length);
                    return result;
                }
            }
        }

        /// <summary>
        /// UpdateServer.exe port folder detail.json appSecret: prints the public key, then serves
        /// until the process ends.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe port folder detail.json appSecret");
                Environment.Exit(2);
            }
            UpdateServer server = new UpdateServer(int.Parse(args[0]), args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine(server.PublicKey);
            Console.Error.WriteLine("update server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
