/*
 * Holds one Message string and has no other data or behavior.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    public class CleanupNotification
    {
        public string Message { get; set; }
    }
}
