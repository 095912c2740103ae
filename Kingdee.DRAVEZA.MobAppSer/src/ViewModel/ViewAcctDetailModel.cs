/*
 * Declares a view model class with no fields, whose only member is an empty constructor.
 */
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Microsoft.Win32;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
	public class ViewAcctDetailModel
	{
		#region Construct 

		/// <summary>
		/// Sets nothing, since the class holds no state to initialize.
		/// </summary>
		public ViewAcctDetailModel()
		{ }
		#endregion
	}
}
