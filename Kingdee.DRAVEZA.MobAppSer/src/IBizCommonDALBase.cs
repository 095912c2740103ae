/*
 * Internal contract whose implementations show account creation on a given window, supply update
 * data, paths, titles and help files, and handle duplicate account names.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer
{
	internal interface IBizCommonDALBase
	{
		void ShowCreateAcct(Window tempWindow);

		Dictionary<string, string> GetUpdateInfo();

		string GetCompressFilePath();

		string GetMainTitle();

		void AutoDownLoadAcctFile();

		string GetCloudRootFileName();

		string GetDupOkMsg(string acctPath, string fileName);

		/// <summary>
		/// Both results come back through out parameters, so an implementation must assign each one
		/// before it returns.
		/// </summary>
		void DealDupAcctNames(string acctPath, string fileName, out string fullFileName, out string bkName);

		DataTable GetAppAuthBindInfo(out string errMsg);

		string GetSysHelpFile();

		string GetTabTipKey(string tipValue);

		string GetClubFID();
	}
}
