/*
 * Names the result codes of an organization check, with explicit numbers declared out of numeric
 * order. Exception is 0, so it is the value of an unassigned OrgCheckType. Casting an integer
 * outside the listed values still compiles and yields an unnamed value, so a switch over this type
 * should keep a default branch.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.Runtime.Serialization.Json;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Threading;
using Kingdee.DRAVEZA.MobWeb.Utility;
using H.NotifyIcon;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Enter;

using GalaSoft.MvvmLight;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using System.Web;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobAppSer.Common;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow.Windows;
using Kingdee.DRAVEZA.MobAppSer.Commands;
using Kingdee.DRAVEZA.MobAppSer.Foundation;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public enum OrgCheckType
    {
        UnValidRequest = 403,//未知API请求就会返回这个错误
        OrgNotMacthLic = 404,//帐套不在授权方案范围中
        CheckOk = 200,//账套没有问题,可以登录
        IsLoginOnOther = 204,//该账套在其他设备上登录了
        UnValidSNOrEID = 205,//自动备份到云时，传过来的SN或者EID被篡改或不存在
        IsGenuine = 202, //已激活或已购买,帐套已激活或已购买 —— 这个时候去提示叮当租户过期
        IsTrial = 203,//账套在试用中
        IsLoginFail = 201,//登录K3Cloud失败了
        Exception = 0
    }
}
