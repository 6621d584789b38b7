/*
 * Checks a server for a newer application version and downloads update files. UpdateInfoExist and
 * CheckInfoExist create a random 256-bit AES key and send it RSA-encrypted with one of two
 * embedded public keys. The reply's data field holds Base64 ciphertext and an IV joined by
 * "%IV1%", decrypted with EncryptionMethod.AESDecrypt into DetailData, whose version is compared
 * with the caller's. DownloadFile saves a URL to disk, hashes it with MD5File, and both report
 * through one callback whose first argument is a status code.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Collections;
using System.Threading;
using System.IO;
using System.Net;

namespace CybeTo
{
    /// <summary>
    /// 更新检查
    /// </summary>
    public class UpdateCheckHelper
    {
        /// <summary>
        /// Logs request JSON, raw replies and decrypted payloads at debug level.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(UpdateCheckHelper));
        /// <summary>
        /// Base64 DER public key for the useOld true path. It is passed to AESTool.RSAEncrypt2,
        /// which uses PKCS#1 v1.5 padding.
        /// </summary>
        public static string PublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAid7NNpQtqQgnnhMtisDWt4krNagle/1ORzvJohNHMVzHyydjsEYzm1q2YaewifR1GBd4p7+Lv2DpktAiG7umJoog3CSVLMJAdi19SUx7doIzOTyJb5Tgih9CbJC7DSpPQosr6+0BPlKySdu1L06kHy66MWlwknalfOvMfwQ8HbdKBoUkKNjE9HoR5B4GCu7NACiN5XKxNTbpfrMWZcXvMi3MPhBOuicIeD7zUQw232Q79AHfb8uxlb51Wp3328cq3EisxVkVNwskcyC5NczJDCfn5l7QpRQlObVabie0O+nWC78fDtUp1q+kRB3Qq8ZuF08vpSa7bRrbQp/qxdAD4QIDAQAB";

        /// <summary>
        /// Key for the useOld false path, used with OAEP padding through
        /// AESTool.RSAEncryptRSANONEOAEPPadding.
        /// </summary>
        public static string PublicKeyNew = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA3YSt+Yz5pwg3A7mbnYE1is+URKB5waUH863hWydBNSGoiSzv3UxUo7goqKLAd7mWTDY351ksltm6OaVyJgdoyDWWJLn67uvHHTapYCWQF/FNXyX6PZlqGINVgvoFx9+qBhPw3drMBWFqSTNyNassJ77Ew0ZDl+C/yKr162amDYEsWA8jvX4U20TXYcxo0lCHFJMmOmRIehv9bto3lZ5GbXUdtRjLIGHrTlcpu1j8Dp9QRxYIEPlpgUD72ZAiUZSUkW4WipZ9BqJK+6CVZL5V+0e0emfNbKaEXbyfHi8ryYlDRhp57gEvrE3LfziHz65St/ilJOFqms1RoC4D3Gw1sQIDAQAB";
        /// <summary>
        /// Appended after the request JSON and timestamp before hashing to form the sign header. It
        /// is not itself added to the request.
        /// </summary>
        public static string appSecret = "YOUR_APP_SECRET";
        /// <summary>
        /// Sent as the appId header on the useOld false path.
        /// </summary>
        public static string appid = "YOUR_APP_ID";

        /// <summary>
        /// Generates an RSA key pair, exports both XML forms and discards them. It always returns
        /// an empty string.
        /// </summary>
        public static string Test()
        {
            System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
            string privateKey = RSA.ToXmlString(true);
            string publicKey = RSA.ToXmlString(false);
            return "";
        }

        /// <summary>
        /// 检查是否有更新，阻塞直到得到结果
        /// </summary>
        public static DetailData UpdateInfoExist(string url, Version currentVerison, string languageCode = "", bool useOld = true, QueryPackageVO reqDataDetail = null)
        {
            // encryRanKey is the Base64 of the whole 32-byte key. encryRanKey16 is the Base64 of
            // its first 16 bytes, reused as the IV for the request payload.
            string encryRanKey = "";
            string encryRanKey16 = "";
            using (var aesCry = new System.Security.Cryptography.RijndaelManaged())
            {
                // KeySize is set before GenerateKey so that a 256-bit key is produced.
                aesCry.KeySize = 256;
                aesCry.GenerateKey();
                encryRanKey = Convert.ToBase64String(aesCry.Key, 0, aesCry.Key.Length);
                encryRanKey16 = Convert.ToBase64String(aesCry.Key, 0, 16);
            }
            
            ReqData reqData = new ReqData();
            if(useOld == true)
            {
                // What gets RSA-encrypted is the 44-character Base64 text of the key, not the raw
                // key bytes.
                reqData.aesKey = Commonlib.AESTool.RSAEncrypt2(PublicKey, encryRanKey);
            }
            else
            {
                reqData.aesKey = Commonlib.AESTool.RSAEncryptRSANONEOAEPPadding(PublicKeyNew, encryRanKey);
            }
            // The old path sends this request with empty data. The new path serializes it again
            // after filling data.
            reqData.data = "";
            string jsonReq = Commonlib.JsonHelper.SerializeObject(reqData);
            string resu = "";

            if (useOld == true)
            {
                resu = HttpRequestCommonF.HttpRequestByPost(url, jsonReq);
            }
            else
            {
                //生成data
                string jsonInfo = Commonlib.JsonHelper.SerializeObject(reqDataDetail);
                log.Debug("UpdateInfo reqDataDetail:" + jsonInfo);

                // Encrypt2 uses the 32-byte key with its own first 16 bytes as the IV. The IV's
                // Base64 is appended after "%IV1%", giving "cipher%IV1%iv".
                string encryData = Convert.ToBase64String(Common4W.EncryptionMethod.Encrypt2(Encoding.UTF8.GetBytes(jsonInfo), Convert.FromBase64String(encryRanKey), Convert.FromBase64String(encryRanKey16)));
                encryData = encryData + "%IV1%" + encryRanKey16;
                reqData.data = encryData;
                // jsonReq is rebuilt here, after data is set, because the signature below is
                // computed over exactly this string.
                jsonReq = Commonlib.JsonHelper.SerializeObject(reqData);


                //生成头部
                string ts = System.Convert.ToInt64((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
                // ts above is whole seconds since the Unix epoch in UTC. The same string is both
                // sent and hashed.
                Hashtable headers = new Hashtable();
                headers.Add("appId", appid);
                headers.Add("ts", ts);

                // sign is the lowercase SHA-256 hex of the request JSON, then ts, then appSecret,
                // joined with no separator.
                string sign = Commonlib.AESTool.GetSha256(jsonReq + ts + appSecret);
                headers.Add("sign", sign);

                resu = HttpRequestCommonF.HttpRequestByPost(url, jsonReq, headers);
            }

            

            log.Debug("UpdateInfo jsonReq:" + jsonReq);
            log.Debug("UpdateInfo res:" + resu);
            // An empty reply, which HttpRequestByPost also returns for any failure, ends the check
            // with null.
            if (!string.IsNullOrEmpty(resu))
            {
                try
                {
                    UpdateInfo updateInfo = Commonlib.JsonHelper.DeserializeJsonToObject<UpdateInfo>(resu);
                    // code is compared as a string. Any other value, or a missing code, returns
                    // null.
                    if ("200".Equals(updateInfo.code))
                    {
                        
                        try
                        {
                            string result = updateInfo.data;
                            // Splitting on the literal "%IV1%" gives the ciphertext at index 0 and
                            // the server's IV at index 1. A reply without the separator throws at
                            // index 1 and returns null through the catch.
                            string encryData = System.Text.RegularExpressions.Regex.Split(result, "%IV1%")[0];
                            string encryData16 = System.Text.RegularExpressions.Regex.Split(result, "%IV1%")[1];

                            // Decrypts with the key generated above but with the IV sent by the
                            // server.
                            string docrypt = Common4W.EncryptionMethod.AESDecrypt(encryData, Convert.FromBase64String(encryRanKey), Convert.FromBase64String(encryData16));
                            log.Debug("UpdateInfo docrypt res:" + docrypt);

                            DetailData updateInfoDetail = Commonlib.JsonHelper.DeserializeJsonToObject<DetailData>(docrypt);
                            // Builds major, minor and build from maxVersion, minVersion and
                            // NewFiexdVeresion, so "2", "1", "5" gives 2.1.5. A null string counts
                            // as 0, and non-numeric text throws. A three-part Version has an
                            // undefined revision, so it compares as older than 2.1.5.0.
                            Version newVersionData = new Version(Convert.ToInt32(updateInfoDetail.maxVersion), Convert.ToInt32(updateInfoDetail.minVersion), Convert.ToInt32(updateInfoDetail.NewFiexdVeresion));
                            // Only a strictly greater version returns the details. An equal or
                            // lower one returns null.
                            if (newVersionData > currentVerison)
                                return updateInfoDetail;
                            else
                                return null;
                        }
                        catch
                        {
                            return null;
                        }

                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// Starts a new thread and returns true at once, and the result arrives only through
        /// callback on that thread. The codes are 1 with details for a newer version, 0 when not
        /// newer, -2 when code is not "200", and -1 for an empty reply or any other failure. Unlike
        /// UpdateInfoExist, it posts only the encrypted key, with empty data and no signed headers,
        /// whichever key useOld selects.
        /// </summary>
        public static bool CheckInfoExist(string url, Version currentVerison, Action<int, DetailData> callback,string languageCode = "", bool useOld = true)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    string encryRanKey = "";
                    // Only the full key is kept, because the IV for the reply comes from the
                    // server.
                    using (var aesCry = new System.Security.Cryptography.RijndaelManaged())
                    {
                        aesCry.KeySize = 256;
                        aesCry.GenerateKey();
                        encryRanKey = Convert.ToBase64String(aesCry.Key, 0, aesCry.Key.Length);
                    }

                    ReqData reqData = new ReqData();
                    if (useOld == true)
                    {
                        reqData.aesKey = Commonlib.AESTool.RSAEncrypt2(PublicKey, encryRanKey);
                    }
                    else
                    {
                        reqData.aesKey = Commonlib.AESTool.RSAEncryptRSANONEOAEPPadding(PublicKeyNew, encryRanKey);
                    }
                    reqData.data = "";
                    string jsonReq = Commonlib.JsonHelper.SerializeObject(reqData);
                    string resu = HttpRequestCommonF.HttpRequestByPost(url, jsonReq);
                    log.Debug("UpdateInfo res:" + resu);
                    if (!string.IsNullOrEmpty(resu))
                    {

                        UpdateInfo updateInfo = Commonlib.JsonHelper.DeserializeJsonToObject<UpdateInfo>(resu);
                        if ("200".Equals(updateInfo.code))
                        {

                            try
                            {
                                string result = updateInfo.data;
                                string encryData = System.Text.RegularExpressions.Regex.Split(result, "%IV1%")[0];
                                string encryData16 = System.Text.RegularExpressions.Regex.Split(result, "%IV1%")[1];

                                string docrypt = Common4W.EncryptionMethod.AESDecrypt(encryData, Convert.FromBase64String(encryRanKey), Convert.FromBase64String(encryData16));


                                DetailData updateInfoDetail = Commonlib.JsonHelper.DeserializeJsonToObject<DetailData>(docrypt);
                                Version newVersionData = new Version(Convert.ToInt32(updateInfoDetail.maxVersion), Convert.ToInt32(updateInfoDetail.minVersion), Convert.ToInt32(updateInfoDetail.NewFiexdVeresion));
                                if (newVersionData > currentVerison)
                                {
                                    // An exception thrown by callback here lands in the catch
                                    // below, which calls callback again with -1.
                                    if (callback != null)
                                        callback(1, updateInfoDetail);
                                }
                                else
                                {
                                    if (callback != null)
                                        callback(0, null);
                                }
                            }
                            catch
                            {
                                if (callback != null)
                                    callback(-1, null);
                            }

                        }
                        else
                        {
                            if (callback != null)
                                callback(-2, null);
                        }
                    }
                    else
                    {
                        if (callback != null)
                            callback(-1, null);
                    }
                }
                catch
                {
                    if (callback != null)
                        callback(-1, null);
                }
            });
            // The thread is not marked as background, so a pending check keeps the process running
            // until it finishes.
            thread.Start();
            return true;
        }


        /// <summary>
        /// Streams url to savePath, overwriting any existing file, then hashes the saved file.
        /// callback receives 0 with bytes so far and ContentLength, then MD5File's code 1, then 2
        /// with the MD5 hex in the last argument. Returns false on any exception and true
        /// otherwise, even when hashing failed and the reported MD5 is empty.
        /// </summary>
        public static bool DownloadFile(string url, string savePath, Action<int, long, long, string> callback)
        {
            long totalBytes = 0;

            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                // Both timeouts are 2000 ms: getting the response and each read must finish within
                // two seconds.
                request.ReadWriteTimeout = 2000;
                request.Timeout = 2000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // ContentLength is -1 when the server sends no length, so the reported total
                    // can be -1.
                    totalBytes = response.ContentLength;
                    using (Stream stream = response.GetResponseStream())
                    {

                        using (Stream fs = new FileStream(savePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Delete))
                        {
                            try
                            {
                                long totalDownloadedByte = 0;
                                byte[] by = new byte[1024];
                                int osize = stream.Read(by, 0, by.Length);
                                while (osize > 0)
                                {
                                    // Progress is reported before each chunk of up to 1024 bytes
                                    // is written.
                                    totalDownloadedByte = osize + totalDownloadedByte;
                                    if (callback != null)
                                        callback(0, totalDownloadedByte, totalBytes, "");

                                    fs.Write(by, 0, osize);

                                    osize = stream.Read(by, 0, by.Length);
                                }
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                        }
                    }
                }

                // Hashing starts only after the using blocks have closed the file, so every
                // written byte is on disk when MD5File reopens it.
                string md5 = MD5File(savePath, callback);
                if (callback != null)
                    callback(2, 0, 0, md5);


            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashes the file in 1 MiB chunks, feeding every chunk but the last to TransformBlock and
        /// the last to TransformFinalBlock. Returns 32 uppercase hex characters, or an empty string
        /// after calling callback with -2 on failure.
        /// </summary>
        public static string MD5File(string filePath, Action<int, long, long, string> callback)
        {


            try
            {

                System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
                md5Hasher.Initialize();
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var totalBytes = fs.Length;
                    int bufferMax = 1024 * 1024;
                    var data = new byte[bufferMax];
                    long readBuffer = 0;
                    while (readBuffer < totalBytes)
                    {
                        // The last chunk is shortened to what remains: a 2.5 MiB file is read as 1
                        // MiB, 1 MiB and 0.5 MiB.
                        long tempBuffer = bufferMax;
                        if (readBuffer + tempBuffer > fs.Length)
                        {
                            tempBuffer = fs.Length - readBuffer;
                        }


                        fs.Read(data, 0, Convert.ToInt32(tempBuffer));
                        if (readBuffer + tempBuffer < fs.Length)
                        {
                            md5Hasher.TransformBlock(data, 0, Convert.ToInt32(tempBuffer), data, 0);
                        }
                        else
                        {
                            md5Hasher.TransformFinalBlock(data, 0, Convert.ToInt32(tempBuffer));
                        }
                        // readBuffer always advances by a full 1 MiB, so the last progress value
                        // can exceed totalBytes; the 2.5 MiB example reports 3 MiB.
                        readBuffer += bufferMax;
                        if (callback != null)
                            callback(1, readBuffer, totalBytes, "");
                    }
                }


                // Hash is read only after TransformFinalBlock has processed the last chunk.
                byte[] hash = md5Hasher.Hash;
                md5Hasher.Clear();

                StringBuilder sb = new StringBuilder(32);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
            catch
            {
                if (callback != null)
                    callback(-2, 0, 0, "");

                return "";
            }
        }
    }

    /// <summary>
    /// Request body: aesKey holds the RSA-encrypted Base64 AES key. data holds the encrypted
    /// payload joined to its IV by "%IV1%", or an empty string on the old path.
    /// </summary>
    public class ReqData
    {
        public string aesKey { get; set; }

        public string data { get; set; }
    }

    public class RequestData
    {

        public string langCode { get; set; }


    }

    /// <summary>
    /// Outer reply: code must equal "200", and data carries Base64 ciphertext and an IV separated
    /// by "%IV1%".
    /// </summary>
    public class UpdateInfo
    {

        public string code { get; set; }

        public string msg { get; set; }

        public string data { get; set; }

    }


    /// <summary>
    /// Decrypted update details. Its three version strings form the Version that is compared with
    /// the current one.
    /// </summary>
    public class DetailData
    {
        public string maxVersion { get; set; }
        public string minVersion { get; set; }

        public string fixdVersion { get; set; }
        public string fixedVersion { get; set; }
        public string fileMd5 { get; set; }
        /// <summary>
        /// 1 强制安装 2 静默安装 3 可选
        /// </summary>

        public string updateType { get; set; }
        public string downloadUrl { get; set; }
        public string fileServerHost { get; set; }
        /// <summary>
        /// Maps the JSON name updateDesc to this property.
        /// </summary>
        [JsonProperty(PropertyName = "updateDesc")]
        public string update_desc { get; set; }

        /// <summary>
        /// Not serialized. Returns fixdVersion if it is non-empty, else fixedVersion, else "0"; for
        /// example "" and "7" give "7".
        /// </summary>
        [JsonIgnore]
        public string NewFiexdVeresion
        {
            get
            {
                if (!string.IsNullOrEmpty(fixdVersion))
                {
                    return fixdVersion;
                }
                else if (!string.IsNullOrEmpty(fixedVersion))
                {
                    return fixedVersion;
                }
                return "0";
            }
        }
    }

    /// <summary>
    /// Serialized to JSON, encrypted with Encrypt2 and sent as data on the useOld false path of
    /// UpdateInfoExist.
    /// </summary>
    public class QueryPackageVO
    {
        public string language { get; set; }
        public string currentVersion { get; set; }
        public string windowsVersion { get; set; }
        public string userRegion { get; set; }
        public string pcBrand { get; set; }
        public string pcModel { get; set; }
    }
}
