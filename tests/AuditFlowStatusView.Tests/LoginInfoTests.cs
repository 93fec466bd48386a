/*
 * Checks how LoginInfo turns a login object, or ten loose strings, into the connection strings,
 * account, year and server names it hands out. It also checks how ConStringHelper splits a
 * connection string into parts and rebuilds its ODBC and OLE DB forms. NewLogin also builds the
 * logins the other test classes use, so its account, year, user and application server are the
 * values their queries expect. LoginInfo keeps its values in static state, so each test sets its
 * own login before reading it back.
 */
using System.Collections;
using SelsaRo.U8.Framework.Login.UI;
using UFIDA.U8.Audit.AuditFlowStatusView;
using Xunit;

namespace AuditFlowStatusView.Tests
{
    public class LoginInfoTests
    {
        /// <summary>
        /// The DAC entry in SecondConnString is what getAppConstring returns once its provider
        /// entry is removed, "Data Source=dac;UID=d".
        /// </summary>
        internal static clsLogin NewLogin(string connString)
        {
            clsLogin login = new clsLogin { dataSource = "demo" };
            login.UserData.AccID = "001";
            login.UserData.iYear = "2026";
            login.UserData.UserId = "demo";
            login.UserData.AppServer = "appsrv";
            login.UserData.ConnString = connString;
            login.UserData.SecondConnString = new Hashtable { { "DAC", "PROVIDER=SQLOLEDB;Data Source=dac;UID=d" } };
            return login;
        }

        [Fact]
        public void SetLoginInfoFromLoginObjectFillsStringsAccountAndServer()
        {
            // The workflow string loses its PROVIDER entry, and the OLE form puts back
            // "Provider=SQLOLEDB" followed by a space before the rest.
            Assert.True(LoginInfo.setLoginInfo((_clsLogin)NewLogin("PROVIDER=SQLOLEDB;Data Source=srv;User ID=sa;Password=pw;Initial Catalog=wf")));

            Assert.Equal("Data Source=srv;User ID=sa;Password=pw;Initial Catalog=wf", LoginInfo.getWFConString());
            Assert.Equal("Provider=SQLOLEDB; Data Source=srv;User ID=sa;Password=pw;Initial Catalog=wf", LoginInfo.getWFOleConString());
            Assert.Equal("Data Source=dac;UID=d", LoginInfo.getAppConstring());
            Assert.Equal("001", LoginInfo.getAccID());
            Assert.Equal("2026", LoginInfo.getYear());
            Assert.Equal("appsrv", LoginInfo.getMOMServer());
            Assert.Equal("srv", LoginInfo.getDBServerName());
            Assert.Equal("sa", LoginInfo.getDBuserID());
            Assert.Equal("pw", LoginInfo.getDBPassword());
            Assert.Equal("demo", LoginInfo.getDataSource());
        }

        [Fact]
        public void SetLoginInfoWithoutAccountKeepsEarlierLogin()
        {
            LoginInfo.setLoginInfo((_clsLogin)NewLogin("Data Source=first;UID=a"));
            clsLogin noAccount = NewLogin("Data Source=second;UID=b");
            noAccount.UserData.AccID = "";

            // An empty account makes setLoginInfo return false and leaves the earlier login's
            // server in place.
            Assert.False(LoginInfo.setLoginInfo((_clsLogin)noAccount));
            Assert.Equal("first", LoginInfo.getDBServerName());
        }

        /// <summary>
        /// A provider entry is removed with its value but the separator before it stays, so "Data
        /// Source=srv;PROVIDER=SQLOLEDB" becomes "Data Source=srv;".
        /// </summary>
        [Theory]
        [InlineData("Data Source=srv;PROVIDER=SQLOLEDB", "Data Source=srv;")]
        [InlineData("Data Source=srv;UID=sa", "Data Source=srv;UID=sa")]
        public void ProviderEntryIsStrippedWhereverItStands(string connString, string expected)
        {
            LoginInfo.setLoginInfo((_clsLogin)NewLogin(connString));

            Assert.Equal(expected, LoginInfo.getWFConString());
        }

