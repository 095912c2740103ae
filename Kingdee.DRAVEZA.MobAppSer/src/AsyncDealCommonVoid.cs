/*
 * Declares an internal delegate type that takes no arguments and returns nothing.
 */
using System.Runtime.CompilerServices;

namespace Kingdee.DRAVEZA.MobAppSer
{
	internal delegate void AsyncDealCommonVoid();
}
