/*
 * Code-behind for the restore-account window. It shows a lazily built tree of fixed drives,
 * folders and backup files (.dbb and .ADF), and when a file node is clicked it reads the account
 * header from the file into the form. An .ADF file is first unpacked by an external extractor into
 * a hidden, time-named folder beside it, and the .dbb found there is read instead. The window
 * listens on the shared messenger to close itself and to switch its cursor during account
 * operations, and it unregisters when closed.
 */
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// RecoverAcct.xaml 的交互逻辑
    /// </summary>
    public partial class RecoverAcct : ChromeWindowEx
    {
        /// <summary>
        /// Data and log file names taken from the third and fourth header lines of the selected
        /// backup.
        /// </summary>
        private string sData = "";
        private string sLog = "";
        public RecoverAcct()
        {
            // The model is registered before InitializeComponent builds the markup, and OnClosed
            // removes the messenger registration made here.
            ViewModelLocator.RegisterModel(ModelType.RecoverAcctModel);
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, msg => OnNotificationMessage(msg));
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The dialog opens at the path already typed, and the text changes only when the
                // user confirms with OK.
                dialog.SelectedPath = txtPath.Text;
                System.Windows.Forms.DialogResult dialogReult = dialog.ShowDialog();
                if (dialogReult == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void mytreeview_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Expanded bubbles up the tree, so OriginalSource, not sender, is the node
                // actually opened. Its children, including the "*" placeholder, are rebuilt on
                // every expand.
                var item = (TreeViewItem)e.OriginalSource;
                item.Items.Clear();

                DirectoryInfo info;
                if (item.Tag is System.IO.DriveInfo)
                {
                    System.IO.DriveInfo drive = item.Tag as System.IO.DriveInfo;
                    info = drive.RootDirectory;
                }
                else
                {
                    info = item.Tag as System.IO.DirectoryInfo;
                }
                // Only drive and directory nodes yield a folder; expanding a file node clears its
                // placeholder and returns here.
                if (info == null)
                    return;

                //遍历目录
                foreach (DirectoryInfo dirinfo in info.GetDirectories())
                {
                    if ((dirinfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // Folders flagged System or NotContentIndexed are left out of the tree.
                        if ((dirinfo.Attributes & FileAttributes.System) != FileAttributes.System && (dirinfo.Attributes & FileAttributes.NotContentIndexed) != FileAttributes.NotContentIndexed)
                        {
                            TreeViewItem infoitem = new TreeViewItem();
                            infoitem.Tag = dirinfo;
                            infoitem.Header = dirinfo.ToString();
                            // The "*" placeholder makes the node show an expander until it is
                            // opened and filled. File nodes below get one too, so they also look
                            // expandable.
                            infoitem.Items.Add("*");
                            item.Items.Add(infoitem);
                        }
                    }
                }
                //遍历加密文件
                FileInfo[] fileinfo = info.GetFiles("*.dbb");
                foreach (FileInfo file in fileinfo)
                {
                    FileInfo fileTemp = file;
                    var infoitem = new TreeViewItem();
                    infoitem.Tag = fileTemp;
                    infoitem.Header = fileTemp.ToString();
                    infoitem.Items.Add("*");
                    item.Items.Add(infoitem);
                }
                //遍历压缩文件
                fileinfo = null;
                fileinfo = info.GetFiles("*.ADF");
                foreach (FileInfo file in fileinfo)
                {
                    FileInfo fileTemp = file;
                    var infoitem = new TreeViewItem();
                    infoitem.Tag = fileTemp;
                    infoitem.Header = fileTemp.ToString();
                    infoitem.Items.Add("*");
                    item.Items.Add(infoitem);
                }
            }
            catch(Exception ex)
            {
                // Errors while reading folders, such as a directory that cannot be read, are shown
                // in a message box instead of escaping the event handler.
                GUtility.ShowOKMessage(ex.Message);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //添加驱动器
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                // Only fixed drives are listed; removable, network and optical drives are skipped.
                if (drive.DriveType == System.IO.DriveType.Fixed)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Tag = drive;
                    item.Header = drive.ToString();
                    item.Items.Add("*");
                    mytreeview.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// 窗体退出事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Unloading closes the window, which runs OnClosed.
            Close();
        }

        #region 选择账套，读取信息
        private void Node_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = mytreeview.SelectedItem as TreeViewItem;
            try
            {
                int index = 0;
                // Directory and drive nodes give a null FileInfo here. The NullReferenceException
                // that follows is swallowed by the empty catch, so clicking such a node changes
                // nothing.
                FileInfo finfo = item.Tag as FileInfo;
                
                string filePath = "";
                bool bExist = false;
                if (finfo.Name.Substring(finfo.Name.LastIndexOf(".") + 1).ToLower() == "adf")
                {
                    // 压缩文件
                    string fileName = finfo.FullName.Substring(0, finfo.FullName.LastIndexOf("\\"));
                    // The extract folder sits beside the archive and is named yyyyMMddhhmmss from
                    // the current time, so each click unpacks into a new folder.
                    string fileTemp = finfo.FullName.Substring(0, finfo.FullName.LastIndexOf("\\")) + "\\" + DateTime.Now.ToString("yyyyMMddhhmmss") + "\\";
                    string errMsg = string.Empty;
                    if (!(DecompressRarFile(finfo.FullName, fileTemp, out errMsg)))
                    {
                        GUtility.ShowOKMessage(errMsg);
                        return;
                    }
                    // GetDBBFileName returns the last .DBB file in that folder, or an empty string
                    // when there is none, which File.Exists then rejects.
                    filePath = GetDBBFileName(fileTemp);
                    bExist = true;
                }
                else if (finfo.Attributes != FileAttributes.Directory)
                {
                    // 加密文件
                    filePath = finfo.FullName;
                    bExist = true;
                    // 当前项为文件
                }
                // 加密或者压缩文件
                if (bExist)
                {
                    if(File.Exists(filePath))
                    {
                        // The header is read as GB2312 text, one field per line, keeping the text
                        // after the first colon: for example, a first line of the form label:value
                        // puts value into txtAcctName. A missing line makes ReadLine return null,
                        // and the exception that follows is swallowed.
                        using (StreamReader sr = new StreamReader(filePath, Encoding.GetEncoding("gb2312")))
                        {
                            string temp = sr.ReadLine();
                            index = temp.IndexOf(":");
                            txtAcctName.Text = temp.Substring(index + 1);
                            temp = sr.ReadLine();
                            index = temp.IndexOf(":");
                            // The second header line is read but not used, and the account number
                            // is generated as AIS followed by the current time.
                            txtAcctNum.Text = "AIS" + DateTime.Now.ToString("yyyyMMddhhmmss");
                            // For an archive, the file box shows the extracted .dbb path;
                            // otherwise it shows the selected file itself.
                            if (finfo.FullName.Substring(finfo.FullName.Length - 4).ToUpper() == ".ADF")
                                txtFile.Text = filePath;
                            else
                                txtFile.Text = finfo.FullName;
                            temp = sr.ReadLine();
                            index = temp.IndexOf(":");
                            sData = temp.Substring(index + 1);
                            txtDataFileName.Text = sData;
                            temp = sr.ReadLine();
                            index = temp.IndexOf(":");
                            sLog = temp.Substring(index + 1);
                            txtLogName.Text = sLog;
                        }
                    }
                    
                }
                bExist = false;
            }
            catch
            {

            }
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister<NotificationMessage>(this);
        }

        #region 消息接收
        /// <summary>
        /// 接收处理消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private object OnNotificationMessage(NotificationMessage msg)
        {
            // Only these three notifications act: the wait cursor set by ACCT_WAITING stays until
            // ACCT_COMMON switches it to the hand cursor.
            switch (msg.Notification)
            {
                case "CLOSE_RECOVERACCT":
                    Close();
                    break;
                case "ACCT_WAITING":
                    this.Cursor = Cursors.Wait;
                    break;
                case "ACCT_COMMON":
                    this.Cursor = Cursors.Hand;
                    break;
                default:
                    break;
            }
            return null;
        }
        #endregion

        #region Rar解压缩

        /// <summary>
        /// 解压缩一个文件
        /// </summary>
        /// <param name="rarFileName">被解压的文件</param>
        /// <param name="decompressPath">解压后存放文件的路径</param>
        /// <param name="errMsg">错误消息</param>
        /// <returns>返回是否成功</returns>
        private bool DecompressRarFile(string rarFileName, string decompressPath, out string errMsg)
        {
            errMsg = "";
            try
            {
                // The target folder is created first, and a zero-length archive is rejected before
                // the extractor runs.
                if (!Directory.Exists(decompressPath))
                    Directory.CreateDirectory(decompressPath);
                FileInfo fi = new FileInfo(rarFileName);
                if (fi.Length == 0)
                {
                    errMsg = "压缩文件异常，无法解压缩！";
                    return false;
                }
                string rarPath = GetCompressFilePath();
                // The arguments pass the e command with the -ibck and -inul switches, then the
                // archive and the target folder, each in quotes so that paths with spaces stay
                // whole.
                string arguments = " " + "e" + " " + "-ibck -inul" + " " + "\"" + rarFileName + "\" " + "\"" + decompressPath + "\"  ";
                ProcessStartInfo psi = new ProcessStartInfo(rarPath, arguments);  
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // Shell execution is turned off so that the hidden, windowless settings apply, and
                // the method blocks until the extractor exits.
                Process ps = Process.Start(psi);

                ps.WaitForInputIdle();
                ps.WaitForExit();

                if (ps == null)
                {
                    errMsg = "解压缩过程出现异常，解压缩失败！";
                    return false;
                }

                ps.Close();
                ps.Dispose();
                //隐藏
                FileAttributes fileAttributes = File.GetAttributes(decompressPath);
                // Hidden is OR-ed into the folder's existing attributes.
                File.SetAttributes(decompressPath, (fileAttributes | FileAttributes.Hidden));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing extractor, returns false with the exception text
                // after this prefix.
                errMsg = "Rar压缩文件解压失败--"+ex.Message;
                return false;
            }
        }

        private string GetCompressFilePath()
        {
           
           // The extractor path comes from the product-specific DAL chosen by
           // GUtility.KISProductID.
           return BizCommonDAL.CreateInstance(GUtility.KISProductID).GetCompressFilePath();
        }

        private string GetDBBFileName(string sPath)
        {
            //获取文件夹下的文件
            string retFile = "";
            DirectoryInfo folder = new DirectoryInfo(sPath);
            FileInfo[] files = folder.GetFiles();
            foreach (FileInfo file in files)
            {
                // Files are matched on their last four characters, ignoring case. With several
                // matches the last one enumerated wins, and no match leaves an empty string.
                if (file.Name.Substring(file.Name.Length - 4).ToUpper() == ".DBB")
                    retFile = file.FullName;
            }
            return retFile;
        }
        #endregion

        private void mytreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

    }
}
