/*
 * Shows a two-page usage guide whose pictures depend on the server authorization type, with
 * Previous, Next and Exit buttons to move between the pages. ShowImage picks the first or second
 * picture for the current authorization kind and also writes a matching GuideType value to the
 * dictionary store each time it runs. The button handlers switch pages and show or hide the
 * buttons, and the window opens on page one with Previous hidden.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// 使用向导
    /// </summary>
    public partial class GuideWindow : ChromeWindowEx
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public GuideWindow()
        {
            this.InitializeComponent();
            ShowImage(1);//显示第一张图片
            btnPre.Visibility = System.Windows.Visibility.Hidden;//上一步
        }

        /// <summary>
        /// A showType of 1 picks the "_Fir" picture and any other value picks "_Sec". If SerAuth
        /// matches none of the three cases, nothing changes and nothing is written. Any exception
        /// is swallowed, so a failed image load or database write leaves the window open with no
        /// error shown.
        /// </summary>
        private void ShowImage(int showType)
        {
            try
            {
                switch (EncryptGUtility.SerAuth)
                {
                    case ServAuthType.eGenuine://正式

                            ImgGuide.Source = showType == 1 ? GetImage("Guide_Genuine_Fir.jpg") : GetImage("Guide_Genuine_Sec.jpg");
                        // GuideType is stored as "2" for genuine, "1" for trial and "0" for
                        // experience, and it is rewritten on every page change.
                        PubDBDAL.SetDictionaryToDB("GuideType", "2");
                        break;
                    case ServAuthType.eTrial://试用服务
                            ImgGuide.Source = showType == 1 ? GetImage("Guide_Trial_Fir.jpg") : GetImage("Guide_Trial_Sec.jpg");
                        PubDBDAL.SetDictionaryToDB("GuideType", "1");
                        break;
                    case ServAuthType.eExperience: //体验服务
                            ImgGuide.Source = showType == 1 ? GetImage("Guide_Experience_Fir.jpg") : GetImage("Guide_Experience_Sec.jpg");
                        PubDBDAL.SetDictionaryToDB("GuideType", "0");
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For example, "Guide_Trial_Sec.jpg" resolves to SYS_PATH\Images\Guide_Trial_Sec.jpg. If
        /// building the Uri or initializing the bitmap throws, this returns null, and ImgGuide then
        /// shows no picture.
        /// </summary>
        private BitmapImage GetImage(string imageName)
        {
            BitmapImage originalBitmap = new BitmapImage();
            try
            {
                originalBitmap.BeginInit();
                originalBitmap.UriSource = new Uri(WebAPICommon.SYS_PATH + "\\Images\\" + imageName);
                originalBitmap.EndInit();
            }
            catch
            {
                originalBitmap = null;
            }
            return originalBitmap;
        }

        /// <summary>
        /// 上一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPre_Click(object sender, RoutedEventArgs e)
        {
            // Back on page one, only Next is visible, which is the same as the state the
            // constructor sets.
            ShowImage(1);
            btnPre.Visibility = System.Windows.Visibility.Hidden;//上一步
            btnNext.Visibility = System.Windows.Visibility.Visible;//下一步
            btnClose.Visibility = System.Windows.Visibility.Hidden;//退出
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // On page two, Exit appears and Next is hidden, so the Exit button is only reachable
            // from the last page.
            ShowImage(2);
            btnNext.Visibility = System.Windows.Visibility.Hidden;//下一步
            btnPre.Visibility = System.Windows.Visibility.Visible;//上一步

            btnClose.Visibility = System.Windows.Visibility.Visible;//退出
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
