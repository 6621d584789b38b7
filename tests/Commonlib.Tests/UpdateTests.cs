/*
 * Integration tests of UpdateCheckHelper, HttpRequestCommonF and the download helpers against a
 * local UpdateServer on a loopback port. ServerFixture fills a temp folder with a text file, a
 * 5000-byte package and the detail JSON, starts one server for the test class and deletes the
 * folder on dispose. xUnit builds a new test class instance per test, so the constructor resets
 * the static key and secret fields that some tests replace. The shared collection keeps other
 * classes from touching those statics meanwhile.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CybeTo;
using Stubs;
using Xunit;

namespace Commonlib.Tests
{
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps repeated or parallel runs from sharing files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "UpdateServerTests_" + Guid.NewGuid().ToString("N"));
        public readonly UpdateServer Server;

        public ServerFixture()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "notes.txt"), "first line\nsecond line");
            // Byte i is (i*7) mod 256; for example, i = 40 gives 280, which becomes 24. The
            // content is therefore not uniform, and a misplaced block would change the MD5.
            File.WriteAllBytes(Path.Combine(Folder, "package.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            string detail = Path.Combine(Folder, "detail.json");
            // The server's GET handler resolves the bare file name in downloadUrl inside Folder;
            // the assertions look for maxVersion 2, minVersion 1 and fixedVersion 3.
            File.WriteAllText(detail, "{\"maxVersion\":\"2\",\"minVersion\":\"1\",\"fixedVersion\":\"3\",\"downloadUrl\":\"package.bin\"}");
            Server = new UpdateServer(FreePort(), Folder, detail, "test-secret");
            Server.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port, which is released at once so the caller can
            // bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [Collection("Statics")]
    public class UpdateTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fixture;
        private readonly string url;

        public UpdateTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            url = fixture.Server.Url;
            UpdateCheckHelper.PublicKey = fixture.Server.PublicKey;
            UpdateCheckHelper.PublicKeyNew = fixture.Server.PublicKey;
            // Must equal the secret the fixture's server was built with, or the new-protocol sign
            // check answers 401.
            UpdateCheckHelper.appSecret = "test-secret";
        }

        [Fact]
        public void HttpHelpersReturnTheServersText()
        {
            // Each GET must give its connection back, or the third waits for a free one.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal("first line\nsecond line", HttpRequestCommonF.HttpRequestByGet(url + "notes.txt"));
            }
            Assert.Equal("first line\nsecond line", HttpRequestCommonF.GetPageContent(url + "notes.txt", new CookieContainer(), 5000, null, "en-US"));
            // An empty JSON body has no aesKey, so the server answers code 500, and the helper
            // returns that JSON as text.
            Assert.StartsWith("{\"code\":\"500\"", HttpRequestCommonF.HttpRequestByPost(url, "{}"));
            // Nothing listens on a freshly freed port, so the failed POST is expected to come back
            // as an empty string.
            Assert.Equal("", HttpRequestCommonF.HttpRequestByPost("http://127.0.0.1:" + ServerFixture.FreePort() + "/", "{}"));
        }

        [Fact]
        public void OldProtocolGivesTheDetailOnlyForANewerVersion()
        {
            // Read as maxVersion.minVersion.fixedVersion, as Program.Describe prints it, the
            // announced version is 2.1.3. A current 2.0.9 gets the details, and 2.1.3 itself gets
            // null.
            DetailData detail = UpdateCheckHelper.UpdateInfoExist(url, new Version(2, 0, 9));

            Assert.Equal("package.bin", detail.downloadUrl);
            // NewFiexdVeresion is filled from the JSON field fixedVersion.
            Assert.Equal("3", detail.NewFiexdVeresion);
            Assert.Null(UpdateCheckHelper.UpdateInfoExist(url, new Version(2, 1, 3)));
        }

        [Fact]
        public void NewProtocolIsSignedWithTheAppSecret()
        {
            QueryPackageVO query = new QueryPackageVO { language = "zh-CN", currentVersion = "1.0.0" };

            Assert.Equal("2", UpdateCheckHelper.UpdateInfoExist(url, new Version(1, 0, 0), "zh-CN", false, query).maxVersion);

            // A different secret changes the SHA-256 sign header, so the server replies 401 and
            // the helper returns null.
            UpdateCheckHelper.appSecret = "wrong-secret";
            Assert.Null(UpdateCheckHelper.UpdateInfoExist(url, new Version(1, 0, 0), "zh-CN", false, query));
        }

        private static Tuple<int, DetailData> Check(string url)
        {
            Tuple<int, DetailData> result = null;
            // CheckInfoExist reports through a callback that may come later; the event turns it
            // into a blocking wait of at most 20 seconds.
            ManualResetEvent done = new ManualResetEvent(false);
            UpdateCheckHelper.CheckInfoExist(url, new Version(1, 0), (code, detail) =>
            {
                result = Tuple.Create(code, detail);
                done.Set();
            });
            Assert.True(done.WaitOne(20000));
            return result;
        }

        [Fact]
        public void CheckInfoExistCallsBackWithTheOutcome()
        {
            Tuple<int, DetailData> found = Check(url);
            Assert.Equal(1, found.Item1);
            Assert.Equal("1", found.Item2.minVersion);

            // The other fixture's key differs from this server's, so the server can no longer
            // decrypt the aesKey. The other fixture's folder is deleted on leaving the block, but
            // the key string stays set.
            using (ServerFixture other = new ServerFixture())
            {
                UpdateCheckHelper.PublicKey = other.Server.PublicKey;
            }
            // The server then fails to decrypt and replies code 500, which the callback is
            // expected to report as -2; code 1 means details were found.
            Assert.Equal(-2, Check(url).Item1);
        }

        [Fact]
        public void CheckInfoExistWithTheNewProtocolEncryptsTheKeyForPublicKeyNew()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            UpdateCheckHelper.PublicKeyNew = RsaTests.PublicKeyOf(rsa);
            string listenUrl = "http://127.0.0.1:" + ServerFixture.FreePort() + "/";
            string body;
            // A bare listener records the raw request instead of answering it, so the test can
            // decrypt the aesKey that was sent.
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(listenUrl);
                listener.Start();
                // GetContext runs only after this call returns, so the request must be sent in the
                // background or the test would block.
                UpdateCheckHelper.CheckInfoExist(listenUrl, new Version(1, 0), null, "", false);
                HttpListenerContext context = listener.GetContext();
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
            }

            byte[] aesKey = Convert.FromBase64String(JsonHelper.DeserializeJsonToObject<ReqData>(body).aesKey);
            // The aesKey opens with OAEP to the Base64 text of a 32-byte key, which is AES-256.
            Assert.Equal(32, Convert.FromBase64String(Encoding.UTF8.GetString(rsa.Decrypt(aesKey, true))).Length);
        }

        [Fact]
        public void DownloadFileWritesThePackageAndReportsItsMd5()
        {
            string savePath = Path.Combine(fixture.Folder, "saved.bin");
            string lastMd5 = null;
            int lastState = -1;

            // Each call overwrites the captured values, so only the final report's state and MD5
            // are checked.
            Assert.True(UpdateCheckHelper.DownloadFile(url + "package.bin", savePath, (state, done, total, md5) =>
            {
                lastState = state;
                lastMd5 = md5;
            }));

            byte[] saved = File.ReadAllBytes(savePath);
            Assert.Equal(File.ReadAllBytes(Path.Combine(fixture.Folder, "package.bin")), saved);
            Assert.Equal(2, lastState);
            // The expected MD5 is upper-case hex without dashes, as BitConverter.ToString followed
            // by Replace produces it.
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(saved)).Replace("-", ""), lastMd5);
        }

        [Fact]
        public void MD5FileOfAMissingFileIsEmptyAndCallsBackMinusTwo()
        {
            int state = 0;

            // A missing file gives an empty hash and a callback with state -2, not an exception.
            Assert.Equal("", UpdateCheckHelper.MD5File(Path.Combine(fixture.Folder, "missing.bin"), (s, done, total, md5) => state = s));
            Assert.Equal(-2, state);
        }
    }
}
