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
		/// Static and not readonly, so any assignment changes it process-wide for every caller.
		/// </summary>
		public static int Modulus = 803;

		/// <summary>
		/// 解密（elite4.Decode32）。私钥不在本代码中，无法解密；仓库里没有调用者。
		/// </summary>
		public static string Decode(string pStrMessage)
		{
			throw new System.NotSupportedException("ClsRSA private key is not part of this code");
		}
	}
}
