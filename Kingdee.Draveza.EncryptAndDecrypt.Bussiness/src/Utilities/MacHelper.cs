/*
 * Returns the MAC address of the first network interface that reports a non-empty physical
 * address, formatted by BitConverter as dash-separated hex pairs such as 00-1A-2B-3C-4D-5E. If no
 * interface has an address, it returns an empty string.
 */
using System;
using System.Net.NetworkInformation;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// MAC地址帮助类
    /// </summary>
    public static class MacHelper
    {
        /// <summary>
        /// 获取本机Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMac()
        {
            string sMacDetail = String.Empty;
            NetworkInterface[] adaptes = NetworkInterface.GetAllNetworkInterfaces();//获取网络连接列表 
            foreach (NetworkInterface adapter in adaptes)//遍历网络连接：有线、无线、虚拟网络连接等
            {
                sMacDetail = adapter.GetPhysicalAddress().ToString();
                // Interfaces with an empty physical address, such as loopback, are skipped. The
                // one chosen depends on the order the system lists adapters in.
                if (!string.IsNullOrEmpty(sMacDetail))
                {
                    return BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes());
                }
            }
            return sMacDetail;
        }
    }
}
