/*
 * Reports whether a licence hardware key is present and builds a small status vector from that
 * check. CheckDogExistence caches its answer and the check time in global state under "DogExists"
 * and "LastDogChkTime". It reuses a cached true result, except that for locker ID 2 it reads the
 * hardware ID again once more than 60 seconds have passed. GetLicUsingSnapshot runs the check
 * twice and stores 0 for a present key or -1 for none.
 */
using System;
using System.Collections.Generic;
using Kingdee.DRAVEZA.MobWeb.Entity;
using KFO;
using Kingdee.DRAVEZA.MobAppSer.DealShield;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{/// <summary>
    ///  许可证管理实现类，是本程序许可证机制的核心类
    /// </summary>
    public class LicenseMgrImpl
    {
        //锁管理器
        private ILockReader m_oLocker = null;

        #region 公共方法
        //获取当前许可信息列表
        public object GetLicUsingSnapshot()
        {
            Vector vectorRe = new Vector();
            Vector vectorAdd = new Vector();

            //获取当前系统列表
            vectorAdd = (Vector)(this.GetSubSystemList());
            if (vectorAdd == null)
            {
                return vectorRe; // 返回一个空列表
            }

            //构造返回值
            vectorRe = new Vector();

            //检查是否有锁
            bool dogExists = this.CheckDogExistence();

            //添加HASLOCK
            vectorRe.Add(dogExists ? 0 : -1);

            //启用标准版中升扫
            if (microdogNew.g_ProductType == modConstants.Enum_ProductType.ConstProductType_NoSale)
            {
                // For the NoSale product type, G_DogValue.lPosLsMaxNum is set to 1.
                microdogNew.G_DogValue.lPosLsMaxNum = 1;
            }
            else
            {
                Dictionary dictParam;
                for (int i = 1; i <= vectorAdd.Size; i++)
                {
                    dictParam = (Dictionary)(vectorAdd[i]);
                }
            }

            //添加HASLOCK1
            dogExists = this.CheckDogExistence();

            // Overwrites index 1 with the second check's result instead of appending; the loops in
            // this class read a Vector from index 1 to Size.
            vectorRe[1] = dogExists ? 0 : -1;

            return vectorRe;
        }

        //获取当前已经安装子系统的列表
        public object GetSubSystemList()
        {
            Vector queryResult;

            Vector vectorRe = new Vector();

            vectorRe = (Vector)(new Vector());

            //计算DOS使用的Vector
            queryResult = (Vector)(modCacheAccess.GetDogAddrMappingVector());
            Dictionary dicDogAddr;
            for (int i = 1; i <= queryResult.Size; i++)
            {
                dicDogAddr = (Dictionary)(queryResult[i]);
            }

            return vectorRe;
        }

        /// <summary>
        /// 检查锁是否存在
        /// lock上的functionID没了，所以产品只需要判断
        /// </summary>
        public bool CheckDogExistence()
        {
            ILockReader objDogManager = null;
            bool isHave; //密钥是否可用，如果为true表示密钥可用，false反之

            object vTemp = new object();
            vTemp = string.Empty;
            // When nothing has been stored yet, the default of false sends the call to the full
            // check below.
            isHave = (bool)modGlobalState.GetGlobalValue("DogExists", string.Empty, vTemp, false);

            //每隔保持调用hardwarekeyopen方法的频率控制在60秒来一次
            // 按162使用时，加密锁号HasLock&"-"&GetHardwareKeyID，每个小于60秒，调一次OPEN进行判断
            if (isHave && microdogNew.G_DogValue.nPreLockerID == 2)
            {
                // A missing timestamp defaults to one hour ago, so the first re-check is never
                // skipped. For example, a stored time 90 seconds old gives 90 > 60, and the
                // hardware ID is read again.
                DateTime dtLastCheckTime = System.Convert.ToDateTime(modGlobalState.GetGlobalValue("LastDogChkTime", string.Empty, System.DateTime.Now.AddHours(-1), false));

                if ((System.DateTime.Now - dtLastCheckTime).TotalSeconds > 60)
                {
                    if (this.GetHardwareKeyID().Length == 0)
                    {
                        isHave = false;
                    }
                }
            }

            // This runs both when nothing was cached as present and when the re-check found no ID.
            // A key counts as present only if the lock reader does not report an evaluation copy,
            // and the timestamp is written only here.
            if (!isHave)
            {
                objDogManager = this.GetThisLockReader();

                isHave = !objDogManager.IsEvalCopy();

                //将密钥可用与否的结果保存在全局变量中
                modGlobalState.SetGlobalValue("DogExists", isHave, string.Empty);
                modGlobalState.SetGlobalValue("LastDogChkTime", System.DateTime.Now, string.Empty);
            }

            return isHave;
        }

        //获取当前程序真正使用的锁服务，解决换狗问题
        public ILockReader GetThisLockReader()
        {
            // The reader is fetched once per instance and reused on later calls.
            if (m_oLocker == null)
            {
                m_oLocker = modMisc.GetLockReader();
            }
            return m_oLocker;
        }

        /// <summary>
        /// 获取加密狗的特征码，不判断是否为试用
        /// </summary>
        /// <returns></returns>
        private string GetHardwareKeyID()
        {
            // 开通用户登录不看狗
            SoftET199 kok = new SoftET199();
            kok.HardwareKeyOpen(false);
            return kok.HardwareKeyID_HEX();
        }
        #endregion
    }

}
