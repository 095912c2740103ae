using Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace EncryptAndDecrypt.Tests
{
    public class CryptoTests
    {
        const string Key = "0123456789abcdef0123456789abcdef";
        // AES-256-GCM of "你好, hello" with key/nonce as UTF-8 text (reference value from another implementation)
        const string Known = "fRRH3+Z3tDudYE/R3GST7Gj3Dt7yxBUaTZf9IGo=";

        [Fact]
        public void AesGcm_KnownValues()
        {
            Assert.Equal(Known, AESGCMHelper.Encrypt(Key, "0123456789ab", "你好, hello"));
            Assert.Equal("你好, hello", AESGCMHelper.Decrypt(Key, "0123456789ab", Known));
            var withNonce = Convert.ToBase64String(Encoding.UTF8.GetBytes("0123456789ab").Concat(Convert.FromBase64String(Known)).ToArray());
            Assert.Equal("你好, hello", AESGCMHelper.DecryptWithoutIv(Key, withNonce));
            // a changed byte fails the tag check
            var bad = Convert.FromBase64String(Known);
            bad[0] ^= 1;
            Assert.ThrowsAny<Exception>(() => AESGCMHelper.Decrypt(Key, "0123456789ab", Convert.ToBase64String(bad)));
        }

        [Theory]
        [InlineData("张三", 0, "张三")]
        [InlineData("张三丰", 1, "张**")]
        [InlineData("13812345678", 2, "138****5678")]
        [InlineData("110101199001011234", 3, "110101********1234")]
        [InlineData("6222020200112233", 4, "************2233")]
        [InlineData("abcd@example.com", 5, "a***@example.com")]
        [InlineData("abcdef", 9, "a****f")]
        [InlineData("123", 2, "***")]
        public void Desensity_MasksByType(string value, int type, string expected)
        {
            Assert.Equal(expected, DataDesensityHelper.DataDesensity(value, type));
        }
    }
}
