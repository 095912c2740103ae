/*
 * Pins the DES, AES and RSA helpers to fixed outputs, and checks RSA public-key decryption against
 * a block signed here with a freshly generated 1024-bit key. ToBlock and FromBlock convert between
 * BigInteger and the 128-byte big-endian blocks passed to elite4. The last test gives Decode1024
 * input in its hex-of-Base64-plus-length layout that was not made with the product key, and
 * expects an empty result.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using DES = Kingdee.DRAVEZA.MobWeb.ServerManager.DES;
using Xunit;

namespace ServerManager.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void DesHelpersMatchKnownValues()
        {
            // Where a decoder exists each value is checked in both directions, so a change to key,
            // mode or padding shows up as a mismatch.
            Assert.Equal("AbXk0uehhfQ=", clsDES.Encrypt("hello"));
            Assert.Equal("hello", clsDES.Decrypt("AbXk0uehhfQ="));
            Assert.Equal("KIS license", DES.Decrypt("add3ffd4488d5a5a79ed12e54b41aff1", "12345678"));
            Assert.Equal("rdP/1EiNWlp57RLlS0Gv8Q==", DES.EncodeForKisApPlat("KIS license", "12345678", true));
            Assert.Equal("KIS license", DES.DecodeForKisApPlat("rdP/1EiNWlp57RLlS0Gv8Q==", "12345678", true));
            Assert.Equal("EjCqBOVHpEbXXDjOe20Q1g==", DES.AESEncrypt("hello world", "0123456789abcdef", "fedcba9876543210"));
        }

        [Fact]
        public void RsaModExpMatchesKnownValue()
        {
            // 2^10 = 1024 = 803 + 221
            Assert.Equal(221L, elite4.Crypt(2, 10));
            // Compares Crypt with BigInteger.ModPow for a second base and exponent under the same
            // modulus 803.
            Assert.Equal(BigInteger.ModPow(123, 77, 803), new BigInteger(elite4.Crypt(123, 77)));
        }

        private static byte[] ToBlock(BigInteger value)
        {
            // ToByteArray is little-endian and may add a trailing zero sign byte. Reversing into a
            // 128-byte array gives big-endian with leading zeros, and the i < 128 bound drops that
            // extra byte for a full 1024-bit value.
            byte[] little = value.ToByteArray();
            byte[] block = new byte[128];
            for (int i = 0; i < little.Length && i < 128; i++)
                block[127 - i] = little[i];
            return block;
        }

        private static BigInteger FromBlock(byte[] bigEndian)
        {
            // One spare zero byte at the high end keeps BigInteger from reading a block whose top
            // bit is set as a negative number.
            byte[] little = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++)
                little[i] = bigEndian[bigEndian.Length - 1 - i];
            return new BigInteger(little);
        }

        [Fact]
        public void RsaPublicDecryptRecoversASignedBlock()
        {
            RSAParameters key;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                key = rsa.ExportParameters(true);
            BigInteger n = FromBlock(key.Modulus), d = FromBlock(key.D);

            // Builds a PKCS#1 type 1 block: 00 01, then bytes 2 to 119 set to FF, byte 120 left as
            // the 00 separator, and the 7 message bytes in 121 to 127.
            byte[] padded = new byte[128];
            padded[1] = 1;
            for (int i = 2; i < 120; i++) padded[i] = 0xFF;
            byte[] text = { (byte)'A', (byte)'B', (byte)'C', (byte)'1', (byte)'2', (byte)'3', (byte)'4' };
            Array.Copy(text, 0, padded, 121, 7);
            // Raising the block to the private exponent d signs it, and the public exponent alone
            // must undo that.
            byte[] cipher = ToBlock(BigInteger.ModPow(FromBlock(padded), d, n));

            elite4.S4_RSA_PUBLIC_KEY pub = new elite4.S4_RSA_PUBLIC_KEY { modulus = ToBlock(n), exponent = ToBlock(FromBlock(key.Exponent)) };
            byte[] plain = new byte[1872];
            long plainLen = 0;
            // A zero return means success, with plainLen set to the 7 recovered bytes.
            Assert.Equal(0, elite4.RSAPublicDecrypt(ref cipher, 128, ref plain, ref plainLen, ref pub));
            Assert.Equal(7L, plainLen);
            Assert.Equal("ABC1234", System.Text.Encoding.ASCII.GetString(plain, 0, 7));

            // Flipping one bit of the signature changes the recovered block, so decryption must
            // now report failure.
            cipher[5] ^= 1;
            Assert.NotEqual(0, elite4.RSAPublicDecrypt(ref cipher, 128, ref plain, ref plainLen, ref pub));
        }

        [Fact]
        public void Decode1024RefusesTextNotSignedWithTheProductKey()
        {
            // 128 bytes in Base64, written as hex of its characters, then the length
            string base64 = Convert.ToBase64String(new byte[128]).Replace('A', 'R');
            string hex = BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(base64)).Replace("-", "");
            Assert.Equal(string.Empty, elite4.Decode1024(hex + "0128"));
        }
    }
}
