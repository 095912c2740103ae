/*
 * Pairs a typed sender with a property name; it has no logic.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    public class InvalidatePropertyNotification<T>
    {
        public T Sender { get; set; }
        public string PropertyName { get; set; }
    }
}
