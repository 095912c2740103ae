/*
 * Lets the user choose the workstation IP from the machine's addresses or type one, and turn the
 * public-IP option on or off. The constructor fills the combo box and prefers the IP stored under
 * "LocalIP" over the current ServerIP. It reads the public-IP flag from the cloud setting, falling
 * back to the local "StartPubIP" value. On confirm, the IP is validated and stored locally, the
 * settings are sent to the cloud, and the window closes only if the cloud save succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.Foundation;

using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// SetIPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetIPWindow : ChromeWindowEx
    {
        private const string DB_WWWIP_KEY = "WWWIP";

        public SetIPWindow()
        {
            InitializeComponent();
            string ipList = GFunction.GetIPAddressList();
            // Each address is both key and value, and the indexer overwrites duplicates, so each
            // address appears once.
            var ds = new System.Collections.Generic.Dictionary<string, string>();
            var tempArray = ipList.Split(',');
            for (int i = 0; i < tempArray.Length; i++)
            {
                ds[tempArray[i]] = tempArray[i];
            }
            this.cmbLocalIP.ItemsSource = ds;
            this.cmbLocalIP.SelectedValuePath = "Key";
            this.cmbLocalIP.DisplayMemberPath = "Value";
            string validlocalip = PubDBDAL.GetDictionaryFromDB("LocalIP");
            // This updates the shared ServerIP as soon as the window opens, before the user
            // confirms anything.
            if (!string.IsNullOrEmpty(validlocalip) && validlocalip != GUtility.ServerIP)
            {
                GUtility.ServerIP = validlocalip;
            }
            if (!string.IsNullOrEmpty(ipList))
            {
                // This is a substring search on the joined list rather than an exact item match. A
                // stored IP that is not found is shown as typed text instead of a selection.
                if (ipList.IndexOf(GUtility.ServerIP) >= 0)
                {
                    this.cmbLocalIP.SelectedValue = GUtility.ServerIP;
                }
                else
                {
                    this.cmbLocalIP.Text = GUtility.ServerIP;
                }
            }

            var dic = new Dictionary<string, string>() { { "Pid", GUtility.PID } };
            string startPubIP = string.Empty;
            string beginTime = string.Empty;
            string endTime = string.Empty;
            var setting = DRAVEZACloudPassOPT.GetIPSettingFromKISCloud(dic, out beginTime, out endTime);
            if (setting != null)
            {
                startPubIP = setting["startpubip"];
            }
            else
            {
                startPubIP = PubDBDAL.GetDictionaryFromDB("StartPubIP");
            }

            this.txtLocalPort.Text = GUtility.ServerPort;

            // A null, empty or "0" value means off; any other value means on.
            if (string.IsNullOrEmpty(startPubIP) || startPubIP == "0")
            {
                this.chksSartPubIP.IsChecked = false;
            }
            else
            {
                this.chksSartPubIP.IsChecked = true;
            }
        }

        private void btnComfirmSet_Click(object sender, RoutedEventArgs e)
        {
            string localWork = this.cmbLocalIP.Text;

            if (string.IsNullOrEmpty(localWork))
            {
                GUtility.ShowOKMessage(GUtility.DisText("工作站IP不能为空"));
                return;
            }
            if (!GFunction.IsValidIP(localWork))
            {
                GUtility.ShowOKMessage(GUtility.DisText("IP格式错误"));
                return;
            }
            // LocalIP is stored before the cloud call, so it stays saved even when the cloud save
            // fails.
            PubDBDAL.SetDictionaryToDB("LocalIP", localWork);
            string startPubIP = string.Empty; ;
            if (this.chksSartPubIP.IsChecked == true)
            {
                startPubIP = "1";
            }
            else
            {
                startPubIP = "0";
            }
            // On failure the window stays open so the user can retry.
            if (!GUtility.SetIPSettingToKISCloud(localWork, "0", startPubIP))
            {
                GUtility.ShowErrorMessage(GUtility.DisText("保存设置失败!"), GUtility.DisText("保存设置失败提示"));
                return;
            }
            GUtility.ShowSuccessMessage(GUtility.DisText("保存设置成功！"));
            this.Close();
        }

        private bool IsIpValue(string Ipstr)
        {
            string[] ipList = Ipstr.Split('.');
            if (ipList.Length != 4)
            {
                return false;
            }
            return true;
        }
    }
}
