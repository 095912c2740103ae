/*
 * Names app status values; eOnTrial is 8, leaving 5 to 7 unnamed, and without a Flags attribute
 * each value is a separate state.
 */
using Kingdee.DRAVEZA.MobAppSer.Common;
using Kingdee.DRAVEZA.MobAppSer.SSHService;

namespace Kingdee.DRAVEZA.MobAppSer.Views {
    public enum AppStatus {
        eUnknow = 0,
        eAddNotBuy = 1,
        eBuyNotAdd = 2,
        eAdded = 3,
        eBuyIntention = 4,
        eOnTrial = 8,
    }
}
