/*
 * Fetches each store app's logo image into a folder named by its AppCode under
 * WebAPICommon.SYS_PATH\AppService. A start method walks the shared list on a new thread, pausing
 * half a second per item. Each item goes to a routine that builds a fresh WebClient and starts an
 * asynchronous download. StartDownLoad replaces any existing logo.png, while StartReDownLoad
 * fetches only when logo.png is missing or empty. The completion handler sets the item's IsDownOk
 * flag, and both routines skip flagged items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.APIManager.DBDAL;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL
{
    /// <summary>
    /// 应用商城图片下载类
    /// </summary>
    public class ImageBatchDownload
    {
        /// <summary>
        /// The list is held by reference and enumerated later on the worker thread. It must be
        /// non-null and must not change during a pass, or the foreach throws.
        /// </summary>
        private List<StoreAppInfor> m_SynFileInfoList = null;

        public ImageBatchDownload(List<StoreAppInfor> synFileInfoList)
        {
            m_SynFileInfoList = synFileInfoList;
        }

        /// <summary>
        /// 启动下载
        /// </summary>
        public void StartReDownLoad()
        {   
            ThreadStart TheadStart = delegate()
            {
                // Caps the whole process's thread pool at three worker and three I/O threads, not
                // just these downloads.
                ThreadPool.SetMaxThreads(3, 3);
                foreach (StoreAppInfor synFileInfo in m_SynFileInfoList)
                {
                    // Only spaces out the starts; the downloads run asynchronously and can
                    // overlap. With ten items, the last one starts after about five seconds.
                    Thread.Sleep(500);
                    StartReDownLoadCommon(synFileInfo);       
                }
            };
            // A default foreground thread, so the caller returns at once while the process stays
            // alive until the loop ends.
            new Thread(TheadStart).Start();
        }

        public void StartDownLoad()
        {
            ThreadStart TheadStart = delegate()
            {
                ThreadPool.SetMaxThreads(3, 3);
                foreach (StoreAppInfor synFileInfo in m_SynFileInfoList)
                {
                    Thread.Sleep(500);
                    StartDownLoadCommon(synFileInfo);
                }
            };
            new Thread(TheadStart).Start();
        }
        
        private void StartDownLoadCommon(StoreAppInfor synFileInfo)
        {
            WebClient client = new WebClient();
            // 添加下载完成事件
            client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
            string directory = WebAPICommon.SYS_PATH + @"\AppService\" + synFileInfo.AppCode;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // Items with no URL, or already flagged done, are skipped, but their folder is still
            // created.
            if (synFileInfo.ImageURL != null && synFileInfo.ImageURL.Length > 0 && !synFileInfo.IsDownOk)
            {
                FileInfo iconFileInfo = new FileInfo(directory + "\\logo.png");
                if (iconFileInfo.Exists)
                {
                    try
                    {
                        iconFileInfo.Delete();
                        client.DownloadFileAsync(new Uri(synFileInfo.ImageURL), directory + "\\logo.png", synFileInfo);
                    }
                    catch
                    {
                        // If deleting the old file or starting the download throws, the image is
                        // saved under the current millisecond instead. For example, at .345
                        // seconds it becomes logo_345.png, so such names can repeat.
                        client.DownloadFileAsync(new Uri(synFileInfo.ImageURL), directory + "\\logo_" +DateTime.Now.Millisecond+ ".png", synFileInfo);
                    }
                }
                else
                {
                    client.DownloadFileAsync(new Uri(synFileInfo.ImageURL), directory + "\\logo.png", synFileInfo);
                }
            }
        }

        private void StartReDownLoadCommon(StoreAppInfor synFileInfo) {
            WebClient client = new WebClient();
            // 添加下载完成事件
            client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
            string directory = WebAPICommon.SYS_PATH + @"\AppService\" + synFileInfo.AppCode;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (synFileInfo.ImageURL != null && synFileInfo.ImageURL.Length > 0 && !synFileInfo.IsDownOk)
            {
                FileInfo iconFileInfo = new FileInfo(directory + "\\logo.png");
                // A zero-length logo.png counts as missing; a non-empty one is kept and nothing is
                // fetched.
                if ((iconFileInfo.Exists && iconFileInfo.Length == 0)
                    || (!iconFileInfo.Exists)) // 快速重新注册 OR 第一次注册
                {
                    if (iconFileInfo.Exists)
                    {
                        try
                        {
                            iconFileInfo.Delete();
                            client.DownloadFileAsync(new Uri(synFileInfo.ImageURL), directory + "\\logo.png", synFileInfo);
                        }
                        catch
                        {
                            client.DownloadFileAsync(new Uri(synFileInfo.ImageURL), directory + "\\logo_" + DateTime.Now.Millisecond + ".png", synFileInfo);
                        }
                      
                    }
                    else
                    {
                        client.DownloadFileAsync(new Uri(synFileInfo.ImageURL), directory + "\\logo.png", synFileInfo);
                    }
                   
                }
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // 下载完成事件处理
            StoreAppInfor synFileInfo = (StoreAppInfor)e.UserState;
            // UserState is the item passed as the third argument to DownloadFileAsync. The flag is
            // set whenever this event fires, so later passes skip the item.
            synFileInfo.IsDownOk = true;
        }
    }
}
