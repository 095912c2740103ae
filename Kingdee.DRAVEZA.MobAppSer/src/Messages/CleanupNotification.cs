/*
 * Carries one text message as a settable property, with no other behavior.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Messages
{
    public class CleanupNotification
    {
        private string message;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
