/*
 * Lets the user pick which product to log in to from the products of the current organization, and
 * passes the choice on through the shared statics in GUtility and EncryptGUtility. On Loaded the
 * previous selection ID is cleared and the list is rebuilt, sorted by product name. A selection
 * change or double-click copies the chosen product's ID, network ID, name and bound lock ID into
 * those statics. Confirm is allowed only once a product ID has been stored; it then asks for this
 * window to close and for the after-login step to run.
 */
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Kingdee.DRAVEZA.MobAppSer.KCloud;
    
    public class ProductConfirmViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region 命令定义
        /// <summary>
        /// 加载Loaded事件
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// 选择确认
        /// </summary>
        public RelayCommand SelectComfirmCommand { get; private set; }

        /// <summary>
        /// 产品List鼠标双击
        /// </summary>
        public RelayCommand<MouseButtonEventArgs> ProductDoubleClickCommand { get; private set; }

        /// <summary>
        /// 产品List选择改变
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> ProductSelectionChangedCommand { get; private set; }

        /// <summary>
        /// 关闭事件
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }
        #endregion 命令定义

        public ProductConfirmViewModel()
        {
            BingCommand();
        }

        private ObservableCollection<ProductEntity> m_ProductInfoList = new ObservableCollection<ProductEntity>();

        /// <summary>
        /// 产品列表
        /// </summary>
        public ObservableCollection<ProductEntity> ProductInfoList
        {
            get { return m_ProductInfoList; }
            set
            {
                if (m_ProductInfoList != value)
                {
                    var tempValue = m_ProductInfoList;
                    m_ProductInfoList = value;
                    RaisePropertyChanged("ProductInfoList", tempValue, value, true);
                }
            }
        }

        #region Command调用方法
        /// <summary>
        /// Loaded事件
        /// </summary>
        private object Loaded()
        {
            // Clearing SelectPID first keeps the confirm command blocked until the user picks a
            // product in this window, instead of reusing an earlier choice.
            GUtility.SelectPID = "";
            LoadProductInfoList();
            return null;
        }

        private void LoadProductInfoList()
        {
            ObservableCollection<ProductEntity> tmpProductInfoList = new ObservableCollection<ProductEntity>();
            // The organization ID comes from NoNullString over the selected and default
            // organization IDs; when no organization in AdminOrgInfor has that TID, the list is
            // left empty.
            string tempOrgID = GUtility.NoNullString(GUtility.SelOrgID, GUtility.OrgID);

            var tempOrg = GUtility.AdminOrgInfor.OrgList.Where(tempItem => tempItem.TID == tempOrgID).FirstOrDefault();
            if (tempOrg != null)
            {
                // Sorts the organization's own ProductList in place, so that shared list keeps
                // this order afterwards; string.CompareTo compares by the current culture.
                tempOrg.ProductList.Sort((x, y) =>
                {
                    return x.ProdName.CompareTo(y.ProdName);
                });

                foreach (var product in tempOrg.ProductList)
                {
                    // Each product is copied into a new ProductEntity holding only the four fields
                    // the selection handlers read.
                    tmpProductInfoList.Add(new ProductEntity
                    {
                        PID = product.PID,
                        ProdName = product.ProdName,
                        NetID = product.NetID,
                        BindShieldId = product.BindShieldId
                    });
                }
            }
            // Assigning a fresh collection, rather than filling the old one, raises a single
            // property change so the bound list takes the whole result at once.
            ProductInfoList = tmpProductInfoList;
        }

        /// <summary>
        /// Closing事件
        /// </summary>
        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.ProductConfirmViewModel);
            return null;
        }

        /// <summary>
        /// 产品List选择改变,保存所选中的ID
        /// </summary>
        private object ProductList_SelectionChanged(SelectionChangedEventArgs e)
        {
            // Stores the selected product's ID, network ID, name and bound lock ID for use after
            // login; a cleared selection leaves the previously stored values in place.
            var temp = ((ListBox)e.Source).SelectedItem;
            if (temp != null)
            {
                ProductEntity eItemImageInfo1 = temp as ProductEntity;
                GUtility.SelectPID = eItemImageInfo1.PID;
                GUtility.LoginNetID = eItemImageInfo1.NetID;
                GUtility.InstanceName = eItemImageInfo1.ProdName;
                EncryptGUtility.BindShieldId = eItemImageInfo1.BindShieldId;
            }
            return null;
        }

        private void ProductList_MouseDoubleClick(MouseButtonEventArgs e)
        {
            // Copies the same four values as the selection handler, only when the source is a
            // ListBox with a selected item; it does not confirm the choice.
            ListBox s = e.Source as ListBox;
            if (s != null && s.SelectedItem != null)
            {
                ProductEntity eItemImageInfo = s.SelectedItem as ProductEntity;
                GUtility.SelectPID = eItemImageInfo.PID;
                GUtility.LoginNetID = eItemImageInfo.NetID;
                GUtility.InstanceName = eItemImageInfo.ProdName;
                EncryptGUtility.BindShieldId = eItemImageInfo.BindShieldId;
            }
        }

        /// <summary>
        /// 选择确认
        /// </summary>
        private object SelectComfirm()
        {
            // The close request is sent before the after-login step is triggered with the argument
            // "1".
            ViewModelHelper.SendOpMessage("CLOSE_PRODUCTCONFIRM");
            ViewModelHelper.SendOpMessage("1", "DO_AFTER_CHECKLOGIN");
            return null;
        }

        /// <summary>
        /// 确定绑定
        /// </summary>
        private bool CanComfirm()
        {
            // As the CanExecute of SelectComfirmCommand, this shows the choose-a-product prompt
            // each time it is evaluated while SelectPID is empty.
            if (string.IsNullOrEmpty(GUtility.SelectPID))
            {
                GUtility.ShowOKMessage("请选择一个需要登录的产品！");
                return false;
            }
            return true;
        }
        #endregion Command调用方法

        private void BingCommand()
        {
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            // Only the confirm command has a real CanExecute check; every other command can always
            // run.
            SelectComfirmCommand = new RelayCommand(() => SelectComfirm(), () => CanComfirm());
            ProductDoubleClickCommand = new RelayCommand<MouseButtonEventArgs>(arg => ProductList_MouseDoubleClick(arg), arg => true);
            ProductSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(arg => ProductList_SelectionChanged(arg), arg => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }
    }
}
