/*
 * Pairs a sender of generic type T with a property name; both are plain settable values that the
 * class neither checks nor uses.
 */
namespace Kingdee.DRAVEZA.MobAppSer.Messages
{
    public class InvalidatePropertyNotification<T>
    {
        private T m_sender;

        public T Sender
        {
            get { return m_sender; }
            set { m_sender = value; }
        }

        private string m_propertyName;

        public string PropertyName
        {
            get { return m_propertyName; }
            set { m_propertyName = value; }
        }
    }
}
