// Stand-in for the sign-in library: the login object the portal hands to its views and the
// user data it holds. Plain: whoever signs in fills it in; no sign-in service is rebuilt.
using System.Collections;
using SelsaRo.U8.Framework.LoginContext;

namespace SelsaRo.U8.Framework.Login.UI
{
    public interface _clsLogin
    {
        UserData GetLoginInfo();
        string dataSource { get; }
    }

    /// <summary>A signed-in login.</summary>
    public class clsLogin : _clsLogin
    {
        public UserData UserData = new UserData();
        public string dataSource { get; set; }
        public UserData GetLoginInfo() { return UserData; }
    }
}

namespace SelsaRo.U8.Framework.LoginContext
{
    /// <summary>Who signed in, to which account and year, and the connection strings of that account.</summary>
    public class UserData
    {
        public string AccID = "";
        public string iYear = "";
        public string UserId = "";
        public string AppServer = "";
        public string ConnString = "";
        public Hashtable SecondConnString = new Hashtable();
    }
}
