/*
 * Public two-state enum: OffLine is 0 and OnLine is 1.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
	public enum InternetType
	{
		OffLine,
		OnLine
	}
}
