/*
 * Checks the key shield controller when no key is attached, and the mapping from key names to
 * buffer slots. The mapping method is private, so the theory reaches it through reflection on the
 * singleton and then passes its result to the public GetBufferLenAndOffSet.
 */
using System.Reflection;
using Kingdee.DRAVEZA.MobWeb.ServerManager;
using Xunit;

namespace ServerManager.Tests
{
    public class KeyShieldTests
    {
        [Fact]
        public void NoKeyPresentLeavesTheCheckUndecided()
        {
            string id, type, err;
            CheckResultType result = KeyShieldController.GetInstance().CheckKeyShield(".", out id, out type, out err);

            // With no key the check neither passes nor fails: it returns Continue, type "1", and
            // an empty id and error.
            Assert.Equal(CheckResultType.Continue, result);
            Assert.Equal(string.Empty, id);
            Assert.Equal("1", type);
            Assert.Equal(string.Empty, err);
        }

        [Theory]
        [InlineData("TryExpireDate", 19, 19)]
        [InlineData("licenseinfo", 59, 0)]
        public void KeyNameMapsToItsSlot(string key, int offSet, int len)
        {
            // Looked up by name with the NonPublic and Instance flags; renaming the method or
            // making it static makes GetMethod return null and the test fail.
            MethodInfo byKey = typeof(KeyShieldController).GetMethod("GetReadWriteTypeByKey", BindingFlags.NonPublic | BindingFlags.Instance);
            ReadWriteType rwType = (ReadWriteType)byKey.Invoke(KeyShieldController.GetInstance(), new object[] { key });

            int bufLen, off;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out off);
            Assert.Equal(offSet, off);
            Assert.Equal(len, bufLen);
        }
    }
}
