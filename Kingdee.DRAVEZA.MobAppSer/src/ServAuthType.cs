/*
 * Internal enum of authorization kinds with explicit values 0 through 9, declared out of numeric
 * order.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
	internal enum ServAuthType
	{
		eOverTime = 4,
		eExperience = 3,
		eTrial = 2,
		eGenuine = 1,
		ePirate = 0,
		eWhb = 5,
		eWhbOverTime = 6,
		eInvalid = 7,//授权已失效
		eNoAuth = 8,//未购买
		eNotActivated = 9//授权无法识别（未激活）
	}
}
