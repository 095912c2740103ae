/*
 * Builds a three-level account tree from the JSON that GUtility.BizExtend.GetAcct returns for the
 * given type id. The length of each row's facctid sets its level: 4 digits is a top node, 6 digits
 * is a child whose first 4 digits match its parent, and 8 digits is a grandchild whose first 6
 * match. Rows must arrive ordered so each child follows its parent. RefreshAcct walks them once
 * with a shared index, and GetAcctFullInfo turns ids into dotted form for child tags and headers.
 */
using Kingdee.DRAVEZA.MobAppSer.BaseWindow;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.Views
{
    /// <summary>
    /// ViewAcctDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ViewAcctDetailWindow : ChromeWindowEx
    {
        public ViewAcctDetailWindow(string typeid)
        {
            ViewModelLocator.RegisterModel(ModelType.ViewAcctDetailModel);
            InitializeComponent();
            RefreshAcct(typeid);
        }

        private void  RefreshAcct(string stypeid)
        {
            // Any exception, such as a row with no facctid, ends the build and is logged, and
            // nodes already added stay in the tree.
            try
            {
                string result = "";

                GUtility.BizExtend.GetAcct(stypeid, out result);

                List<Hashtable> Listauxproperty = new List<Hashtable>();
                Listauxproperty = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Hashtable>>(result);
                string lengthresult = string.Empty;
                string lengthresult2 = string.Empty;

                // The inner loops advance index themselves, so by the time the for loop increments
                // it, every row taken as a child is behind it. Rows whose id is not 4 digits long
                // are never added at this level.
                for (int index = 0; index < Listauxproperty.Count; index++)
                {
                    Hashtable htacct = Listauxproperty[index];
                    if (htacct["facctid"].ToString().Length == 4)
                    {
                        TreeViewItem tviByt = new TreeViewItem();
                        // The tag holds the raw 4-digit id, e.g. 1002, so it can be compared with
                        // the first 4 digits of a 6-digit child.
                        tviByt.Tag = htacct["facctid"];
                        tviByt.Header = htacct["facctid"] + " " + htacct["facctname"];
                        mytreeview.Items.Add(tviByt); 

                        //一级科目增加子节点
                        if ((index + 1) < Listauxproperty.Count)
                        {
                            // Repeats while the next row is longer than 4 digits, so it stops at
                            // the next top-level row. It breaks early at a row that is not 6
                            // digits or whose prefix belongs to another parent, and leaves that
                            // row to the for loop, which skips it.
                            do
                            {
                                //判断下一级二级科目
                                if (Listauxproperty[(index + 1)]["facctid"].ToString().Length == 6)
                                {
                                    lengthresult = Listauxproperty[(index + 1)]["facctid"].ToString().Substring(0, 4);
                                    if (lengthresult == tviByt.Tag.ToString())
                                    {
                                        string est = "";
                                        string ess = "";
                                        GetAcctFullInfo(Listauxproperty[(index + 1)]["facctid"].ToString(), Listauxproperty[(index + 1)]["facctname"].ToString(), out est, out ess);

                                        TreeViewItem tviBytlevel2 = new TreeViewItem();
                                        // Child tags hold the dotted id, e.g. 100201 becomes
                                        // 1002.01, which is why the level-three check strips the
                                        // dots.
                                        tviBytlevel2.Tag = est;
                                        tviBytlevel2.Header = ess;
                                        tviByt.Items.Add(tviBytlevel2);
                                        // Marks this level-two row as consumed before its children
                                        // are examined.
                                        index++;
                                        //判断下一级三级科目
                                        if ((index + 1) < Listauxproperty.Count)
                                        {
                                            do
                                            {
                                                // A grandchild matches when its first 6 digits equal
                                                // the parent tag without dots: 10020101 gives
                                                // 100201, and 1002.01 also gives 100201.
                                                if (Listauxproperty[(index + 1)]["facctid"].ToString().Length == 8)
                                                {
                                                    lengthresult2 = Listauxproperty[(index + 1)]["facctid"].ToString().Substring(0, 6);
                                                    if (lengthresult2 == tviBytlevel2.Tag.ToString().Replace(".", ""))
                                                    {
                                                        GetAcctFullInfo(Listauxproperty[(index + 1)]["facctid"].ToString(), Listauxproperty[(index + 1)]["facctname"].ToString(), out est, out ess);

                                                        TreeViewItem tviBytlevel3 = new TreeViewItem();
                                                        tviBytlevel3.Tag = est;
                                                        tviBytlevel3.Header = ess;
                                                        tviBytlevel2.Items.Add(tviBytlevel3);
                                                    }
                                                }
                                                // Every row longer than 6 digits is consumed here even
                                                // when it is not a matching level-three row, so an orphan
                                                // row is skipped rather than shown.
                                                if (Listauxproperty[(index + 1)]["facctid"].ToString().Length > 6) index++;
                                            }
                                            while ((index + 1) < Listauxproperty.Count && Listauxproperty[(index + 1)]["facctid"].ToString().Length > 6);
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            while ((index + 1) < Listauxproperty.Count && Listauxproperty[(index + 1)]["facctid"].ToString().Length > 4);
                        }

                    }
                }
            }
            catch (Exception _Exception)
            {
                GUtility.WriteOparetionLog(_Exception.Message.ToString());
            }

        }

        private void GetAcctFullInfo(string acctid, string acctname, out string acctnewid, out string acctfullname)
        {
            acctnewid = string.Empty;
            acctfullname = string.Empty;
            // Ids of 4 digits or fewer are kept as they are. Longer ids keep the first 4 digits
            // and append each following pair after a dot.
            if (acctid.Length > 4)
            {
                acctnewid = acctid.Substring(0, 4);
                // Example: 10020101 runs with i = 4 and then 6, giving 1002.01 and then
                // 1002.01.01. The header is that id, a space and the name.
                for (int i = 4; i < acctid.Length; i = i + 2)
                {
                    acctnewid = acctnewid + "." + acctid.Substring(i, 2);
                }
            }
            else
            {
                acctnewid = acctid;
            }
            acctfullname = acctnewid + " " + acctname;
        }


    }
}
