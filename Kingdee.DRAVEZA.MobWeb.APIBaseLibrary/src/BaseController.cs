/*
 * Default IBaseController implementation that platform-loaded application controllers derive from
 * and override. InitiaSetting stores the platform's initialization parameters and then calls the
 * InitiaConfig hook; ProductID, AppPath and SerEID read through to those parameters. For each
 * request, DoBeforeBiz fills BizJSon from the JSON business string and supplies the account
 * database through GetDefaultAcctDB when none is given. The remaining lifecycle members do nothing
 * or report success.
 */
using System;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Newtonsoft.Json;

namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    /// <summary>
    /// 应用控制器基类(应用程序集中BaseType名称为BaseController的类型由平台加载)
    /// </summary>
    [Serializable]
    public class BaseController : IBaseController
    {
        /// <summary>
        /// Null until InitiaSetting runs; while it is null, the read-through properties return null
        /// instead of throwing.
        /// </summary>
        private InitiaGLParam _iniParam;
        private BusinessJSon _bizJSon;
        private AppTypeEnum _appOpenType;

        #region 属性
        public InitiaGLParam IniParam
        {
            get { return _iniParam; }
        }

        public string ProductID
        {
            get { return _iniParam == null ? null : _iniParam.ProductID; }
        }

        public string AppPath
        {
            get { return _iniParam == null ? null : _iniParam.AppPath; }
        }

        public string SerEID
        {
            get { return _iniParam == null ? null : _iniParam.SerEID; }
        }

        /// <summary>
        /// 当前请求的业务数据
        /// </summary>
        public BusinessJSon BizJSon
        {
            get { return _bizJSon; }
            set { _bizJSon = value; }
        }

        public AppTypeEnum AppOpenType
        {
            get { return _appOpenType; }
            set { _appOpenType = value; }
        }
        #endregion

        #region 子类可重写
        /// <summary>
        /// 应用自身配置初始化
        /// </summary>
        public virtual bool InitiaConfig(string appPath)
        {
            return true;
        }

        /// <summary>
        /// 默认账套数据库
        /// </summary>
        public virtual string GetDefaultAcctDB()
        {
            return "";
        }
        #endregion

        #region IBaseController
        public virtual ResponseJSon Get()
        {
            return new ResponseJSon() { Result = "200", ErrMsg = "" };
        }

        /// <summary>
        /// 解析业务数据，返回非空串时直接作为调用结果
        /// </summary>
        public virtual string DoBeforeBiz(InvokeAPIParam invoParam)
        {
            try
            {
                // Cleared first so that a failed or empty request never leaves the previous
                // request's business data in place.
                _bizJSon = null;
                if (!string.IsNullOrEmpty(invoParam.BusinessJSonStr))
                {
                    _bizJSon = JsonConvert.DeserializeObject<BusinessJSon>(invoParam.BusinessJSonStr);
                }
                // Covers both an empty input string and JSON text that deserializes to null, such
                // as the literal null, so BizJSon is an object whenever this method returns an
                // empty string.
                if (_bizJSon == null)
                {
                    _bizJSon = new BusinessJSon();
                }
                if (string.IsNullOrEmpty(_bizJSon.AccountDB))
                {
                    _bizJSon.AccountDB = GetDefaultAcctDB();
                }
                return "";
            }
            catch (Exception e)
            {
                // Any exception in the try block becomes a serialized 205 response, including one
                // from an overridden GetDefaultAcctDB or from a null invoParam. After a parse
                // failure _bizJSon stays null.
                return JsonConvert.SerializeObject(new ResponseJSon() { Result = "205", ErrMsg = "业务数据格式不正确：" + e.Message });
            }
        }

        public virtual bool InitiaSetting(InitiaGLParam iniParam)
        {
            // Stored before InitiaConfig runs so that an override can already read IniParam and
            // the derived properties; iniParam must not be null, because AppPath is read from it
            // next.
            _iniParam = iniParam;
            return InitiaConfig(iniParam.AppPath);
        }

        public virtual void InitiaServer()
        {
        }

        public virtual bool BeforeStart(out string msg)
        {
            msg = "";
            return true;
        }

        public virtual void StartApp()
        {
        }

        public virtual void StopApp()
        {
        }

        public virtual void DoAppOpButtonAction(out bool refreshList, out bool showMsg, out string msg)
        {
            refreshList = false;
            showMsg = false;
            msg = "";
        }
        #endregion
    }
}
