/*
 * Names two connection states; OffLine has value 0, so it is what any unassigned InternetType
 * field or variable holds.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow.Windows;
using Kingdee.DRAVEZA.MobAppSer.Common;
using GalaSoft.MvvmLight;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.Commands;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public enum InternetType
    {
        OffLine,// 离线
        OnLine// 在线
    }
}
