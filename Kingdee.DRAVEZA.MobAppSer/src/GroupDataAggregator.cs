/*
 * Converts a WPF CollectionViewGroup of EncryptRegularInfo items into one display row for a
 * grouped list of registration entries. The ERItemType of the group's first item picks the path.
 * Main and trial-main types become copies built from global product info or from the item. Groups
 * of several other items are summed by InitiaSubEncryptRegular. Single items of the listed types
 * are rebuilt by InitiaTempERInfo with a name suffix from DealDis and a trial-specific type. A row
 * with one particular ID and a limit takes its used count from GetAutoStatusValidTotalCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 转换典注册信息
    /// </summary>
    public class GroupDataAggregator : IValueConverter
    {
        public object Convert(object value, Type type, object arg, System.Globalization.CultureInfo culture)
        {
            var listType = value as CollectionViewGroup;
            // Any value that is not a CollectionViewGroup yields null.
            if (listType == null) return null;
            IEnumerable<EncryptRegularInfo> scores = listType.Items.Cast<EncryptRegularInfo>();
            // The first item decides the path; the group's other items matter only in the
            // multi-item sum.
            EncryptRegularInfo tempERInfo = scores.FirstOrDefault();
            switch (tempERInfo.ERItemType)
            {
                case "1":
                case "7":
                    // Types "1" and "7" return at once, so the ID check at the end does not touch
                    // them.
                    return InitiaMainERInfo(tempERInfo);
                case "8":
                    return InitiaTrialMainERInfo(tempERInfo);
                default:
                    int count = scores.Count();
                    // Several items of another type are merged into one row; a single item falls
                    // through to the next switch.
                    if (count > 1) return InitiaSubEncryptRegular(scores, tempERInfo);
                    break;
            }
            string tempDis = string.Empty;
            // Only types 3, 4, 5, 6 and 11 are rebuilt; for any other single-item type tempERInfo
            // is still the group's own item and is returned as is.
            switch (tempERInfo.ERItemType)
            {
                case "3":
                    tempDis = DealDis(tempERInfo.SubLicSNO, 519);//(共享)
                    // Both counts are cleared before copying, so the new row shows no counts and
                    // the ID check below, which needs a non-empty MaxSiteCount, cannot apply to
                    // it.
                    tempERInfo.UsedSiteCount = "";
                    tempERInfo.MaxSiteCount = "";
                    tempERInfo = InitiaTempERInfo(tempERInfo, tempDis);
                    break;
                case "4":
                    tempDis = DealDis(tempERInfo.SubLicSNO, 520);//(独享)
                    tempERInfo = InitiaTempERInfo(tempERInfo, tempDis);
                    break;
                case "5":
                    tempDis = DealDis(tempERInfo.SubLicSNO, 521);//(租户)
                    tempERInfo = InitiaTempERInfo(tempERInfo, tempDis);
                    break;
                case "6":
                    // Type 6 gets no suffix, only the trimmed name and the trial type handling.
                    tempERInfo = InitiaTempERInfo(tempERInfo, tempDis);
                    break;
                case "11":
                    tempDis = DealDis(tempERInfo.SubLicSNO, 519);//(共享)
                    tempERInfo.UsedSiteCount = "";
                    tempERInfo.MaxSiteCount = "";
                    tempERInfo = InitiaTempERInfo(tempERInfo, tempDis);
                    break;
            }
            //可用个数批量改变
            if ((tempERInfo.ID == "2c9223af78119e110178131241f71d34") && (
                !string.IsNullOrEmpty(tempERInfo.MaxSiteCount)))
                tempERInfo.UsedSiteCount = GUtility.BizExtend.GetAutoStatusValidTotalCount().ToString();//取有效个数
            return tempERInfo;
        }

        private string DealDis(string subSNO, int textKey)
        {
            // The suffix text comes back only when the serial is null or empty: SubLicSNO "" with
            // key 520 appends text 520, while any non-empty serial appends nothing.
            if (!string.IsNullOrEmpty(subSNO)) return "";
            return GUtility.DisText(textKey);
        }

        private EncryptRegularInfo InitiaTrialMainERInfo(EncryptRegularInfo tempERInfo)
        {
            // Copies the item with ServiceEndDate cleared and SubLicSNO left unset.
            EncryptRegularInfo info = new EncryptRegularInfo()
            {
                UsedSiteCount = tempERInfo.UsedSiteCount,
                MaxSiteCount = tempERInfo.MaxSiteCount,
                ERItemType = tempERInfo.ERItemType,
                ID = tempERInfo.ID,
                GroupName = tempERInfo.GroupName,
                ModuleName = tempERInfo.ModuleName,
                ServiceEndDate = ""
            };
            return info;
        }
        private EncryptRegularInfo InitiaMainERInfo(EncryptRegularInfo tempERInfo)
        {
            // ModuleName and ServiceEndDate come from global product info, not from the item; a
            // non-zero LeaseContract turns the type into "12".
            EncryptRegularInfo info = new EncryptRegularInfo()
            {
                UsedSiteCount = tempERInfo.UsedSiteCount,
                MaxSiteCount = tempERInfo.MaxSiteCount,
                ERItemType = EncryptGUtility.LeaseContract == 0
                           ? tempERInfo.ERItemType : "12",
                ID = tempERInfo.ID,
                GroupName = tempERInfo.GroupName,
                ModuleName = EncryptGUtility.BizProductInfo.LicenseName,
                ServiceEndDate = EncryptGUtility.BizProductInfo.ServerDate.ToString("yyyy-MM-dd")
            };
            return info;
        }
        /// <summary>
        /// 处理典任务注册信息
        /// </summary>
        /// <param name="tempERInfo"></param>
        /// <param name="tempDis"></param>
        /// <returns></returns>
        private EncryptRegularInfo InitiaTempERInfo(EncryptRegularInfo tempERInfo, string tempDis)
        {
            // ERItemType is assigned below, depending on the service mode, not in this
            // initializer.
            EncryptRegularInfo info = new EncryptRegularInfo()
            {
                UsedSiteCount = tempERInfo.UsedSiteCount,
                MaxSiteCount = tempERInfo.MaxSiteCount,
                ID = tempERInfo.ID,
                GroupName = tempERInfo.GroupName,
                ModuleName = tempERInfo.ModuleName.Trim(),
                ServiceEndDate = "",
                SubLicSNO = tempERInfo.SubLicSNO
            };
            info.ModuleName += tempDis;
            // Under a trial service, 3 becomes "31" and 4 or 5 become "110"; other types such as 6
            // or 11 get no ERItemType here and keep the default of EncryptRegularInfo. Outside
            // trial the type is copied.
            if (EncryptGUtility.SerAuth == ServAuthType.eTrial)
            {
                switch (tempERInfo.ERItemType)
                {
                    case "3"://共享
                        info.ERItemType = "31";//试用共享 
                        break;
                    case "4"://独享和租户都为 110-试用独享
                    case "5":
                        info.ERItemType = "110";
                        break;
                }
            }
            else
            {
                info.ERItemType = tempERInfo.ERItemType;
            }
            return info;
        }

        /// <summary>
        /// 处理子组件多组
        /// </summary>
        /// <param name="scores"></param>
        /// <param name="tempERInfo"></param>
        /// <returns></returns>
        private object InitiaSubEncryptRegular(IEnumerable<EncryptRegularInfo> scores,
            EncryptRegularInfo tempERInfo)
        {
            int maxCount = 0;
            int usedCount = 0;
            bool hasSharedTaskCount = false;
            string tempSubLicSNO = string.Empty;
            EncryptRegularInfo info = null;
            // Counts are summed over all items, skipping empty strings: MaxSiteCount "5", "3", ""
            // and UsedSiteCount "2", "", "1" give "8" and "3".
            foreach (EncryptRegularInfo tempInfo in scores)
            {
                if (!string.IsNullOrEmpty(tempInfo.MaxSiteCount)) maxCount += int.Parse(tempInfo.MaxSiteCount);
                if (!string.IsNullOrEmpty(tempInfo.UsedSiteCount)) usedCount += int.Parse(tempInfo.UsedSiteCount);
                // One item of type "2" makes the whole row type "2".
                if (tempInfo.ERItemType == "2") hasSharedTaskCount = true;
                // The last item whose SubLicSNO differs from "0000000000" supplies the row's
                // serial; if every item has that value it stays empty.
                if (tempInfo.SubLicSNO != "0000000000") tempSubLicSNO = tempInfo.SubLicSNO;
            }
            // The merged row takes the group name as its module name and has no end date.
            info = new EncryptRegularInfo()
                {
                    UsedSiteCount = usedCount.ToString(),
                    MaxSiteCount = maxCount.ToString(),
                    ERItemType = hasSharedTaskCount ? "2" : tempERInfo.ERItemType,
                    ID = tempERInfo.ID,
                    GroupName = tempERInfo.GroupName,
                    ModuleName = tempERInfo.GroupName,
                    ServiceEndDate = "",
                    SubLicSNO = tempSubLicSNO
                };
            //可用个数批量改变
            if ((info.ID == "2c9223af78119e110178131241f71d34") && (
                !string.IsNullOrEmpty(info.MaxSiteCount)))
                info.UsedSiteCount = GUtility.BizExtend.GetAutoStatusValidTotalCount().ToString();//取有效个数
            return info; ;
        }

        /// <summary>
        /// Conversion is one-way; binding back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type type, object arg, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
