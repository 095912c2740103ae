/*
 * Lets the user pick a backup file from a tree of fixed drives that is built lazily, then reads
 * account details from that file into text fields. A .dbb file is read directly. An .ADF archive
 * is first extracted by an external tool into a hidden, timestamped folder beside it, and the
 * first .dbb found there is read. The header supplies the account name, data file name and log
 * file name, the last two also kept in sData and sLog, while the account number is generated.
 * Messenger notifications close the window or toggle its loading state.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using Kingdee.DRAVEZA.MobAppSer.ViewModel;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// RecoverAcct_Window.xaml 的交互逻辑
    /// </summary>
    public partial class RecoverAcctWindow : ChromeWindowEx
    {
        public RecoverAcctWindow()
        {
            SimpleIoc.Default.Register<RecoverAcctModel>();
            DataContext = SimpleIoc.Default.GetInstance<RecoverAcctModel>();
            this.InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, (msg) => this.OnNotificationMessage(msg));
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Opens at the typed path, dims the window during the modal dialog, and replaces
                // the path only on OK.
                dialog.SelectedPath = txtPath.Text;
                this.Opacity = 0.4;
                DialogResult dret = dialog.ShowDialog();
                this.Opacity = 1;

                if (dret == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void mytreeview_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // OriginalSource is the node actually expanded, so this one handler serves nodes
                // at every depth. Its "*" placeholder is cleared before the real children are
                // added.
                TreeViewItem tempItem = ((TreeViewItem)e.OriginalSource);
                tempItem.Items.Clear();
                DirectoryInfo root;
                // A drive node is read from its root directory, and any other Tag is tried as a
                // DirectoryInfo. A file node therefore yields null and returns below with its
                // placeholder already removed, leaving it with no children.
                if (tempItem.Tag is DriveInfo)
                {
                    DriveInfo rootInfo = tempItem.Tag as DriveInfo;
                    root = rootInfo.RootDirectory;
                }
                else
                {
                    root = tempItem.Tag as DirectoryInfo;
                }

                if (null == root)
                {
                    return;
                }

                DirectoryInfo[] subDir = root.GetDirectories();
                foreach (DirectoryInfo d in subDir)
                {
                    // Only directories without the System or NotContentIndexed attribute are
                    // listed.
                    if (((d.Attributes & FileAttributes.Directory) == FileAttributes.Directory) &&
                        ((d.Attributes & FileAttributes.System) != FileAttributes.System) &&
                        ((d.Attributes & FileAttributes.NotContentIndexed) != FileAttributes.NotContentIndexed))
                    {

                        TreeViewItem item = new TreeViewItem();
                        item.Tag = d;
                        item.Header = d.ToString();
                        // The "*" placeholder gives each folder an expander without reading its
                        // contents until it is opened.
                        item.Items.Add("*");
                        tempItem.Items.Add(item);
                    }
                }

                // .dbb files are added before .ADF files; both carry the FileInfo tag that
                // Node_Click reads.
                FileInfo[] files = root.GetFiles("*.dbb");

                foreach (FileInfo f in files)
                {
                    string filename = f.Name.ToString();
                    string tmpName = filename.Substring(0, filename.LastIndexOf("."));

                    TreeViewItem item = new TreeViewItem();
                    item.Tag = f;
                    item.Header = f.ToString();
                    item.Items.Add("*");
                    tempItem.Items.Add(item);
                }

                files = null;
                files = root.GetFiles("*.ADF");
                foreach (FileInfo f in files)
                {
                    string filename = f.Name.ToString();
                    string tmpName = filename.Substring(0, filename.LastIndexOf("."));

                    TreeViewItem item = new TreeViewItem();
                    item.Tag = f;
                    item.Header = f.ToString();
                    item.Items.Add("*");
                    tempItem.Items.Add(item);
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a folder that cannot be listed, is shown to the user, and
                // the node keeps whatever children were added before it.
                GUtility.ShowOKMessage(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only fixed drives become root nodes, each with a placeholder so it loads on first
            // expansion.
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.DriveType==DriveType.Fixed)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Tag = d;
                    item.Header = d.ToString();
                    item.Items.Add("*");
                    mytreeview.Items.Add(item);
                }
            }
        }

        private void Node_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem tempItem = mytreeview.SelectedItem as TreeViewItem;
            
            try
            {
                int iIndex = 0;

                // If nothing is selected or the tag is not a FileInfo, the resulting exception
                // lands in the empty catch below and the fields are left as they were.
                FileInfo ffile = tempItem.Tag as FileInfo;
                string sFileDir = "";
                bool bFlag = false;
                // The extension is the text after the last dot, lowercased, so "x.ADF" gives
                // "adf".
                string sFileName = ffile.Name.Substring(ffile.Name.LastIndexOf(".") + 1).ToLower();
                if (sFileName == "adf")
                {
                    // For D:\bak\x.ADF this is D:\bak\ plus a 14-digit timestamp folder and a
                    // backslash: a fresh extraction target next to the archive.
                    string sTempPath = ffile.FullName.Substring(0, ffile.FullName.LastIndexOf("\\")) + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + "\\";
                    string sErrMsg;
                    if (!DecompressRarFile(ffile.FullName, sTempPath,out sErrMsg))
                    {
                        GUtility.ShowOKMessage(sErrMsg);
                        return;
                    }
                    // This is empty when the extraction produced no .dbb, and the File.Exists
                    // check below then skips reading.
                    sFileDir = GetDBBFileName(sTempPath);
                    bFlag = true;
                }
                else if (ffile.Attributes != FileAttributes.Directory)
                {
                    sFileDir = ffile.FullName;
                    bFlag = true;
                }                

                if (bFlag)
                {
                    if (File.Exists(sFileDir))
                    {
                        using (StreamReader fs = new StreamReader(sFileDir, Encoding.GetEncoding("gb2312")))
                        {
                            // The file's first, third and fourth lines carry their value after the
                            // first colon: account name, data file name and log file name. The
                            // second line is read and its colon found, but its value is not used.
                            string sDesc = fs.ReadLine();

                            iIndex = sDesc.IndexOf(":");
                            txtAcctName.Text = sDesc.Substring(iIndex + 1);

                            sDesc = fs.ReadLine();
                            iIndex = sDesc.IndexOf(":");
                            // The account number is always generated here: "AIS" followed by a
                            // 14-digit yyyyMMddHHmmss timestamp.
                            txtAcctNum.Text ="AIS"+ DateTime.Now.ToString("yyyyMMddHHmmss");
                            // For an archive the field shows the extracted .dbb path; otherwise it
                            // shows the selected file itself.
                            if (ffile.FullName.Substring(ffile.FullName.Length - 4).ToUpper() == ".ADF")
                            {
                                txtFile.Text = sFileDir;
                            }
                            else
                            {
                                txtFile.Text = ffile.FullName;
                            }

                            sDesc = fs.ReadLine();
                            iIndex = sDesc.IndexOf(":");
                            sData = sDesc.Substring(iIndex+1);
                            txtDataFileName.Text = sData;

                            sDesc = fs.ReadLine();
                            iIndex = sDesc.IndexOf(":");
                            sLog = sDesc.Substring(iIndex + 1);
                            txtLogName.Text = sLog;

                        }
                    }
                    bFlag = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Data and log file names from the last header read, empty until a file has been read.
        /// </summary>
        private string sData="";
        private string sLog="";
        private void OnNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "CLOSE_RECOVERACCT":
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Close();
                    }));
                    break;
                case "SHOW_RECOVERACCT_LOADING":
                // ACCT_WAITING and ACCT_COMMON are treated the same as this window's own loading
                // messages.
                case "ACCT_WAITING":
                    ShowLoading(true);
                    break;
                case "HIDE_RECOVERACCT_LOADING":
                case "ACCT_COMMON":
                    ShowLoading(false);
                    break;
            }
        }

        private void ShowLoading(bool visi)
        {
            // Runs on the UI thread: true shows the loading element with a wait cursor, false
            // collapses it with a hand cursor.
            this.Dispatcher.Invoke(new Action<bool>((tempVisi) =>
            {
                this.LoadingVisi = tempVisi ? Visibility.Visible : Visibility.Collapsed;
                this.Cursor = tempVisi ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Hand;
            }), visi);
        }

        #region 压缩
        /// <summary> 
        /// 解压Rar格式的压缩文件 
        /// </summary> 
        /// <param name="rarFileName">Rar压缩文件路径</param> 
        /// <param name="decompressPath">解压后文件保存目录</param> 
        private bool DecompressRarFile(string rarFileName, string decompressPath,out string errMsg)
        {
            // Creates the target directory, rejects an empty archive, runs the tool from
            // GetCompressFilePath, waits for it, then hides the target directory. Returns false
            // with errMsg set for an empty file, a process that did not start, or any exception;
            // otherwise returns true.
            errMsg = "";
            try
            {
                if (!Directory.Exists(decompressPath))
                {
                    Directory.CreateDirectory(decompressPath);
                }
                FileInfo fi = new FileInfo(rarFileName);
                if (fi.Length == 0)
                {
                    errMsg = GUtility.DisText(73);
                    return false;
                }
                string pathRar = GetCompressFilePath();//获取压缩程序的路径
                // Both paths are quoted so that paths containing spaces stay single arguments.
                string arguments = " e -ibck -inul \"" + rarFileName + "\" \"" + decompressPath + "\"  ";


                System.Diagnostics.ProcessStartInfo stinfo =
                    new System.Diagnostics.ProcessStartInfo(pathRar, arguments);
                stinfo.UseShellExecute = false;//不使用系统外壳程序启动 
                stinfo.CreateNoWindow = true;   //不创建新窗口 
                stinfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;//创建的进程为隐藏 

                System.Diagnostics.Process process = System.Diagnostics.Process.Start(stinfo);
                if (process == null)
                {
                    errMsg = GUtility.DisText(74);
                    return false; //文件无效
                }
                // Called from Node_Click, so the UI thread is blocked until the tool exits.
                process.WaitForInputIdle();
                process.WaitForExit();
                process.Close();//关闭进程 
                process.Dispose();//销毁进程 
                // Adds the Hidden flag to the directory's existing attributes once extraction is
                // done.
                System.IO.FileAttributes attr = System.IO.File.GetAttributes(decompressPath);
                //隐藏解压目录 
                File.SetAttributes(decompressPath, attr | System.IO.FileAttributes.Hidden);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = GUtility.DisText(74) + ex.Message;
                return false;
            }
        }
        //获取压缩程序路径
        private string GetCompressFilePath()
        {
            // The tool path comes from the data-layer instance chosen by GUtility.KISProductID.
            return BizCommonDAL.CreateInstance(GUtility.KISProductID).GetCompressFilePath();
        }

        #endregion
        private string GetDBBFileName(string sPath)
        {
            // Returns the full path of the first file directly in sPath, not in subfolders, whose
            // name ends in ".DBB" in any case, or an empty string if there is none.
            string sPathName = "";
            DirectoryInfo TheFolder = new DirectoryInfo(sPath);
            //遍历文件
            FileInfo[] FileList = TheFolder.GetFiles();
            foreach (FileInfo NextInfo in FileList)
            {
                string sShortFileName = NextInfo.Name;
                if (sShortFileName.Substring(sShortFileName.Length - 4).ToUpper()==".DBB")
                {
                    sPathName = NextInfo.FullName;
                    break;
                }
            }
            return sPathName;
        }



        private void mytreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            // Restores the owner to full opacity and focus before closing.
            if (this.Owner != null)
            {
                this.Owner.Opacity = 1;
                this.Owner.Activate();
            }
            Window window = GetWindow(this);
            System.Windows.SystemCommands.CloseWindow(window);
        }
    }
}
