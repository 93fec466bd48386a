/*
 * Holds one process-wide set of login details: the user, account and year, the server names, and
 * the SqlClient connection strings for the application, account and workflow databases. The data
 * goes in through one of the setLoginInfo overloads. Two of them read the UserData that a U8 login
 * object returns, and the third takes plain strings. The static get methods read it back out.
 * Every static member first creates the shared _instance if it is missing, so they can be called
 * in any order, and before login they return the constructor's defaults. Connection strings are
 * stored with any PROVIDER clause removed, and the getters that want OLE DB put a SQLOLEDB
 * provider back in front.
 */
using System;
using System.Windows.Forms;
using UFIDA.U8.Workflow.Common;

namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// 登陆信息类
    ///		各处理类从此类读取登陆信息
    /// </summary>
    public class LoginInfo
    {
        #region variables
        /// <summary>
        /// The constructor starts every string field as non-null (empty, or today's date for
        /// _loginTime), and each property turns a stored null into string.Empty.
        /// </summary>
        private string _loginId;
        private string _appConstring;   //应用数据库链接串
        private string _wfConstring;
        /// <summary>
        /// Backs AccountConstring; the login-object overloads fill it from the same ud.ConnString
        /// as _wfConstring.
        /// </summary>
        private string _billConstring;
        private string _engineHost;
        private string _loginTime;
        private string _MOMServer;
        private string _appServer;
        private string _accID;
        private string _year;
        /// <summary>
        /// These three have no property or setter; they are only filled by parsing the workflow
        /// connection string inside setLoginInfo.
        /// </summary>
        private string DBServerName;
        private string DBuserID;
        private string DBPassword;

        /// <summary>
        /// Set by both login-object overloads; getU8Login returns it, and it stays null until one
        /// of them runs.
        /// </summary>
        private SelsaRo.U8.Framework.Login.UI.clsLogin u8Login;
        /// <summary>
        /// Only the _clsLogin overload of setLoginInfo sets this, so the clsLogin overload leaves
        /// any earlier value in place.
        /// </summary>
        private SelsaRo.U8.Framework.Login.UI._clsLogin _u8Login;

        /// <summary>
        /// UserData from the last GetLoginInfo call; every connection string and id that the
        /// login-object overloads store is read from it.
        /// </summary>
        private SelsaRo.U8.Framework.LoginContext.UserData ud;

        private string _datasource;
        #endregion
        #region property

        /// <summary>
        /// Filled from the login object's dataSource, and only after a successful login-object
        /// setLoginInfo; the plain-string overload leaves it as it is.
        /// </summary>
        public string DataSource
        {
            get
            {
                if (this._datasource != null)
                {
                    return this._datasource;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._datasource = value;
            }

        }
        /// <summary>
        /// 获取或设置登陆机器应用服务器的名称
        /// </summary>
        public string AppServer
        {
            get
            {
                if (this._appServer != null)
                {
                    return this._appServer;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._appServer = value;
            }
        }
        /// <summary>
        /// 获取或设置登陆者ID
        /// </summary>
        public string LoginId
        {
            get
            {
                if (this._loginId != null)
                {
                    return this._loginId;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._loginId = value;
            }
        }
        /// <summary>
        /// 获取登陆机器应用服务器的名称
        /// </summary>
        public static string getAppServer()
        {
            // Every static accessor repeats this lazy creation, so a call before any login gets
            // the constructor's defaults rather than a NullReferenceException.
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            // Reads the field directly, not the property, so it returns null if the plain-string
            // setLoginInfo stored a null appServer.
            return _instance._appServer;
        }

        /// <summary>
        /// 获取应用数据库链接串 类型：SqlClient.SqlConnection
        /// </summary>
        public static string getAppConstring()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance.AppConString;
        }

        /// <summary>
        /// 获取应用数据库链接串
        /// </summary>
        /// <returns></returns>
        public static string getAppOleConString()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            // Adds an OLE DB provider to the SqlClient string, e.g. "Data Source=s" becomes
            // "Provider=SQLOLEDB; Data Source=s".
            return GetOLEConnctionStr(_instance.AppConString);
        }


        /// <summary>
        /// 获取账套数据库链接串 类型：SqlClient.SqlConnection
        /// </summary>
        public static string getAccountConstring()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            // Goes through the property, so a null field comes back as string.Empty.
            return _instance.AccountConstring;
        }

        /// <summary>
        /// 获取Masterframe数据库链接串 类型：SqlClient.SqlConnection
        /// </summary>
        public static string getWFConString()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            // Holds the string from ud.ConnString after any PROVIDER clause is removed, or the raw
            // wfConstring given to the plain-string overload.
            return _instance.WFConString;

        }

        public static SelsaRo.U8.Framework.Login.UI.clsLogin getU8Login()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance.u8Login;

        }

        /// <summary>
        /// 获取Masterframe数据库链接串 类型：OleDb.OleDbConnection
        /// </summary>
        public static string getWFOleConString()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return GetOLEConnctionStr(_instance.WFConString);
        }

        /// <summary>
        /// 获取数据库服务器名称
        /// </summary>
        public static string getDBServerName()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            // Empty until some setLoginInfo overload has parsed a workflow connection string; the
            // same holds for getDBuserID and getDBPassword.
            return _instance.DBServerName;
        }

        /// <summary>
        /// 获取数据库用户ID
        /// </summary>
        public static string getDBuserID()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance.DBuserID;
        }

        /// <summary>
        /// 获取数据库密码
        /// </summary>
        public static string getDBPassword()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance.DBPassword;
        }

        /// <summary>
        /// 获取MOM服务所在机器名称
        /// </summary>
        public static string getMOMServer()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance._MOMServer;
        }

        /// <summary>
        /// 设置MOM服务所在机器名称
        /// </summary>
        public static void setMOMServer(string MomName)
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }
            // Goes through the MOMServer property, so a later setLoginInfo call overwrites this
            // value.
            _instance.MOMServer = MomName;
        }

        /// <summary>
        /// 获取Account所在机器帐套ID
        /// </summary>
        public static string getAccID()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            // Direct field read, like getYear below, so a null passed to the plain-string overload
            // is returned as null.
            return _instance._accID;
        }

        /// <summary>
        ///获取Account所在机器帐套年度
        /// </summary>
        public static string getYear()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance._year;
        }

        public static string getDataSource()
        {
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }
            return _instance.DataSource;
        }



        /// <summary>
        /// Holds the account database SqlClient string; it is backed by _billConstring.
        /// </summary>
        public string AccountConstring
        {
            get
            {
                if (this._billConstring != null)
                {
                    return this._billConstring;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._billConstring = value;
            }

        }
        /// <summary>
        /// 获取或设置应用数据库链接串
        /// </summary>
        public string AppConString
        {
            get
            {
                if (this._appConstring != null)
                {
                    return this._appConstring;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._appConstring = value;
            }

        }

        /// <summary>
        /// 获取或设置Masterframe数据库链接串
        /// </summary>
        public string WFConString
        {
            get
            {
                if (this._wfConstring != null)
                {
                    return this._wfConstring;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._wfConstring = value;
            }

        }
        /// <summary>
        /// 获取或设置后台引擎服务器名称
        /// </summary>
        public string EngineHost
        {
            get
            {
                if (this._engineHost != null)
                {
                    return this._engineHost;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._engineHost = value;
            }

        }
        /// <summary>
        /// 获取或设置登陆时间
        /// </summary>
        public string LoginTime
        {
            // Holds today's date in short form after construction, but a long-form time of day
            // once a login-object overload runs; both strings follow the current culture.
            get
            {
                if (this._loginTime != null)
                {
                    return this._loginTime;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._loginTime = value;
            }

        }
        /// <summary>
        /// 获取或设置 当前登陆者所在机器的MOM名称
        /// </summary>
        public string MOMServer
        {
            get
            {
                if (this._MOMServer != null)
                {
                    return this._MOMServer;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._MOMServer = value;
            }

        }

        /// <summary>
        /// 获取或设置 当前登陆账套ID
        /// </summary>
        public string AccID
        {
            get
            {
                if (this._accID != null)
                {
                    return this._accID;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._accID = value;
            }

        }

        /// <summary>
        /// 获取或设置 当前登陆帐套年度
        /// </summary>
        public string Year
        {
            get
            {
                if (this._year != null)
                {
                    return this._year;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                this._year = value;
            }

        }
        #endregion
        #region method

        /// <summary>
        /// 单实例
        /// </summary>
        public static LoginInfo Instance()
        {
            // Returns the shared object itself, so setting its properties changes what every
            // static getter returns.
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            return _instance;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        protected LoginInfo()
        {
            // The constructor is protected, so outside code reaches the object only through
            // Instance() and the static members.
            _appServer = "";
            _loginId = "";
            try
            {
                _appConstring = "";
                _billConstring = "";
                _wfConstring = "";
                _MOMServer = "";
                DBServerName = "";
                DBuserID = "";
                DBPassword = "";
                _datasource = "";
            }
            catch (System.Exception)
            {
            }
            _engineHost = System.String.Empty;
            // Takes only the date part, so the value never carries a time until a login overload
            // replaces it.
            _loginTime = System.DateTime.Now.Date.ToShortDateString();
            _accID = "";
            _year = "";

        }


        /// <summary>
        /// 设置系统全局登陆类
        /// </summary>
        /// <param name="u8LoginObject"></param>
        /// <returns></returns>
        public static bool setLoginInfo(SelsaRo.U8.Framework.Login.UI._clsLogin u8LoginObject)
        {
            // Fills the shared object from a _clsLogin login object. It returns false when there
            // is no UserData or its AccID is empty, and true once every field is set.
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }
            _instance._u8Login = u8LoginObject;
            // The explicit cast throws InvalidCastException if the object is not a clsLogin, and
            // that happens before any login data is read.
            _instance.u8Login = (SelsaRo.U8.Framework.Login.UI.clsLogin)u8LoginObject;


            _instance.ud = u8LoginObject.GetLoginInfo();

            // An empty AccID means no account is chosen, so the call stops before any field is
            // changed.
            if (_instance.ud != null && _instance.ud.AccID == "")
                return false;
            if (_instance.ud != null)
            {
                string message = "";

                // ConnString is stored as the workflow string and, further down, as the account
                // string too, both with the PROVIDER clause removed.
                _instance.WFConString = GetSQLConnctionStr(_instance.ud.ConnString);
                // This overload takes the MOM server and the engine host straight from
                // ud.AppServer, unlike the clsLogin overload, which asks the workflow database for
                // them.
                _instance.MOMServer = _instance.ud.AppServer;
                if (message != "")
                {
                    return false;
                }

                _instance.EngineHost = _instance.ud.AppServer;
                _instance.LoginTime = System.DateTime.Now.ToLongTimeString();
                _instance.AppServer = _instance.ud.AppServer;
                _instance.LoginId = _instance.ud.UserId;
                // The "DAC" entry must be a string: if it is missing or of another type, "as"
                // gives null and GetSQLConnctionStr throws on it.
                _instance.AppConString = GetSQLConnctionStr(_instance.ud.SecondConnString["DAC"] as string);
                _instance.AccountConstring = GetSQLConnctionStr(_instance.ud.ConnString);
                _instance._accID = _instance.ud.AccID;
                _instance._year = _instance.ud.iYear;
                // ConStringHelper.Parse splits the workflow string, and its DataSource, UID and
                // PassWord then give the three DB fields.
                ConStringHelper _conStrHelper = new ConStringHelper();
                _conStrHelper.Parse(_instance.WFConString);
                _instance.DBServerName = _conStrHelper.DataSource;
                _instance.DBuserID = _conStrHelper.UID;
                _instance.DBPassword = _conStrHelper.PassWord;
                _instance.DataSource = u8LoginObject.dataSource;
                return true;

            }
            return false;

        }


        /// <summary>
        /// 设置系统全局登陆类
        /// </summary>
        /// <param name="u8LoginObject"></param>
        /// <returns></returns>
        public static bool setLoginInfo(SelsaRo.U8.Framework.Login.UI.clsLogin u8LoginObject)
        {
            // Fills the shared object from a clsLogin login object and checks the workflow
            // database as it goes. It returns false when the UserData is missing or has no AccID,
            // when the proxy login fails, or when a lookup reports a message.
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }
            _instance.u8Login = u8LoginObject;
            _instance.ud = u8LoginObject.GetLoginInfo();

            if (_instance.ud != null && _instance.ud.AccID == "")
                return false;
            if (_instance.ud != null)
            {
                string message = "";

                _instance.WFConString = GetSQLConnctionStr(_instance.ud.ConnString);
                // Logs into the workflow database with the converted string; the proxy then
                // supplies the default MOM server and engine host names.
                UFIDA.U8.Workflow.Common.WorkflowDBServerProxy wfProxy =
                    (WorkflowDBServerProxy)
                    WorkflowDBServerProxy.Login(_instance.WFConString, ref message);
                // A false return here leaves the new WFConString stored, and a later false leaves
                // MOMServer or EngineHost set too, so callers see partly updated state.
                if (wfProxy == null)
                {
                    return false;
                }
                // The lookups report errors through message, so any non-empty text counts as
                // failure, even when a name came back.
                _instance.MOMServer = wfProxy.GetDefaultMOMServerName(ref message);
                if (message != "")
                {
                    return false;
                }

                _instance.EngineHost = wfProxy.GetEngineServerName(ref message);
                if (message != "")
                {
                    return false;
                }
                _instance.LoginTime = System.DateTime.Now.ToLongTimeString();
                _instance.AppServer = _instance.ud.AppServer;
                _instance.LoginId = _instance.ud.UserId;
                _instance.AppConString = GetSQLConnctionStr(_instance.ud.SecondConnString["DAC"] as string);
                _instance.AccountConstring = GetSQLConnctionStr(_instance.ud.ConnString);
                _instance._accID = _instance.ud.AccID;
                _instance._year = _instance.ud.iYear;
                ConStringHelper _conStrHelper = new ConStringHelper();
                _conStrHelper.Parse(_instance.WFConString);
                _instance.DBServerName = _conStrHelper.DataSource;
                _instance.DBuserID = _conStrHelper.UID;
                _instance.DBPassword = _conStrHelper.PassWord;
                _instance.DataSource = u8LoginObject.dataSource;
                return true;

            }
            return false;

        }

        // 设置系统全局登陆类
        public static void setLoginInfo(string appServer, string loginid, string appConstring, string wfConstring,
            string accountConstring, string engineHost, string loginTime, string momServer, string accid, string year)
        {
            // Stores the given strings as they are, with no PROVIDER removal, and does not touch
            // u8Login, ud or DataSource. Null arguments become string.Empty through the
            // properties, but not through getAccID or getYear.
            if (_instance == null)
            {
                _instance = new LoginInfo();
            }

            _instance.AppServer = appServer;
            _instance.LoginId = loginid;
            _instance.AppConString = appConstring;
            _instance.WFConString = wfConstring;
            _instance.AccountConstring = accountConstring;
            _instance.EngineHost = engineHost;
            _instance.LoginTime = loginTime;
            _instance.MOMServer = momServer;
            _instance._accID = accid;
            _instance._year = year;

            // Parses the raw wfConstring, so the DB server, user and password always match the
            // workflow string just stored.
            ConStringHelper _conStrHelper = new ConStringHelper();
            _conStrHelper.Parse(wfConstring);
            _instance.DBServerName = _conStrHelper.DataSource;
            _instance.DBuserID = _conStrHelper.UID;
            _instance.DBPassword = _conStrHelper.PassWord;
        }

        /// <summary>
        /// 返回OLEDB链接串
        /// </summary>
        /// <param name="SQLDBConnectionString"></param>
        /// <returns></returns>
        public static string GetOLEConnctionStr(string SQLDBConnectionString)
        {
            // The search is case-sensitive, so only the upper-case PROVIDER token counts as an
            // existing provider; a null argument throws NullReferenceException.
            int pos = SQLDBConnectionString.IndexOf("PROVIDER");
            if (pos >= 0)
            {
                return SQLDBConnectionString;
            }
            // "Data Source=s;UID=u" becomes "Provider=SQLOLEDB; Data Source=s;UID=u".
            return "Provider=SQLOLEDB; " + SQLDBConnectionString;
        }

        /// <summary>
        /// 返回SQL链接串
        /// </summary>
        /// <param name="OleDBConnectionString"></param>
        /// <returns></returns>
        private static string GetSQLConnctionStr(string OleDBConnectionString)
        {
            // Like GetOLEConnctionStr, it looks only for the upper-case PROVIDER token and throws
            // on null.
            int pos = OleDBConnectionString.IndexOf("PROVIDER");
            if (pos < 0)
            {
                //如果没有Provider，那么这个ConnectString肯定是来自SQLDB的。那么直接返回原来的值。
                return OleDBConnectionString;
            }
            // Looks for the semicolon that ends the provider clause, searching from just after its
            // first character.
            int PosIndex = OleDBConnectionString.IndexOf(";", pos + 1);
            if (PosIndex < 0)
            {
                // With no semicolon after it, the provider clause is taken to run to the end, so
                // "Data Source=s;PROVIDER=SQLOLEDB" becomes "Data Source=s;".
                return OleDBConnectionString.Substring(0, pos);
            }
            // Removes the clause together with its semicolon: "PROVIDER=SQLOLEDB;Data Source=s"
            // has pos 0 and PosIndex 17, so "PROVIDER=SQLOLEDB;" is cut out, leaving "Data
            // Source=s". Replace removes every copy of that text, not only the first.
            return OleDBConnectionString.Replace(OleDBConnectionString.Substring(pos, PosIndex - pos + 1), "");
        }
        #endregion

        /// <summary>
        /// The shared object: created lazily by whichever static member runs first, and never
        /// replaced after that.
        /// </summary>
        private static LoginInfo _instance;


    }
}
