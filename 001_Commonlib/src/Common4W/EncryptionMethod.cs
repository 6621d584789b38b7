/*
 * Provides static AES and RSA helpers plus hex and byte conversions used by the update check.
 * Encrypt and Decrypt use AesCryptoServiceProvider with its default CBC mode and PKCS7 padding,
 * and they return null on failure. Encrypt2, AESDecrypt and Decrypt2 use Rijndael in CFB mode
 * without padding. Their input is zero-filled to a 16-byte multiple and the output is cut back to
 * the original length, so the ciphertext is exactly as long as the plaintext. AESDecrypt and
 * Decrypt2 take Base64 ciphertext and return UTF-8 text, while the RSA methods exchange keys as
 * XML strings made by CreateRSAKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;


namespace Common4W
{
    /// <summary>
    /// Holds no state. Each call creates its own cipher objects and keeps nothing between calls.
    /// </summary>
    public class EncryptionMethod
    {
        /// <summary>
        /// AES加密,返回数组类型
        /// </summary>
        /// <param name="input">需要加密的数据</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">IV</param>
        /// <returns>加密后数据</returns>
        public static byte[] Encrypt(byte[] input, byte[] key, byte[] iv)
        {
            // Any failure, such as a key or IV of invalid length or a null input, is swallowed and
            // shows up only as a null result.
            try
            {
                //创建一个AES的加密对象
                using (var aesProvider = new AesCryptoServiceProvider())
                {
                    aesProvider.Key = key;
                    aesProvider.IV = iv;

                    var transform = aesProvider.CreateEncryptor(aesProvider.Key, aesProvider.IV);
                    using (var memStream = new MemoryStream())
                    {
                        using (var crytStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
                        {
                            crytStream.Write(input, 0, input.Length);
                        }
                        // ToArray runs only after the CryptoStream has been disposed, which writes
                        // the last padded block. With PKCS7 the result is always whole 16-byte
                        // blocks: 20 input bytes become 32, and 16 input bytes also become 32.
                        return memStream.ToArray();
                    }
                }
            }
            catch (System.Exception)
            { }
            return null;
        }

        /// <summary>
        /// Encrypts in CFB mode with 128-bit feedback and no padding, returning ciphertext as long
        /// as the input. Each CFB ciphertext byte depends only on the key, the IV and the plaintext
        /// up to that byte, so the alignment zeros do not change the leading output. Dropping their
        /// ciphertext still lets a zero-filling decryptor recover the data. Exceptions from a bad
        /// key or IV reach the caller.
        /// </summary>
        public static byte[] Encrypt2(byte[] toEncryptArray, byte[] keyArray,byte[] iv)
        {
            //不使用填充，数据补0对齐到16的倍数，加密后截回原长度
            byte[] newEncryptArray;
            // Example: 20 bytes give exp 4, so the buffer grows to 32 bytes with 12 trailing
            // zeros. A 32-byte input is used as is, without copying.
            int exp = toEncryptArray.Length % 16;
            if (exp == 0)
            {
                newEncryptArray = toEncryptArray;//16的倍数无需补齐
            }
            else
            {
                newEncryptArray = new byte[toEncryptArray.Length + 16 - exp];
                Array.Copy(toEncryptArray, newEncryptArray, toEncryptArray.Length);
            }

            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = keyArray; // 设置密钥
                rDel.IV = iv;   // 设置初始化向量
                rDel.Mode = CipherMode.CFB;//采用cfb加密模式
                rDel.Padding = PaddingMode.None;// 不使用填充
                // BlockSize and FeedbackSize of 128 make each feedback step a full 16-byte block,
                // which matches the 16-byte alignment above.
                rDel.BlockSize = 128;
                rDel.FeedbackSize = 128;

                using (ICryptoTransform cTransform = rDel.CreateEncryptor())
                {
                    // With PaddingMode.None the transform accepts only whole blocks, which is why
                    // the input was zero-filled first.
                    byte[] resultArray = cTransform.TransformFinalBlock(newEncryptArray, 0, newEncryptArray.Length); // 执行加密
                    if (exp == 0)
                    {
                        return resultArray;
                    }
                    else
                    {
                        // Keeps only the first toEncryptArray.Length ciphertext bytes (for example
                        // 20 of 32), so the output length equals the plaintext length.
                        byte[] realResultArray = new byte[toEncryptArray.Length];
                        Array.Copy(resultArray, 0, realResultArray, 0, toEncryptArray.Length);

                        return realResultArray; // 返回加密后的数据
                    }
                   
                }
            }
        }


        /// <summary>
        /// AES 解密,将不足16字节倍数的数据补0后解密
        /// </summary>
        /// <param name="text">被解密传入的数据</param>
        /// <param name="pwdBytes">解密密钥</param>
        /// <param name="ivBytes">解密IV</param>
        /// <returns>解密后输出结果</returns>
        public static string AESDecrypt(string text, byte[] pwdBytes, byte[] ivBytes)
        {
            // Decodes the Base64 text, zero-fills it to a 16-byte multiple, decrypts in CFB
            // without padding, and keeps only as many bytes as were decoded before turning them
            // into UTF-8. Nothing is caught here: bad Base64, key or IV lengths throw to the
            // caller.
            RijndaelManaged myRijndael = new RijndaelManaged();
            //明确转换模式为CFB
            myRijndael.Mode = CipherMode.CFB;
            //设置填充方式为None
            myRijndael.Padding = PaddingMode.None;

            //获得输入的字节数组
            byte[] inputBytes = Convert.FromBase64String(text);
            //根据输入的字节数组的真实输入长度确定获取的需要解密信息长度（使得其为16的倍数）
            int inputNum = inputBytes.Length;
            int realInputNum = inputNum;//应该输出的字节数
            // Example: 20 decoded bytes give remainder 4, so inputNum becomes 32 while
            // realInputNum stays 20.
            int remainder = inputNum % 16;
                 
            if (remainder > 0)
            {
                inputNum = inputNum + 16 - remainder;
            }


            //将修改过长度的字节数组装进去，其余拿0来填充
            byte[] inputBytesNew = new byte[inputNum];

            // The bytes after the real data stay zero. Their decrypted output is discarded by the
            // Take below.
            inputBytes.CopyTo(inputBytesNew, 0);


            //配置解密参数
            myRijndael.Key = pwdBytes;
            myRijndael.IV = ivBytes;
            //创建解密器
            ICryptoTransform ctTransf = myRijndael.CreateDecryptor();

            //对传入的数据进行解密操作
            byte[] decryBytes = ctTransf.TransformFinalBlock(inputBytesNew, 0, inputBytesNew.Length);
            ctTransf.Dispose();
            myRijndael.Dispose();
            //返回由真实的输入字节数控制的字节数组

            byte[] result = decryBytes.Take(realInputNum).ToArray();

            // Cutting to realInputNum before decoding keeps the decrypted alignment bytes out of
            // the string.
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// 数据解密
        /// </summary>
        /// <param name="key">密钥</param>
        /// <param name="iv">IV</param>
        /// <param name="pToDecrypt">需要进行解密的数据</param>
        /// <returns>解密完成的数据</returns>
        public static string Decrypt2(byte[] key, byte[] iv ,string pToDecrypt)
        {
            // Uses the same zero-fill-and-trim scheme as AESDecrypt, with FeedbackSize fixed at
            // 128. Any failure, including bad Base64, returns an empty string, so the caller
            // cannot tell a failure from an empty plaintext.
            try
            {


                RijndaelManaged aes = new RijndaelManaged
                {
                    Key = key,
                    Mode = CipherMode.CFB,
                    FeedbackSize = 128,
                    IV = iv
                };
                aes.Padding = PaddingMode.None;

                var decryptor = aes.CreateDecryptor(key, iv);

                byte[] toDecryptArray = Convert.FromBase64String(pToDecrypt);

                //对齐到16的倍数
                int realInputNum = toDecryptArray.Length;
                int remainder = toDecryptArray.Length % 16;

                if (remainder > 0)
                {
                    realInputNum = realInputNum + 16 - remainder;
                }


                //将修改过长度的字节数组装进去，其余拿0来填充
                byte[] inputBytesNew = new byte[realInputNum];

                toDecryptArray.CopyTo(inputBytesNew, 0);
                byte[] resultArray = decryptor.TransformFinalBlock(inputBytesNew, 0, inputBytesNew.Length);

                // Decodes only the first toDecryptArray.Length bytes (for example 20 of 32), so
                // decrypted alignment bytes never reach the string.
                return Encoding.UTF8.GetString(resultArray, 0, toDecryptArray.Length);
            }
            catch (Exception)
            {
                return "";
            }
        }



        /// <summary>
        /// 将16进制字符串转换为字节数组
        /// </summary>
        /// <param name="hexString">待转换的16进制字符串</param>
        /// <returns>返回已转换的字节数组</returns>
        public static byte[] Hex_16To2(string hexString)
        {
            // An odd-length string gets a trailing '0': "ABC" becomes "ABC0" and yields {0xAB,
            // 0xC0}, so the last digit becomes the high half of a byte.
            if (hexString.Length % 2 != 0)
            {
                hexString += "0";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                // Each pair of characters is parsed as base 16. A non-hex character throws
                // FormatException, and a null string fails earlier, at Length.
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;

        }


        /// <summary>
        /// 将字节数组转换为16进制字符串
        /// </summary>
        /// <param name="bytes">待转换的字节数组</param>
        /// <returns>返回已转换的16进制数(字符串)</returns>
        private string Hex_2To16(byte[] bytes)
        {
            // A null array gives an empty string rather than an exception.
            string returnStr = string.Empty;
            // At most 65535 bytes are converted. For a longer array only the first 65535 bytes
            // appear, as 131070 characters.
            int length = UInt16.MaxValue;
            if (bytes != null)
            {
                StringBuilder sb = new StringBuilder();
                if (bytes.Length < length)
                    length = bytes.Length;
                for (int i = 0; i < length; i++)
                {
                    // Example: {0x0A, 0xFF} gives "0AFF".
                    sb.Append(bytes[i].ToString("X2"));//大写，字母格式为两位
                }

                returnStr = sb.ToString();
            }
            return returnStr;

        }

        /// <summary>
        /// AES解密内存流数据，去掉 Encrypt 加上的 PKCS7 填充
        /// </summary>
        public static byte[] Decrypt(byte[] input, byte[] key, byte[] iv)
        {

            // Zero-fills the input to a 16-byte multiple before decrypting. Output of Encrypt is
            // already such a multiple and passes through unchanged.
            int inputNum = input.Length;
            //获得有真实数据的数组长度
            int remainder = inputNum % 16;

            if (remainder > 0)
            {
                inputNum = inputNum + 16 - remainder;
            }


            //将修改过长度的字节数组装进去，其余拿0来填充
            byte[] inputBytesNew = new byte[inputNum];

            input.CopyTo(inputBytesNew, 0);


            // Any failure, such as a wrong key or a last block whose padding does not check out,
            // returns null.
            try
            {

                using (var aesProvider = new AesCryptoServiceProvider())
                {
                    aesProvider.Key = key;
                    aesProvider.IV = iv;

                    aesProvider.Padding = PaddingMode.PKCS7; //与 Encrypt 相同的填充

                    var transform = aesProvider.CreateDecryptor(aesProvider.Key, aesProvider.IV);
                    using (var memStream = new MemoryStream())
                    {
                        using (var crytStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
                        {
                            crytStream.Write(inputBytesNew, 0, inputBytesNew.Length);
                        }
                        // Disposing the CryptoStream finishes decryption and removes the PKCS7
                        // padding, so 32 bytes from Encrypt of 20 bytes give back 20.
                        return memStream.ToArray();
                    }
                }

            }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// RSA生成秘钥
        /// </summary>
        public static RSAKey CreateRSAKey()
        {
            // A new RSACryptoServiceProvider generates a fresh key pair. ToXmlString(true)
            // includes the private parameters, while ToXmlString(false) holds only the modulus and
            // exponent.
            RSAKey key = new RSAKey();
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            key.PrivateKey = RSA.ToXmlString(true);
            key.PublicKey = RSA.ToXmlString(false);
            return key;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of code with an XML key using OAEP padding (the true argument).
        /// Either XML form works, since only the public part is needed. Text too long for one RSA
        /// block makes Encrypt throw.
        /// </summary>
        public static byte[] RSAEncrypt(string code, string key)
        {
            byte[] DataValueToEncrypt = Encoding.UTF8.GetBytes(code);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(key);
            return RSA.Encrypt(DataValueToEncrypt, true);
        }

        /// <summary>
        /// Needs the private XML key and ciphertext made with OAEP, as RSAEncrypt produces. A
        /// mismatch throws CryptographicException to the caller.
        /// </summary>
        public static byte[] RSADecrypt(byte[] ciphertext, string key)
        {
            byte[] decryptedbytes;
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(key);
            //若参数为true. 则早期的 Windows OAEP 填充时会用到其中的SHA1哈希算法
            decryptedbytes = RSA.Decrypt(ciphertext, true);
            return decryptedbytes;
        }

        /// <summary>
        /// 将字符串转换成byte[]
        /// </summary>
        public static byte[] Str2Bytes(string strTemp)
        {
            // Parses dash-separated hex pairs in the form of BitConverter.ToString: "0A-FF-10"
            // gives {0x0A, 0xFF, 0x10}. An empty string splits into one empty element, and
            // byte.Parse then throws FormatException.
            string[] chars = strTemp.Split(new char[] { '-' });
            byte[] ret = new byte[chars.Length];
            for (int i = 0; i < chars.Length; i++)
            {
                ret[i] = byte.Parse(chars[i], NumberStyles.AllowHexSpecifier);
            }
            return ret;
        }
    }

    /// <summary>
    /// Holds the XML key pair from CreateRSAKey. PrivateKey also contains the public parameters.
    /// </summary>
    public class RSAKey
    {
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
    }

}
