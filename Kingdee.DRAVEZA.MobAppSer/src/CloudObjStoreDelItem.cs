/*
 * Value-type holder for an object-store key with an account name and number.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    struct CloudObjStoreDelItem
    {
        public string key { get; set; }
        public string acct_name { get; set; }
        public string acct_number { get; set; }
    }
}
