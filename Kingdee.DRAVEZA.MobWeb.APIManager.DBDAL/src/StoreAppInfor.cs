/*
 * Holds one app store entry as plain get/set properties over private backing fields, with no
 * validation or other logic. The long constructor fills most of the properties from catalog values
 * in one call and sets IsDownOk to false; the empty constructor leaves everything to the setters.
 * Prices, dates and sort positions are kept as text exactly as they are given, and nothing in the
 * class reads or combines the values.
 */
using System;
using System.Data.SQLite;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.DBCommon;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL
{
    public class StoreAppInfor
    {
        /// <summary>
        /// Leaves every string property null and both IsFree and IsDownOk false until a setter
        /// assigns them.
        /// </summary>
        public StoreAppInfor()
        {

        }
        /// <summary>
        /// The version parameter goes to PackageVersion and downLoadURL goes to ReleDownloadURL.
        /// ProductID, ReleVersion, BetaDownloadURL and BetaVersion are not parameters and stay
        /// null.
        /// </summary>
        public StoreAppInfor(string code, string caption, string version, string price, string provider, string des, string downLoadURL, string detailURL, string orderURL, string buyURL, string date, string imageURL, bool isFree, string appType, string mainFileName, string funcControl, string groupName, string sortIndex, string addType)
        {
            AppCode = code;
            AppCaption = caption;
            PackageVersion = version;
            Price = price;
            Provider = provider;
            Description = des;
            ReleDownloadURL = downLoadURL;
            DetailURL = detailURL;
            OrderURL = orderURL;
            BuyURL = buyURL;
            Date = date;
            ImageURL = imageURL;
            IsFree = isFree;

            AppType = appType;
            MainFileName = mainFileName;
            FuncControl = funcControl;
            GroupName = groupName;
            SortIndex = sortIndex;
            AddType = addType;
            // This matches the field's default, but it makes explicit that a newly built entry
            // starts with IsDownOk false; nothing in this class changes it later.
            IsDownOk = false;
        }
        private String ProductID_;
        /// <summary>
        /// Neither constructor assigns this property, so it is set only through its setter.
        /// </summary>
        public String ProductID
        {
            get { return ProductID_; }
            set { ProductID_ = value; }
        }

        private String AppCode_;
        public String AppCode
        {
            get { return AppCode_; }
            set { AppCode_ = value; }
        }
        private String AppCaption_;
        public String AppCaption
        {
            get { return AppCaption_; }
            set { AppCaption_ = value; }
        }
        private String PackageVersion_;
        public String PackageVersion
        {
            get { return PackageVersion_; }
            set { PackageVersion_ = value; }
        }
        /// <summary>
        /// Price is kept as text as given; IsFree is a separate flag and is never derived from it.
        /// </summary>
        private String Price_;
        public String Price
        {
            get { return Price_; }
            set { Price_ = value; }
        }
        private String Provider_;
        public String Provider
        {
            get { return Provider_; }
            set { Provider_ = value; }
        }
        private String Description_;
        public String Description
        {
            get { return Description_; }
            set { Description_ = value; }
        }
        private String ReleDownloadURL_;
        public String ReleDownloadURL
        {
            get { return ReleDownloadURL_; }
            set { ReleDownloadURL_ = value; }
        }
        /// <summary>
        /// Separate from PackageVersion; no constructor fills it, so it is null unless set.
        /// </summary>
        private String ReleVersion_;
        public String ReleVersion
        {
            get { return ReleVersion_; }
            set { ReleVersion_ = value; }
        }
        /// <summary>
        /// The beta download URL and version are filled only through their setters.
        /// </summary>
        private String BetaDownloadURL_;
        public String BetaDownloadURL
        {
            get { return BetaDownloadURL_; }
            set { BetaDownloadURL_ = value; }
        }
        private String BetaVersion_;
        public String BetaVersion
        {
            get { return BetaVersion_; }
            set { BetaVersion_ = value; }
        }
        private String DetailURL_;
        public String DetailURL
        {
            get { return DetailURL_; }
            set { DetailURL_ = value; }
        }
        private String OrderURL_;
        public String OrderURL
        {
            get { return OrderURL_; }
            set { OrderURL_ = value; }
        }
        private String BuyURL_;
        public String BuyURL
        {
            get { return BuyURL_; }
            set { BuyURL_ = value; }
        }
        /// <summary>
        /// Kept as a string with no date parsing, so its format is whatever the caller passed.
        /// </summary>
        private String Date_;
        public String Date
        {
            get { return Date_; }
            set { Date_ = value; }
        }
        private String ImageURL_;
        public String ImageURL
        {
            get { return ImageURL_; }
            set { ImageURL_ = value; }
        }
        private Boolean IsFree_;
        public Boolean IsFree
        {
            get { return IsFree_; }
            set { IsFree_ = value; }
        }

        private String AppType_;
        public String AppType
        {
            get { return AppType_; }
            set { AppType_ = value; }
        }
        private String MainFileName_;
        public String MainFileName
        {
            get { return MainFileName_; }
            set { MainFileName_ = value; }
        }
        private String FuncControl_;
        public String FuncControl
        {
            get { return FuncControl_; }
            set { FuncControl_ = value; }
        }
        private String GroupName_;
        public String GroupName
        {
            get { return GroupName_; }
            set { GroupName_ = value; }
        }
        /// <summary>
        /// Held as text, so an ordinal comparison puts "10" before "9"; numeric ordering requires
        /// parsing it first.
        /// </summary>
        private String SortIndex_;
        public String SortIndex
        {
            get { return SortIndex_; }
            set { SortIndex_ = value; }
        }
        private String AddType_;
        public String AddType
        {
            get { return AddType_; }
            set { AddType_ = value; }
        }
        /// <summary>
        /// After the long constructor sets it to false, only its setter changes it.
        /// </summary>
        private Boolean IsDownOk_;
        public Boolean IsDownOk
        {
            get { return IsDownOk_; }
            set { IsDownOk_ = value; }
        }

    } 
}
