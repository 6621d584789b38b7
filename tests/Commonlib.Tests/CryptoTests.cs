/*
 * xUnit checks of the crypto and image helpers in EncryptionMethod, AESTool and QcodeCreate, run
 * on fixed inputs. The AES tests share a constant key and IV. The RSA tests make keys with .NET or
 * BouncyCastle and open each helper's output with the other side, which shows which padding the
 * helper used. The image test carries PNG bytes through a Latin-1 string.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common4W;
using Commonlib;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Commonlib.Tests
{
    public class AesTests
    {
        /// <summary>
        /// Bytes 1 to 32 make a 256-bit key and bytes 100 to 115 a 16-byte IV; they are fixed so
        /// that a failure repeats.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        private static readonly byte[] Iv = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();

        [Fact]
        public void Encrypt2ThenAESDecryptGivesTheTextBackAtItsLength()
        {
            string text = "{\"language\":\"zh-CN\"} 文件";
            byte[] plain = Encoding.UTF8.GetBytes(text);
            // Makes sure the text is not a whole number of blocks, so the length check below shows
            // that Encrypt2 adds no padding.
            Assert.NotEqual(0, plain.Length % 16);

            byte[] cipher = EncryptionMethod.Encrypt2(plain, Key, Iv);

            // Without padding the cipher has exactly as many bytes as the text.
            Assert.Equal(plain.Length, cipher.Length);
            Assert.Equal(text, EncryptionMethod.AESDecrypt(Convert.ToBase64String(cipher), Key, Iv));
        }

        [Fact]
        public void Decrypt2ReadsEncrypt2AtItsLengthAndGivesEmptyForTextThatIsNotBase64()
        {
            string text = "{\"language\":\"zh-CN\"} 文件";
            byte[] cipher = EncryptionMethod.Encrypt2(Encoding.UTF8.GetBytes(text), Key, Iv);

            Assert.Equal(text, EncryptionMethod.Decrypt2(Key, Iv, Convert.ToBase64String(cipher)));
            // Decrypt2 is expected to return an empty string, not to throw, for input that isn't
            // Base64.
            Assert.Equal("", EncryptionMethod.Decrypt2(Key, Iv, "not base64 %%"));
        }

        [Fact]
        public void DecryptOfEncryptGivesTheDataBack()
        {
            byte[] plain = Encoding.ASCII.GetBytes("hello");

            // Only the round trip is checked; no length relation between input and output is
            // asserted for Encrypt.
            Assert.Equal(plain, EncryptionMethod.Decrypt(EncryptionMethod.Encrypt(plain, Key, Iv), Key, Iv));
        }

        [Fact]
        public void HexAndDashedTextBecomeBytes()
        {
            // Hex_16To2 accepts either letter case: "0aFF10" gives bytes 10, 255 and 16. Str2Bytes
            // reads dash-separated pairs.
            Assert.Equal(new byte[] { 0x0a, 0xff, 0x10 }, EncryptionMethod.Hex_16To2("0aFF10"));
            Assert.Equal(new byte[] { 0x01, 0xab, 0xff }, EncryptionMethod.Str2Bytes("01-AB-ff"));
        }
    }

    public class RsaTests
    {
        [Fact]
        public void XmlKeysEncryptAndDecryptWithOaep()
        {
            RSAKey key = EncryptionMethod.CreateRSAKey();
            // The public XML must not carry the private exponent element.
            Assert.DoesNotContain("<D>", key.PublicKey);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(key.PrivateKey);

            // RSAEncrypt's output opens with Decrypt(..., true), that is OAEP, and RSADecrypt also
            // reads it with the private XML.
            byte[] oaep = EncryptionMethod.RSAEncrypt("secret", key.PublicKey);
            Assert.Equal("secret", Encoding.UTF8.GetString(rsa.Decrypt(oaep, true)));
            Assert.Equal("secret", Encoding.UTF8.GetString(EncryptionMethod.RSADecrypt(oaep, key.PrivateKey)));
        }

        internal static string PublicKeyOf(RSACryptoServiceProvider rsa)
        {
            // Gives the Base64 DER SubjectPublicKeyInfo, the key form that AESTool and
            // UpdateCheckHelper take; UpdateTests reuses it.
            var info = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.GetRsaPublicKey(rsa));
            return Convert.ToBase64String(info.GetDerEncoded());
        }

        [Fact]
        public void AESToolEncryptsForTheKeyHolder()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            string publicKey = PublicKeyOf(rsa);

            // fOAEP false means PKCS#1 v1.5. RSAEncrypt returns raw bytes and RSAEncrypt2 Base64,
            // while the third helper returns Base64 that opens only with OAEP (true).
            Assert.Equal("a", Encoding.UTF8.GetString(rsa.Decrypt(AESTool.RSAEncrypt(publicKey, "a"), false)));
            Assert.Equal("b", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(AESTool.RSAEncrypt2(publicKey, "b")), false)));
            Assert.Equal("c", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(AESTool.RSAEncryptRSANONEOAEPPadding(publicKey, "c")), true)));
        }

        [Fact]
        public void RSADeEncry222OpensABlockThePrivateKeyMade()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            string publicKey = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetDerEncoded());
            // Encrypting with the private key makes a block signed by the key holder, which
            // RSADeEncry222 must open with the public key.
            var cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(true, pair.Private);
            byte[] plain = Encoding.UTF8.GetBytes("signed 数据");

            byte[] block = cipher.ProcessBlock(plain, 0, plain.Length);

            Assert.Equal("signed 数据", AESTool.RSADeEncry222(Convert.ToBase64String(block), publicKey));
        }

        [Fact]
        public void GetSha256GivesLowerCaseHex()
        {
            // The expected value is the SHA-256 of "abc" in lower-case hex without separators.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", AESTool.GetSha256("abc"));
        }
    }

    public class QcodeCreateTests
    {
        [Fact]
        public void GetMemoryStreamToImageReadsAnImageCarriedInText()
        {
            // ISO-8859-1 maps each byte value 0 to 255 to one char and back, so the binary PNG
            // survives the string.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string png;
            using (Bitmap bitmap = new Bitmap(3, 2))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                png = latin1.GetString(ms.ToArray());
            }

            Image image = QcodeCreate.getMemoryStreamToImage(png, latin1);

            Assert.Equal(new Size(3, 2), image.Size);
            // Empty text gives null instead of throwing.
            Assert.Null(QcodeCreate.getMemoryStreamToImage("", latin1));
        }
    }
}
