/*
 * Gives callers a static decode entry point that never yields plaintext, so any caller has to
 * handle its failure.
 */
using System.Data.SQLite;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Web.Security;
namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
	public class ClsRSA
	{
		public ClsRSA()
		{
		}
		/// <summary>
		/// Decode never reads this value.
		/// </summary>
		public static int Modulus = 803;

		/// <summary>
		/// 解密（elite4.Decode32 调用）。没有私钥，总是抛出 NotSupportedException。
		/// </summary>
		public static string Decode(string pStrMessage)
		{
			// The argument is ignored, so null or empty input fails the same way.
			throw new System.NotSupportedException("ClsRSA.Decode: no private key");
		}
	}
}
