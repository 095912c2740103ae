/*
 * Writes installed products' PIDs into Config.ini in this executable's folder.
 */
using System;

namespace Kingdee.KISCloud.InitiaLoginInfo
{
    class Program
    {
        static void Main(string[] args)
        {
            CommonBiz.InitiaLoginInfo(AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
