/*
 * Lists the app states; members count up from 0 to 4 in order, and eOnTrial is set to 8.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
	public enum AppStatus
	{
		eUnknow,
		eAddNotBuy,
		eBuyNotAdd,
		eAdded,
		eBuyIntention,
		eOnTrial = 8
	}
}
