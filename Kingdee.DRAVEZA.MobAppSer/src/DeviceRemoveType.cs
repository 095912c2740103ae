/*
 * Internal enum with five members, valued 0 through 4 in declaration order.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
	internal enum DeviceRemoveType
	{
		LoadMain,
		ClientCall,
		HandRemove,
		Relogin,
		AppStart
	}
}
