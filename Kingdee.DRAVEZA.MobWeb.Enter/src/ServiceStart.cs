/*
 * Starts, stops and license-checks a local web API host whose per-app settings come from a
 * configuration loaded from WebAPICommon.SYS_PATH. Start first stops any running server and
 * unloads every app's route DLLs and app domains. It then rewrites the port, loads each app that
 * has an active route or is a system app, and runs the server on a background thread.
 * BreakByPlatValid and CheckAPIListLicense each reload the configuration, disable failing apps by
 * setting their routes' NeedRoute to "0", log why, and save the configuration back. The only state
 * kept between calls is the server thread field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;

using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobWeb.APIManager.Utility;
using System.Linq;

namespace Kingdee.DRAVEZA.MobWeb.Enter
{
	/// <summary>
	/// 启动服务
	/// </summary>
	public class ServiceStart
	{
		/// <summary>
		/// Holds the thread that runs WebAPIStart.StartServer; StopAPIThread resets it to null in
		/// its finally block, so StartAPIThread always builds a new thread after a stop.
		/// </summary>
		private Thread m_apiThread = null;
		/// <summary>
		/// 启动服务
		/// </summary>
		/// <param name="iniParam"></param>
		/// <param name="errMsg"></param>
		/// <returns>启动成功返回true,失败返回false</returns>
		public bool Start(InitiaGLParam iniParam, out string errMsg)
		{
			// Set before the try so every return path leaves errMsg defined; a successful start
			// leaves it empty.
			errMsg = "";

			// Stopping and unloading comes first so a repeated Start rebuilds from an unloaded
			// state; any exception below, including from the port change, becomes a false return
			// with a prefixed message.
			try
			{
				//结束WEB API服务
				StopAPIThread();

				//修改配置文件中的端口信息
                WebAPIStart.InitiaConfig(iniParam.SerPort);
				//获取当前应用信息
				if (!InitiaWebAPIInfor(iniParam, out errMsg))
				{ return false; }

				//启动WEB API服务
				StartAPIThread();

				return true;
			}
			catch (Exception error)
			{
				errMsg = "启动异常：" + error.Message;
				return false;
			}
		}

		/// <summary>
		/// 关闭服务
		/// </summary>
		/// <param name="errMsg"></param>
		/// <returns>关闭成功返回true</returns>
		public bool Stop(out string errMsg)
		{
			errMsg = "";
			try
			{
				// StopAPIThread swallows its own exceptions, so this normally returns true.
				StopAPIThread();
				return true;
			}
			catch (Exception error)
			{
				errMsg = error.Message;
				return false;
			}
		}

		/// <summary>
		/// API停用后面前置机验权失效，根据验权参数中断服务
		/// </summary>
		/// <param name="productId"></param>
		/// <returns></returns>
		public bool BreakByPlatValid(string productId)
		{
			try
			{
				string errMsg = string.Empty;

				// A null configuration is reported as false; a configuration with no app list
				// counts as success with nothing to stop.
				WebAPICfg apicfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
				if (apicfg == null)
				{ return false; }

				if (apicfg.AppInforList == null)
				{ return true; }

				foreach (AppCfgInfor appInfor in apicfg.AppInforList)
				{
					// Alone and system apps keep running; every other app is marked stopped in the
					// local database, its routes disabled and its DLLs and app domain unloaded.
					if (APILicenseManager.IsAloneApp(appInfor.AppCode) || APILicenseManager.IsSysApp(appInfor.AppCode))
					{
						continue;
					}

					APIManagerEnter.SetDBLocalAppInfoToStop(productId, appInfor.AppCode);
					foreach (AppCfgDetailInfor appRouteInfor in appInfor.AppDetailInforList)
					{
						// Once the configuration is saved, a route of "0" keeps InitiaWebAPIInfor
						// from loading this non-system app on the next Start.
						appRouteInfor.NeedRoute = "0";
						ReomoteLoader.UnLoadAppDLL(appInfor.AppCode, appRouteInfor.RouteName);
					}
					ReomoteLoader.UnLoadAppDomain(appInfor.AppCode);

					FileOperatorDAL.WriteManageLog("【" + appInfor.AppName + "】：由于平台验权失败，服务被关闭！");
				}

				WebAPIConfigDAL.SaveWebAPICfg(apicfg, WebAPICommon.SYS_PATH, out errMsg);

				return true;
			}
			catch (Exception error)
			{
				FileOperatorDAL.WriteManageLog("停止web api 异常：\r\n" + error.Message + "\r\n" + error.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// 检查所有应用API的License状态
		/// </summary>
		/// <param name="productId"></param>
		/// <param name="productVer"></param>
		/// <param name="productSerialNO"></param>
		/// <param name="softCode"></param>
		/// <param name="serverDate"></param>
		/// <param name="leaveDaysHash"></param>
		/// <param name="needRefresh"></param>
		public void CheckAPIListLicense(string productId, string productVer, string productSerialNO, string softCode,
										DateTime serverDate, out Hashtable leaveDaysHash, out bool needRefresh)
		{
			// Outputs are set before the try, so callers get an empty table and false when loading
			// fails or an exception is caught.
			leaveDaysHash = new Hashtable();
			needRefresh = false;
			string errMsg = "";

			try
			{
				WebAPICfg apicfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
				if ((apicfg == null) || (apicfg.AppInforList == null))
				{ return; }

				UsufructType usufructType = UsufructType.Trial;
				List<AppCfgInfor> deleteAppInforList = new List<AppCfgInfor>();

				int leaveDays = 0;
				foreach (AppCfgInfor appInfor in apicfg.AppInforList)
				{
					// Apps without routes, and alone, free or system apps, are skipped and get no
					// entry in leaveDaysHash.
					if (appInfor.AppDetailInforList == null) { continue; }
					if (APILicenseManager.IsAloneApp(appInfor.AppCode) || APILicenseManager.IsFreeApp(appInfor.AppCode)
						|| APILicenseManager.IsSysApp(appInfor.AppCode))
					{
						continue;
					}

					bool isAppExistLocal = APIManagerEnter.IsAppExistLocal(productId, appInfor.AppCode);
					if (!isAppExistLocal)
					{
						// Apps missing locally are removed after the loop, because removing from
						// AppInforList while enumerating it would throw.
						deleteAppInforList.Add(appInfor);
						continue;
					}

					//是否为注册用户
					if (!APILicenseManager.CheckAppLicense(productVer, productSerialNO, softCode, appInfor.AppCode, serverDate, out usufructType, out leaveDays, out errMsg))
					{
						//验权失败,停止服务
						APIManagerEnter.SetDBLocalAppInfoToStop(productId, appInfor.AppCode);
						// Here failed apps only have their routes disabled and are not unloaded;
						// needRefresh tells the caller the configuration changed.
						foreach (AppCfgDetailInfor appRouteInfor in appInfor.AppDetailInforList)
						{ appRouteInfor.NeedRoute = "0"; }
						FileOperatorDAL.WriteManageLog("【" + appInfor.AppName + "】：由于应用验权失败，服务被关闭！\r\n" + errMsg);
						needRefresh = true;
					}

					// Passing and failing apps both record leaveDays from the license check; a
					// duplicate AppCode makes Add throw, which lands in the catch and skips the
					// save.
					leaveDaysHash.Add(appInfor.AppCode, leaveDays);
				}

				//删除本地不存在应用配置信息
                if (deleteAppInforList.Count > 0)
                {
                    foreach (AppCfgInfor appInfor in deleteAppInforList)
                    {
                        apicfg.AppInforList.Remove(appInfor);
                    }
                  
                }

                // The configuration is written back even when nothing changed.
                WebAPIConfigDAL.SaveWebAPICfg(apicfg, WebAPICommon.SYS_PATH, out errMsg);

			}
			catch (Exception error)
			{
				FileOperatorDAL.WriteManageLog("应用API License检查：\r\n" + error.Message + "\r\n" + error.StackTrace);
			}
		}

		/// <summary>
		/// 初始化当前WebAPI服务信息
		/// </summary>
		/// <param name="iniParam"></param>
		/// <param name="errMsg"></param>
		/// <returns>加载成功返回true,失败返回false</returns>
		private bool InitiaWebAPIInfor(InitiaGLParam iniParam, out string errMsg)
		{
			errMsg = "";

			try
			{
				WebAPICfg apicfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
				if (apicfg == null)
				{ return false; }
				// The loaded configuration is handed to ServerStartSet before any app is loaded.
				APIManagerEnter.ServerStartSet(apicfg);
				if (apicfg.AppInforList == null)
				{ return true; }

				bool needStarting = false;
				foreach (AppCfgInfor appInfor in apicfg.AppInforList)
				{
					if (appInfor.AppDetailInforList == null) continue;

					// An app qualifies when any route has NeedRoute "1" (case-insensitive) or it
					// is a system app; for example, routes "0" and "1" qualify it.
					var routeInfo = appInfor.AppDetailInforList.Where(appItemInfor => appItemInfor.NeedRoute.ToLower() == "1").FirstOrDefault();
					//路由名是否设置
					if ((routeInfo != null) || (APILicenseManager.IsSysApp(appInfor.AppCode)))
					{
						try
						{
                            // The same iniParam is reused for every app, with AppCode overwritten
                            // before each load.
                            iniParam.AppCode = appInfor.AppCode;
                            //加载每个应用基本信息
                            APIManagerEnter.StartSingleAppByPath(iniParam, out errMsg);
                        }
                        catch //加载应用异常时，不管-防止启动服务过程异常
                        {
                            // Only an exception skips the app; an errMsg set by the load call is
                            // not checked and the app still counts as started.
                            continue;
                        }
						needStarting = true;
					}
				}

				if (!needStarting)
				{
					FileOperatorDAL.WriteManageLog("没有需要启动的服务！");
				}

				// Binding information is posted even when no app started, and the method returns
				// true regardless of the errMsg it leaves.
				APIManagerEnter.PostAllBindFrontInfor(iniParam.SerEID, iniParam.ProductID, iniParam.PlatVersion, iniParam.SerVersion, ref errMsg);

				return true;
			}
			catch (Exception error)
			{
				FileOperatorDAL.WriteManageLog("启动本地应用服务出错：\r\n" + error.Message + "\r\n" + error.StackTrace);
				errMsg = "启动本地应用服务异常:" + error.Message;
				return false;
			}
		}

		private void StartAPIThread()
		{
			// A Thread cannot be started twice, so the field being null after a stop is what lets
			// a new thread be created here.
			if (m_apiThread == null)
			{
				m_apiThread = new Thread(StartAPI);
				m_apiThread.IsBackground = true;
			}
			m_apiThread.Start();
		}

		private void StartAPI()
		{
			WebAPIStart.StartServer();
		}

		private void StopAPIThread()
		{
			try
			{
				// Apps are unloaded before the server stops; the empty catch hides any failure,
				// and the finally clears the thread field either way.
				ResureWebAPIInfor();
				WebAPIStart.StopServer();

				if (m_apiThread != null)
				{
					m_apiThread.Abort();
				}
			}
			catch
			{ }
			finally
			{
				m_apiThread = null;
			}
		}

		/// <summary>
		/// 恢复WEB API服务参数信息
		/// </summary>
		/// <returns></returns>
		private bool ResureWebAPIInfor()
		{
			try
			{
				string errMsg = string.Empty;
				// This pass only unloads every app's route DLLs and app domain, system and alone
				// apps included; the configuration is neither changed nor saved.
				WebAPICfg apicfg = WebAPIConfigDAL.LoadWebAPICfg(WebAPICommon.SYS_PATH, out errMsg);
				if (apicfg == null)
				{ return false; }

				if (apicfg.AppInforList == null)
				{ return true; }

				foreach (AppCfgInfor appInfor in apicfg.AppInforList)
				{
					foreach (AppCfgDetailInfor appRouteInfor in appInfor.AppDetailInforList)
					{
						ReomoteLoader.UnLoadAppDLL(appInfor.AppCode, appRouteInfor.RouteName);
					}
					ReomoteLoader.UnLoadAppDomain(appInfor.AppCode);
				}

				return true;
			}
			catch (Exception error)
			{
				FileOperatorDAL.WriteManageLog("退出web api 异常：\r\n" + error.Message + "\r\n" + error.StackTrace);
				return false;
			}
		}
	}
}
