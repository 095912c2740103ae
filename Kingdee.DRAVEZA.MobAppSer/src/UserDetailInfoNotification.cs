/*
 * Wraps one UserManInfo reference that defaults to null.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    public class UserDetailInfoNotification
    {
        public UserManInfo UserDetailInfo { get; set; }
    }
}
