// Stand-in for the outside vendor library's PrivateSecretUtil (not available). Its decoding of a stored data key
// is unknown: the stand-in hands the key text back unchanged, and for an indexed value "name,key" the key part.
namespace Kingdee.BOS.Encrypt.WEB.Utils
{
    public static class PrivateSecretUtil
    {
        public static string GetIndexDataKeyValue(string value)
        {
            return value.Substring(value.IndexOf(',') + 1);
        }
    }
}
