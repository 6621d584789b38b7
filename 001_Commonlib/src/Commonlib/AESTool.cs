/*
 * Wraps RSA public-key encryption and SHA-256 hashing for the update request. Public keys arrive
 * as Base64 DER SubjectPublicKeyInfo and are parsed by BouncyCastle's PublicKeyFactory. RSAEncrypt
 * hands the modulus and exponent to the .NET provider, while RSAEncrypt2 and
 * RSAEncryptRSANONEOAEPPadding encrypt with BouncyCastle ciphers and return Base64. GetSha256
 * gives the lowercase 64-character hex digest used to sign requests.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Commonlib
{
    public class AESTool
    {
        public static byte[] RSAEncrypt(string publickey,string content)
        {
            //对明文进行RSA公钥加密
            System.Security.Cryptography.RSACryptoServiceProvider rSAProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
            byte[] key = Convert.FromBase64String(publickey);

            var asymmetricKeyParameter = PublicKeyFactory.CreateKey(key);
            // The cast throws InvalidCastException if the key is not RSA.
            var RsaKeyParameters = (RsaKeyParameters)asymmetricKeyParameter;

            var param = new RSAParameters();
            // ToByteArrayUnsigned drops any leading sign byte, giving the unsigned big-endian form
            // that RSAParameters expects.
            param.Modulus = RsaKeyParameters.Modulus.ToByteArrayUnsigned();

            param.Exponent = RsaKeyParameters.Exponent.ToByteArrayUnsigned();
            rSAProvider.ImportParameters(param);
            // false selects PKCS#1 v1.5 padding. The result is raw bytes, not Base64.
            return rSAProvider.Encrypt(Encoding.UTF8.GetBytes(content), false);
        }

        public static string RSAEncrypt2(string publickey, string content)
        {
            //对明文进行RSA公钥加密
            byte[] key = Convert.FromBase64String(publickey);

            var asymmetricKeyParameter = PublicKeyFactory.CreateKey(key);

            // PKCS#1 v1.5 padding. The content must fit in one key-sized block or DoFinal throws.
            var newprovider = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
            newprovider.Init(true, asymmetricKeyParameter);

            byte[] bytes = Encoding.UTF8.GetBytes(content);

            bytes = newprovider.DoFinal(bytes, 0, bytes.Length);


            return Convert.ToBase64String(bytes);
        }

        public static string RSAEncryptRSANONEOAEPPadding(string publickey, string content)
        {
            //对明文进行RSA公钥加密
            byte[] publickeybytes = Convert.FromBase64String(publickey);

            var asymmetricKeyParameter = PublicKeyFactory.CreateKey(publickeybytes);

            // OAEP padding, so the receiver must decrypt with OAEP rather than PKCS#1 v1.5.
            var newprovider = CipherUtilities.GetCipher("RSA/NONE/OAEPPadding");
            newprovider.Init(true, asymmetricKeyParameter);

            byte[] bytes = Encoding.UTF8.GetBytes(content);

            bytes = newprovider.DoFinal(bytes, 0, bytes.Length);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Takes the key straight from fixed positions of the decoded bytes: 128 modulus bytes from
        /// offset 29 and 3 exponent bytes from offset 159. Shorter input throws
        /// IndexOutOfRangeException. It then runs PKCS#1 v1.5 in the decrypt direction (Init false)
        /// with these public values, recovering data produced with the matching private key.
        /// </summary>
        public static string RSADeEncry222(string content, string publickey)
        {
            byte[] d = Convert.FromBase64String(publickey);
            int ModulusLenth = 128;
            int ExponentLenth = 3;
            byte[] Modulus = new byte[ModulusLenth];
            byte[] Exponent = new byte[ExponentLenth];
            for (int i = 0; i < ModulusLenth; i++)
            {
                Modulus[i] = d[29 + i];
            }
            for (int i = 0; i < ExponentLenth; i++)
            {
                Exponent[i] = d[159 + i];
            }
                      

            // Sign 1 reads the bytes as an unsigned big-endian number.
            Org.BouncyCastle.Math.BigInteger m = new Org.BouncyCastle.Math.BigInteger(1, Modulus);
            Org.BouncyCastle.Math.BigInteger e = new Org.BouncyCastle.Math.BigInteger(1, Exponent);

            RsaKeyParameters RsaParameters = new RsaKeyParameters(false, m, e);
            Org.BouncyCastle.Crypto.IAsymmetricBlockCipher cip = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());

            cip.Init(false, RsaParameters);
            byte[] cc = Convert.FromBase64String(content);
            cc = cip.ProcessBlock(cc, 0, cc.Length);

            return System.Text.Encoding.UTF8.GetString(cc, 0, cc.Length);
        }

        /// <summary>
        /// 计算SHA256摘要
        /// </summary>
        /// <param name="sigText">待计算的文本</param>
        /// <returns>小写16进制摘要</returns>
        public static string GetSha256(string sigText)
        {
            // 创建256哈希对象
                SHA256 Sha256 = SHA256.Create();
            // 输入字符串转为字节数组
                byte[] inputByteArray = Encoding.UTF8.GetBytes(sigText);
            // 计算signature对象的哈希值
                byte[] sha256Byte = Sha256.ComputeHash(inputByteArray);
            // 哈希值转换为字符串，0-9，a-f;
                return BitConverter.ToString(sha256Byte).Replace("-", "").ToLower(); 
        }
    }
}
