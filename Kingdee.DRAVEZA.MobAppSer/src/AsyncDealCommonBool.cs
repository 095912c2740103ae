/*
 * Declares an internal delegate type that takes no arguments and returns a bool.
 */
using System.Runtime.CompilerServices;

namespace Kingdee.DRAVEZA.MobAppSer
{
	internal delegate bool AsyncDealCommonBool();
}
