/*
 * Wraps one application assembly and drives its controller classes by reflection, as a
 * MarshalByRefObject so it can be called across application domains. Callers set IniParam, then
 * call LoadAssembly to read the DLL bytes from IniParam.AppPath. InitiaDll then finds the public
 * non-abstract types whose direct base is named BaseController, registers them by lowercased name
 * and starts one long-lived instance of each; UnInitiaDll stops those instances. InvokeMethod,
 * InvokeGet and InvokeOpButtonAction each create a fresh instance of the named type rather than
 * reusing the started ones.
 */
using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    [Serializable]
    /// <summary>
    /// 应用服务程序集的代理对象
    /// </summary>
    public class ProxyObject : MarshalByRefObject, IDisposable
    {
        #region 成员变量
        /// <summary>
        /// Settings handed to each started controller and copied into every per-request instance;
        /// they must be set before LoadAssembly, which reads AppPath from them.
        /// </summary>
        private InitiaGLParam iniParam;//初始化的全局参数
        /// <summary>
        /// Exposed as IsDebug; the auth route uses it to decide whether to log request and reply
        /// text.
        /// </summary>
        private bool isDebug;//是否调式模式

        /// <summary>
        /// 初始化的全局参数
        /// </summary>
        public InitiaGLParam IniParam
        {
            get { return iniParam; }
            set { iniParam = value; }
        }

        public bool IsDebug
        {
            get { return isDebug; }
            set { isDebug = value; }
        }
        #endregion

        /// <summary>
        /// The finalizer runs the same cleanup as Dispose, clearing the assembly reference and
        /// forcing garbage collection.
        /// </summary>
        ~ProxyObject()
        {
            dispose(true);
        }

        /// <summary>
        /// 永久对象（应用域下一直保持）当为null时，是否提升服务器租借时间
        /// </summary>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Under .NET Remoting an initial lease time of zero means the lease never expires, so
            // this proxy stays reachable for the life of its domain; the time can only be set
            // while the lease is still in its Initial state.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }

        /// <summary>
        /// 加载应用程序集
        /// </summary>
        /// <param name="dllName">dll名称</param>
        /// <returns></returns>
        public bool LoadAssembly(string dllName, bool isEncrpyt, out string errMsg)
        {
            errMsg = "";
            try
            {
                // The path is AppPath, a backslash and dllName; a missing file is written to the
                // manage log and reported without throwing.
                if (WebAPICommon.IsFileExist(IniParam.AppPath + "\\" + dllName))
                {
                    using (FileStream fs = System.IO.File.Open(IniParam.AppPath + "\\" + dllName, FileMode.Open, FileAccess.Read))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The whole file is read into memory and the assembly is loaded from
                            // the byte array, so the loader does not keep the DLL file open.
                            Byte[] fileBuffer = new Byte[fs.Length];
                            fs.Read(fileBuffer, 0, (int)fs.Length);
                            ms.Write(fileBuffer, 0, (int)fs.Length);
                            //加载程序集
                            m_assembly = Assembly.Load(ms.ToArray());
                        }
                    }
                }
                else
                {
                    errMsg = "WebAPIConfig.xml中指定的【" + dllName + "】在程序路径下不存在";
                    FileOperatorDAL.WriteManageLog(IniParam.AppPath + "\\" + dllName + " 文件不存在！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = "加载" + dllName + "异常：" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 程序集是否启动：反射处理
        /// </summary>
        /// <returns></returns>
        public bool InitiaDll(out string errMsg, out bool showMsg)
        {
            errMsg = "";
            showMsg = false;
            // LoadAssembly must have succeeded first; without an assembly nothing is registered or
            // started.
            if (m_assembly == null)
            {
                errMsg = "接口初始化动作失败：没有找到对应的应用程序集！";
                return false;
            }
            //获取程序集中派生自BaseController的类
            try
            {
                // Only direct subclasses count: the base type's simple name, lowercased, is
                // compared with "basecontroller", so a class deriving from another controller
                // class is skipped. Abstract types are filtered out first, which also removes
                // interfaces before BaseType is read.
                m_typeList = (from item in m_assembly.GetExportedTypes()
                              where item.IsPublic == true && item.IsAbstract == false
                                    && item.BaseType.Name.ToLower() == "basecontroller"
                              select item).ToList<Type>();
            }
            catch (Exception e1)
            {
                errMsg = e1.Message + " " + e1.StackTrace;
                return false;
            }

            if (m_typeList == null || m_typeList.Count == 0)
            {
                errMsg = "非法的接口调用，没有找到派生自BaseController的实现：" + errMsg;
                return false;
            }
            //应用服务包的服务对象命名空间必须为程序集命名空间(WebAPI需要命名空间)
            foreach (Type tempType in m_typeList)
            {
                // Every controller's namespace must equal the assembly's simple name, ignoring
                // case; in an assembly named App01 a type in App01 passes, but one in
                // App01.Controllers stops the whole start.
                if (tempType.Namespace.ToLower() != m_assembly.GetName().Name.ToLower())
                {
                    errMsg = "应用服务包中程序命名空间【" + tempType.Namespace + "】与程序集命名【"
                        + m_assembly.GetName().Name + "】不一致情况，应用服务将无法启动";
                    return false;
                }
            }

            //实例化对象并声明公开的方法(WebAPI调用对象)
            try
            {
                IBaseController control_obj = null;
                string tempKey = string.Empty;
                foreach (Type tempType in m_typeList)
                {
                    tempKey = tempType.Name.ToLower();
                    // Types are keyed by lowercased simple name, so two names differing only in
                    // case share one key and the first one registered wins.
                    if (!m_invokeTypesDic.ContainsKey(tempKey))
                    {
                        m_invokeTypesDic.Add(tempKey, tempType);
                    }

                    // Reusing the stored instance means a second InitiaDll call restarts the same
                    // objects instead of creating new ones.
                    if (m_invokeObjsDic.ContainsKey(tempKey))
                    {
                        control_obj = m_invokeObjsDic[tempKey];
                    }
                    else
                    {
                        control_obj = (IBaseController)Activator.CreateInstance(tempType);
                        m_invokeObjsDic.Add(tempKey, control_obj);
                    }
                    if (control_obj != null)
                    {
                        //启动前的处理（检查是否具有使用权限）
                        if (!control_obj.BeforeStart(out errMsg))
                        {
                            // A refused BeforeStart ends the loop with showMsg set; controllers
                            // handled earlier stay started and later ones are not touched.
                            showMsg = true;
                            return false;
                        }
                        //启动服务对象
                        control_obj.InitiaSetting(IniParam);
                        // Each controller is set up in this fixed order: InitiaSetting with the
                        // shared IniParam, then InitiaServer, then StartApp.
                        control_obj.InitiaServer();
                        control_obj.StartApp();
                    }
                }
            }
            catch (Exception e1)
            {
                // Any exception while creating or starting a controller, including a failed cast
                // to IBaseController, is reported as an environment mismatch.
                errMsg = "环境不匹配，请升级系统管理:" + e1.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 停止动态库
        /// </summary>
        /// <param name="errMsg">错误消息</param>
        /// <returns></returns>
        public bool UnInitiaDll(out string errMsg)
        {
            errMsg = "";
            // Returns false with an empty errMsg when no controller instances exist.
            if (m_invokeObjsDic == null || m_invokeObjsDic.Count == 0)
            {
                return false;
            }
            try
            {
                // StopApp is called on the long-lived instances created by InitiaDll; the first
                // exception ends the loop without calling StopApp on the rest.
                foreach (IBaseController control_Obj in m_invokeObjsDic.Values)
                {
                   control_Obj.StopApp();
                }
            }
            catch (Exception e1)
            {
                errMsg = "停止服务调用对象【StopApp】执行错误：" + e1.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据类型名称，获取类型对象
        /// </summary>
        /// <param name="typeName">类型名称「controller名称」</param>
        /// <returns></returns>
        private Type GetInvokeType(string typeName)
        {
            // Keys are lowercased type names and the lookup is case-sensitive, so callers must
            // pass "authorizecontroller", not "AuthorizeController"; an unknown name throws.
            if (m_invokeTypesDic.ContainsKey(typeName))
            {
                return m_invokeTypesDic[typeName];
            }
            else
            {
                throw new Exception("调用的类型【" + typeName + "】不存在！");
            }
        }

        /// <summary>
        /// 根据类型获取对象
        /// </summary>
        /// <param name="tempType"></param>
        /// <returns></returns>
        private object GetInvokeObj(Type tempType)
        {
            // Each call builds a new controller instance and a new InitiaGLParam filled from
            // IniParam, so per-request objects never receive IniParam itself.
            object objs = Activator.CreateInstance(tempType);
            InitiaGLParam iniParam = new InitiaGLParam()
            {
                AppCode = this.IniParam.AppCode,
                AppName = this.IniParam.AppName,
                AppPath = this.IniParam.AppPath,
                IsDebug = this.IniParam.IsDebug,
                PlatAuth = this.IniParam.PlatAuth,
                PlatVersion = this.IniParam.PlatVersion,
                ProductID = this.IniParam.ProductID,
                SerAuth = this.IniParam.SerAuth,
                SerEID = this.IniParam.SerEID,
                SerEName = this.IniParam.SerEName,
                SerPort = this.IniParam.SerPort,
                SerProSNO = this.IniParam.SerProSNO,
                SerSoftCode = this.IniParam.SerSoftCode,
                SerVersion = this.IniParam.SerVersion,
                SysPath = this.IniParam.SysPath,
                KCloudKey=this.IniParam.KCloudKey,
                OrgID=this.IniParam.OrgID,
                PID=this.IniParam.PID,
                NetID=this.IniParam.NetID,
                DicInfo = this.IniParam.DicInfo
            };
            ((IBaseController)objs).InitiaSetting(iniParam);
            return objs;
        }

        /// <summary>
        /// 执行操作按钮事件动作调用
        /// </summary>
        /// <param name="typeName">类型名称</param>
        /// <returns></returns>
        public void InvokeOpButtonAction(string typeName,
            out bool refreshList, out bool showMsg, out string msg)
        {
            // Runs on a fresh instance, not the started one; the three out values come straight
            // from the controller.
            IBaseController controlObj = (IBaseController)GetInvokeObj(GetInvokeType(typeName));
            controlObj.DoAppOpButtonAction(out refreshList, out showMsg, out msg);
        }

        /// <summary>
        /// 公有微服务，appauth自定义调用
        /// </summary>
        /// <returns></returns>
        public ResponseJSon InvokeGet(string typeName)
        {
            Type tempType = GetInvokeType(typeName);
            // Unlike GetInvokeObj, this instance is created without InitiaSetting, so Get runs on
            // a controller that has not received the application settings.
            object objs = Activator.CreateInstance(tempType);
            return ((IBaseController)objs).Get();
        }

        /// <summary>
        /// 根据params参数动态执行程序集中的操作方法
        /// </summary>
        /// <param name="param">调用服务的参数</param>
        /// <param name="isEncrypt">是否加密</param>
        /// <param name="desKey">加密的秘钥</param>
        /// <returns></returns>
        public string InvokeMethod(InvokeAPIParam param, bool isEncrypt, string desKey)
        {
            Type tempType = GetInvokeType(param.TypeName);
            object objs = GetInvokeObj(tempType);
            //调用对象方法之前的处理
            string _exceptionMsg = ((IBaseController)objs).DoBeforeBiz(param);
            // DoBeforeBiz receives the full InvokeAPIParam; any non-empty string it returns is
            // sent back to the caller as the whole reply and the action is not run.
            if (_exceptionMsg.Length > 0)
            {
                return _exceptionMsg;
            }

            // The action is found by name, ignoring case, among public instance methods. It is
            // invoked with no arguments, so actions must be parameterless, and a name with several
            // public overloads makes GetMethod throw AmbiguousMatchException.
            MethodInfo mainMethod = tempType.GetMethod(param.ActionName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (mainMethod == null)
            {
                FileOperatorDAL.WriteManageLog("请求接口：【" + param.TypeName + "." + param.ActionName + "】mainMethod为空！");
                return ReturnErr("请求出错：【" + param.TypeName + "." + param.ActionName + "】接口找不到！");
            }
            if (objs == null)
            {
                FileOperatorDAL.WriteManageLog("请求接口：【" + param.TypeName + "." + param.ActionName + "】controlObj为空！");
                return ReturnErr("请求出错：【" + param.TypeName + "】对象为空！");
            }
            //执行业务过程
            return InvokeBizAction(objs, mainMethod, isEncrypt, desKey);
        }

        /// <summary>
        /// 返回错误信息（微服务层的）
        /// </summary>
        /// <param name="errMsg">错误消息</param>
        /// <returns></returns>
        private string ReturnErr(string errMsg)
        {
            // Errors raised here use Result "201" and are serialized to JSON, so they travel the
            // same way as business replies.
            ResponseJSon resJ = new ResponseJSon()
            {
                Result = "201",
                ErrMsg = errMsg
            };
            return JsonConvert.SerializeObject(resJ);
        }

        /// <summary>
        /// 执行业务调用过程
        /// </summary>
        /// <param name="controlObj">对象</param>
        /// <param name="mainMethod">方法</param>
        /// <param name="isEncrypt">是否加密</param>
        /// <param name="desKey">秘钥</param>
        /// <returns></returns>
        private string InvokeBizAction(object controlObj, MethodInfo mainMethod, bool isEncrypt, string desKey)
        {
            try
            {
                // A null result becomes a "201" error; otherwise the result is serialized with
                // Json.NET and, when isEncrypt is set, passed through DataDES.DesEncrypt with
                // desKey.
                object resultData = mainMethod.Invoke(controlObj, null);
                if (resultData == null)
                {
                    return ReturnErr("业务端返回值为Null！");
                }
                if (isEncrypt)
                {
                    return DataDES.DesEncrypt(desKey, JsonConvert.SerializeObject(resultData));
                }
                else
                {
                    return JsonConvert.SerializeObject(resultData);
                }
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions from the invoked action in
                // TargetInvocationException, so the inner exception holds the real error; either
                // way a new Exception carries message, stack trace and source as text only.
                if (ex.InnerException != null)
                {
                    throw new Exception("DealRequest--Message:\r\n" + ex.InnerException.Message
                        + "\r\nStackTrace:\r\n" + ex.InnerException.StackTrace
                        + "\r\n Source:\r\n" + ex.InnerException.Source);
                }
                else
                {
                    throw new Exception("DealRequest--Message:\r\n" + ex.Message
                       + "\r\nStackTrace:\r\n" + ex.StackTrace
                       + "\r\n Source:\r\n" + ex.Source);
                }
            }
        }

        #region IDispose成员的实现
        public void Dispose()
        {
            dispose(true);
        }

        private void dispose(bool disposing)
        {
            // Clears the assembly reference, forces a full collection, waits for finalizers, then
            // collects generation 0 again.
            if (disposing)
            {
                m_assembly = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect(0);
            }
        }
        #endregion

        #region 成员变量声明：
        /// <summary>
        /// 需要调用的对象集合
        /// 说明：key：类型名 RPT000006ReportForm Value：对象
        /// 之所以用IBaseController类型，是为了将BaseController中方法暴露出来
        /// </summary>
        private Dictionary<string, IBaseController> m_invokeObjsDic = new Dictionary<string, IBaseController>();
        /// <summary>
        /// 要调用的类型集合Key：类型名称（string）Value：类型对象（Type）
        /// </summary>
        private Dictionary<string, Type> m_invokeTypesDic = new Dictionary<string, Type>();

        /// <summary>
        /// 派生自BaseController集合
        /// </summary>
        private List<Type> m_typeList = null;
        /// <summary>
        /// 应用程序集(通过反射动态加载)，此程序集不能被释放！
        /// </summary>
        private System.Reflection.Assembly m_assembly = null;
        #endregion

    }
}
