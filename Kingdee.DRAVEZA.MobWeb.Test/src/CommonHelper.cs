/*
 * Static helpers for a test harness: pretty-printing JSON text, checking whether a reflected
 * method has the business-method shape, AES-decrypting version data, choosing a connection string
 * from a product ID, listing product IDs as a table, and posting form data over HTTP. The helpers
 * share no state and can be called in any order. Each one catches its own exceptions and signals
 * failure through its return value (the original string, false, or null) rather than throwing. Two
 * small classes at the end each pair a reflected name with a display name.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.DRAVEZA.MobWeb.DBCommon;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Reflection;
using System.Security.Cryptography;
using System.Net;
using System.Net.Cache;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Newtonsoft.Json;


namespace Kingdee.DRAVEZA.MobWeb.Test
{
    internal static class CommonHelper
    {
        /// <summary>
        /// 将JSON 字符串String 转成格式化的字符串(多行，每级缩进4位)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        internal static string ConvertJsonString(string str)
        {
            //格式化json字符串
            try
            {
                // Round-trips the text: it is parsed into a generic object graph and written back
                // with indentation, so any valid JSON comes out reformatted; for example {"a":1}
                // becomes a three-line block with "a" indented four spaces.
                JsonSerializer serializer = new JsonSerializer();
                TextReader tr = new StringReader(str);
                JsonTextReader jtr = new JsonTextReader(tr);
                object obj = serializer.Deserialize(jtr);
                // Deserialize yields null for empty input or the literal null, and in that case
                // the input is returned unchanged.
                if (obj != null)
                {
                    StringWriter textWriter = new StringWriter();
                    JsonTextWriter jsonWriter = new JsonTextWriter(textWriter)
                    {
                        Formatting = Formatting.Indented,
                        Indentation = 4,
                        IndentChar = ' '
                    };
                    serializer.Serialize(jsonWriter, obj);
                    return textWriter.ToString();
                }
                else
                {
                    return str;
                }
            }
            catch 
            {
                // Any parse error, including a null str rejected by StringReader, is swallowed and
                // the caller gets its input back, so callers cannot tell unparsable text from text
                // that needed no change.
                return str;
            }
        }

        /// <summary>
        /// 业务方法是否合法
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        internal static bool IsValid(MethodInfo me)
        {
            try
            {
                // All three conditions must hold: the method is public, its declared return type
                // equals ResponseJSon exactly (a subclass does not pass this equality), and it
                // takes no parameters.
                if (me.IsPublic && me.ReturnParameter.ParameterType == typeof(ResponseJSon) && me.GetParameters().Count() == 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Reflection failures are logged with the method name and the method is treated as
                // not valid rather than the error being passed on.
                FileOperatorDAL.WriteManageLog(me.Name + "业务方法识别出错:" + ex.Message);
            }

            return false;
        }

        private static string getServMgrKey()
        {
            return "SERVMGR_KEY_HERE";
        }

        private static string getServMgrIV()
        {
            return "SERVMGR_IV_HERE_";
        }
        #region 版本信息传递加密
        /// <summary>
        /// 与平台一致的解密版本信息
        /// </summary>
        /// <param name="inputByteArray">输入byte数组</param>
        /// <returns></returns>
        internal static byte[] DecryptServMgr(byte[] inputByteArray)
        {
            try
            {
                if (inputByteArray != null)                 //输入byte数组不为空，执行
                {
                    using (RijndaelManaged Aes = new RijndaelManaged())
                    {
                        // KeySize and BlockSize are set before Key and IV because changing KeySize
                        // discards any key already assigned, so assigning Key first would lose it.
                        Aes.Mode = CipherMode.CBC;
                        Aes.Padding = PaddingMode.PKCS7;
                        Aes.KeySize = 128;
                        Aes.BlockSize = 128;

                        //Aes密钥
                        byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(getServMgrKey());
                        // The key is forced to exactly 16 bytes for AES-128: a 10-byte UTF-8 key
                        // fills the first 10 bytes and leaves the other 6 as zero, while a 20-byte
                        // key is cut to its first 16.
                        byte[] key = new byte[16];
                        int length = keyArray.Length;
                        if (length > key.Length)
                            length = key.Length;
                        Array.Copy(keyArray, key, length);
                        Aes.Key = key;

                        //向量
                        byte[] ivArray = System.Text.Encoding.UTF8.GetBytes(getServMgrIV());
                        // The IV is used without resizing, so its UTF-8 form must be exactly 16
                        // bytes; any other length makes this assignment throw, which ends in a
                        // null return.
                        Aes.IV = ivArray;

                        //解密
                        ICryptoTransform iDecrypt = Aes.CreateDecryptor();
                        // The input must be whole 16-byte CBC blocks with valid PKCS7 padding, or
                        // TransformFinalBlock throws. On success the padding is stripped, so the
                        // result is shorter than the input.
                        byte[] resultArray = iDecrypt.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);
                        return resultArray;
                    }
                }
            }
            catch { }
            // Reached for null input and for any cryptographic failure, so null is the single
            // failure signal to callers.
            return null;
        }
        #endregion

        #region 约定广告连接
        /// <summary>
        /// 通过ProductID拼接连接ADvertisement数据库的连接字符串（使用集成验证）
        /// </summary>
        /// <param name="productId">AcctMind的ProductId例如S1S003S002</param>
        /// <returns></returns>
        internal static string GetConnectString(string productId)
        {
            string result="";
            // Each ID maps to a database name on the local default server with Windows
            // authentication; the four IDs S1S003S001 through S1S003S004 share AcctCommerce.
            switch (productId)
            {
                case "S1S006S001":
                    result = "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                    break;
                case "S1S003S001":
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S004":
                    result = "Initial Catalog=AcctCommerce;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                    break;
                case "S1S004S001":
                    result = "Initial Catalog=AcctRetail;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                    break;
                case "S1S013S001":
                    result = "Initial Catalog=AcctOEM;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                    break;
                // Unlisted IDs fall back to the AcctCtl string also used for S1S006S001; for
                // example S1S011S001 and S1S003S007, both listed by GetProductID, land here.
                default:
                    result = "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                    break;
            }

            return result;
        }
        #endregion

        #region 产品测试
        /// <summary>
        /// 获取产品列表
        /// </summary>
        /// <returns></returns>
        internal static DataTable GetProductID()
        {
            // Builds an untyped two-column table (Des, Id) that is filled by position, with index
            // 0 for the display text and index 1 for the product ID, in a fixed order of nine
            // rows.
            DataTable retTable = new DataTable();

            DataColumn dColumn1 = new DataColumn();
            dColumn1.ColumnName = "Des";
            DataColumn dColumn2 = new DataColumn();
            dColumn2.ColumnName = "Id";
            retTable.Columns.Add(dColumn1);
            retTable.Columns.Add(dColumn2);

            DataRow row1 = retTable.NewRow();
            row1[0] = "商贸基础版";
            row1[1] = "S1S003S001";
            retTable.Rows.Add(row1);

            DataRow row2 = retTable.NewRow();
            row2[0] = "商贸标准版";
            row2[1] = "S1S003S002";
            retTable.Rows.Add(row2);

            DataRow row3 = retTable.NewRow();
            row3[0] = "商贸高级版";
            row3[1] = "S1S003S003";
            retTable.Rows.Add(row3);

            DataRow row4 = retTable.NewRow();
            row4[0] = "商贸钢材版";
            row4[1] = "S1S003S003";
            retTable.Rows.Add(row4);

            DataRow row5 = retTable.NewRow();
            row5[0] = "专业版";
            row5[1] = "S1S006S001";
            retTable.Rows.Add(row5);

            DataRow row6 = retTable.NewRow();
            row6[0] = "账务平台";
            row6[1] = "S1S013S001";
            retTable.Rows.Add(row6);

            DataRow row7 = retTable.NewRow();
            row7[0] = "旗舰版";
            row7[1] = "S1S011S001";
            retTable.Rows.Add(row7);

            DataRow row8 = retTable.NewRow();
            row8[0] = "零售版";
            row8[1] = "S1S004S001";
            retTable.Rows.Add(row8);

            DataRow row9 = retTable.NewRow();
            row9[0] = "金管家";
            row9[1] = "S1S003S007";
            retTable.Rows.Add(row9);

            return retTable;
        }
        #endregion

        #region Http Post
        /// <summary>
        /// 模拟http post并返回结果
        /// </summary>
        /// <param name="postUrl">post网址</param>
        /// <param name="sData">数据</param>
        /// <param name="dataEncode">数据编码</param>
        /// <param name="resultStr">成功时为post后的返回信息，失败时为错误信息</param>
        /// <returns>是否成功</returns>
        internal static bool PostData(string postUrl,string sData,Encoding dataEncode,out string resultStr)
        {
            resultStr = "";
            try
            {
                //将明文转换成字节数组
                byte[] postData = dataEncode.GetBytes(sData);
                // Creating the Uri throws on a malformed address, and the catch turns that into a
                // false return with the message in resultStr.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(postUrl));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                // ContentLength must match the byte count written below, so it is taken from the
                // encoded array rather than from the string length.
                request.ContentLength = postData.Length;
                Stream outputStream = request.GetRequestStream();
                outputStream.Write(postData, 0, postData.Length);
                outputStream.Close();

                // GetResponse throws WebException on non-success HTTP status codes, so an error
                // response also ends in the catch and reports false.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The response body is decoded with the same encoding used for the request data.
                StreamReader ContentReader = new StreamReader(response.GetResponseStream(), dataEncode);
                resultStr = ContentReader.ReadToEnd();
                ContentReader.Close();
                response.Close();
                outputStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                // On failure resultStr holds only the exception message, so the out value is
                // either the response body or an error text, and only the return value tells
                // which.
                resultStr = ex.Message;
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Plain holder that pairs the name of a type used through reflection with the text shown for
    /// it; both properties start as null.
    /// </summary>
    public class InvokeTypeName
    {
        private string m_TypeName;
        private string m_TypeDisName;

        public InvokeTypeName()
        {
        }
        /// <summary>
        /// 反射对象名称
        /// </summary>
        public string TypeName 
        {
            get { return m_TypeName; }
            set { m_TypeName = value; }
        }

        /// <summary>
        /// 反射对象显示名称
        /// </summary>
        public string TypeDisName 
        {
            get { return m_TypeDisName;}
            set { m_TypeDisName = value;}
        }
    }

    /// <summary>
    /// Same shape as InvokeTypeName but for a method: its name plus a display name, both null until
    /// set.
    /// </summary>
    public class InvokeMethodName
    {
        private string m_MethodName;
        private string m_MethodDisName;

        public InvokeMethodName()
        {
        }
        /// <summary>
        /// 反射对象方法名
        /// </summary>
        public string MethodName
        {
            get { return m_MethodName; }
            set { m_MethodName = value; }
        }
        /// <summary>
        /// 反射对象方法名显示名称
        /// </summary>
        public string MethodDisName
        {
            get { return m_MethodDisName; }
            set { m_MethodDisName = value; }
        }
    }
}
