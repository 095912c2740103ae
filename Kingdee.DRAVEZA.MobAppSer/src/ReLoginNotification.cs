/*
 * Holds one boolean flag, IsReLogin, which defaults to false.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ReLoginNotification
    {
        public bool IsReLogin { get; set; }
    }
}
