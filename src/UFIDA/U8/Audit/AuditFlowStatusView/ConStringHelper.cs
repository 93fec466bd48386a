/*
 * Splits a SqlClient-style or OLE DB-style connection string into its parts and builds them back
 * as ODBC or OLE DB strings. Parse, Reset and the property setters all write the same private
 * fields. The builder properties read those fields on each get, so a setter called after Parse
 * changes what they return. A part that is empty or null is left out of every built string.
 */
using System;
using System.Text;

namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// 连接串帮助类：把 SqlClient 或 OLEDB 形式的连接串拆成各部分，再按 ODBC、OLEDB 形式拼回。
    /// </summary>
    public class ConStringHelper : IConStringHelper
    {
        /// <summary>
        /// Used only when Provider is empty, so an explicit Provider entry always wins.
        /// </summary>
        private const string DefaultProvider = "SQLOLEDB";

        /// <summary>
        /// Every part starts as "", never null, so the builders and Parse's callers can compare
        /// with "" directly.
        /// </summary>
        private string _uid = "";
        private string _passWord = "";
        private string _catalog = "";
        private string _provider = "";
        private string _dataSource = "";
        private string _timeout = "";
        private string _currentLanguage = "";
        /// <summary>
        /// Set only when Parse fails, and cleared by Reset, which also runs at the start of every
        /// Parse; it has no public setter.
        /// </summary>
        private string _lastError = "";

        public string UID { set { _uid = value; } get { return _uid; } }
        public string PassWord { set { _passWord = value; } get { return _passWord; } }
        public string Catalog { set { _catalog = value; } get { return _catalog; } }
        public string Provider { set { _provider = value; } get { return _provider; } }
        public string DataSource { set { _dataSource = value; } get { return _dataSource; } }
        public string Timeout { set { _timeout = value; } get { return _timeout; } }
        public string CurrentLanguage { set { _currentLanguage = value; } get { return _currentLanguage; } }
        public string LastError { get { return _lastError; } }

        public string ODBCString
        {
            get
            {
                // Carries only the server, user, password and database; provider, timeout and
                // language are dropped. For example, DataSource "srv", UID "sa" and Catalog "db"
                // give "DRIVER={SQL Server};SERVER=srv;UID=sa;DATABASE=db".
                StringBuilder sb = new StringBuilder("DRIVER={SQL Server}");
                Append(sb, "SERVER", _dataSource);
                Append(sb, "UID", _uid);
                Append(sb, "PWD", _passWord);
                Append(sb, "DATABASE", _catalog);
                return sb.ToString();
            }
        }

        /// <summary>
        /// 没有指定 Provider 时使用 SQLOLEDB
        /// </summary>
        public string OleDBString
        {
            // With no parts set at all, this still returns "Provider=SQLOLEDB;".
            get { return "Provider=" + (_provider == "" ? DefaultProvider : _provider) + ";" + OleDBString2; }
        }

        public string OleDBString2
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                Append(sb, "Data Source", _dataSource);
                Append(sb, "User ID", _uid);
                Append(sb, "Password", _passWord);
                Append(sb, "Initial Catalog", _catalog);
                Append(sb, "Connect Timeout", _timeout);
                Append(sb, "Current Language", _currentLanguage);
                // Append writes ';' before each entry, so only the leading one needs trimming:
                // "srv" and "sa" give "Data Source=srv;User ID=sa".
                return sb.ToString().TrimStart(';');
            }
        }

        /// <summary>
        /// 解析 key=value;... 形式的连接串，关键字不区分大小写，不认识的关键字忽略
        /// </summary>
        public bool Parse(string strCon)
        {
            // Clears the parts left by an earlier Parse, so keys missing from this string come out
            // empty.
            Reset();
            if (strCon == null || strCon.Trim() == "")
            {
                _lastError = "The connection string is empty.";
                return false;
            }
            foreach (string entry in strCon.Split(';'))
            {
                // Skips the empty pieces that a trailing ";" or ";;" leaves.
                if (entry.Trim() == "")
                {
                    continue;
                }
                int pos = entry.IndexOf('=');
                if (pos < 0)
                {
                    // Discards the parts already read, so a failed Parse never leaves a
                    // half-filled helper.
                    Reset();
                    _lastError = "The entry '" + entry.Trim() + "' has no '='.";
                    return false;
                }
                // The key ends at the first '=', so a value that contains '=', such as the
                // password "a=b", is kept whole.
                string value = entry.Substring(pos + 1).Trim();
                // Aliases share one field and the last entry wins, so "Server=a;Data Source=b"
                // gives DataSource "b".
                switch (entry.Substring(0, pos).Trim().ToLowerInvariant())
                {
                    case "provider": _provider = value; break;
                    case "data source":
                    case "server": _dataSource = value; break;
                    case "user id":
                    case "uid": _uid = value; break;
                    case "password":
                    case "pwd": _passWord = value; break;
                    case "initial catalog":
                    case "database": _catalog = value; break;
                    case "connect timeout":
                    case "timeout": _timeout = value; break;
                    case "current language": _currentLanguage = value; break;
                }
            }
            // Also returns true when no key is recognised: "foo=bar" gives true with every part
            // empty.
            return true;
        }

        public void Reset()
        {
            _uid = "";
            _passWord = "";
            _catalog = "";
            _provider = "";
            _dataSource = "";
            _timeout = "";
            _currentLanguage = "";
            _lastError = "";
        }

        private static void Append(StringBuilder sb, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                sb.Append(';').Append(key).Append('=').Append(value);
            }
        }
    }
}
