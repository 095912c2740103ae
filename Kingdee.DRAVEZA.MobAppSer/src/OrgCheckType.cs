/*
 * Public enum whose members carry explicit numeric codes, such as 200 for CheckOk and 0 for
 * Exception.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
	public enum OrgCheckType
	{
		UnValidRequest = 403,
		OrgNotMacthLic = 404,
		CheckOk = 200,
		IsLoginOnOther = 204,
		UnValidSNOrEID = 205,
		IsGenuine = 202,
		IsTrial = 203,
		IsLoginFail = 201,
		IsLoginOnCloud = 501,
		Exception = 0
	}
}