        [Fact]
        public void OleConnectionStringKeepsProviderOrGetsSqlOleDb()
        {
            // A string that already names a provider comes back unchanged; otherwise SQLOLEDB is
            // put in front.
            Assert.Equal("PROVIDER=X;Data Source=srv", LoginInfo.GetOLEConnctionStr("PROVIDER=X;Data Source=srv"));
            Assert.Equal("Provider=SQLOLEDB; Data Source=srv", LoginInfo.GetOLEConnctionStr("Data Source=srv"));
        }

        [Fact]
        public void TenArgumentOverloadParsesTheWorkflowString()
        {
            // Server and user are parsed from the fourth argument, while account and MOM server
            // are taken as given.
            LoginInfo.setLoginInfo("app", "u1", "Server=a", "Server=wf;UID=wfuser;PWD=wfpw", "Server=acc", "eng", "t", "mom", "002", "2025");

            Assert.Equal("wf", LoginInfo.getDBServerName());
            Assert.Equal("wfuser", LoginInfo.getDBuserID());
            Assert.Equal("002", LoginInfo.getAccID());
            Assert.Equal("mom", LoginInfo.getMOMServer());
        }
    }

    public class ConStringHelperTests
    {
        [Fact]
        public void ParsesPartsAndBuildsEachForm()
        {
            ConStringHelper helper = new ConStringHelper();

            // Parse must accept the OLE DB-style keys server, uid, PWD, Database and Timeout in
            // any case, with a space after a separator and a trailing semicolon.
            Assert.True(helper.Parse("Provider=SQLOLEDB.1; server=srv;uid=sa;PWD=pw;Database=wf;Timeout=30;Current Language=English;"));

            Assert.Equal("SQLOLEDB.1", helper.Provider);
            Assert.Equal("srv", helper.DataSource);
            Assert.Equal("sa", helper.UID);
            Assert.Equal("pw", helper.PassWord);
            Assert.Equal("wf", helper.Catalog);
            Assert.Equal("DRIVER={SQL Server};SERVER=srv;UID=sa;PWD=pw;DATABASE=wf", helper.ODBCString);
            // OleDBString2 writes each part under its standard key, so Timeout becomes Connect
            // Timeout, and it has no trailing separator.
            Assert.Equal("Data Source=srv;User ID=sa;Password=pw;Initial Catalog=wf;Connect Timeout=30;Current Language=English", helper.OleDBString2);
            Assert.Equal("Provider=SQLOLEDB.1;" + helper.OleDBString2, helper.OleDBString);
            Assert.Equal("", helper.LastError);
        }

        [Fact]
        public void SqlClientFormGetsDefaultProvider()
        {
            ConStringHelper helper = new ConStringHelper();
            helper.Parse("Data Source=srv;User ID=sa");

            // With no provider in the input, OleDBString falls back to Provider=SQLOLEDB.
            Assert.Equal("Provider=SQLOLEDB;Data Source=srv;User ID=sa", helper.OleDBString);
        }

        [Theory]
        [InlineData("")]
        [InlineData("Data Source=srv;garbage")]
        public void UnreadableStringFailsWithLastErrorAndNoParts(string connString)
        {
            ConStringHelper helper = new ConStringHelper();

            Assert.False(helper.Parse(connString));
            Assert.NotEqual("", helper.LastError);
            Assert.Equal("", helper.DataSource);
        }

        [Fact]
        public void ResetEmptiesEveryPart()
        {
            ConStringHelper helper = new ConStringHelper();
            helper.Parse("Provider=P;Data Source=s;UID=u;PWD=p;Database=d;Timeout=1;Current Language=l");

            helper.Reset();

            // After Reset, the ODBC form keeps only its fixed driver entry.
            Assert.Equal("DRIVER={SQL Server}", helper.ODBCString);
            Assert.Equal("", helper.OleDBString2);
            Assert.Equal("", helper.Provider);
        }
    }
}
