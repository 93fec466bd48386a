// Stand-in for the workflow libraries: the workflow database proxy, the engine environment and the
// instance manager. The engine server itself is not rebuilt: one engine serves every instance, and
// it runs where the login's application server is. The look-ups are real queries on the workflow
// tables of src/Schema.sql.
using System;
using System.Data;
using System.Data.SqlClient;
using SelsaRo.U8.Framework.Login.UI;

namespace UFIDA.U8.Workflow.Common
{
    public class WorkflowDBServerProxy
    {
        private readonly string _server;

        private WorkflowDBServerProxy(string server) { _server = server; }

        /// <summary>Opens the workflow database once; null, with the reason in message, when it can't be reached.</summary>
        public static WorkflowDBServerProxy Login(string conString, ref string message)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(conString))
                {
                    conn.Open();
                    return new WorkflowDBServerProxy(conn.DataSource);
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return null;
            }
        }

        /// <summary>The message server of a single-machine install runs beside the workflow database.</summary>
        public string GetDefaultMOMServerName(ref string message) { return _server; }

        public string GetEngineServerName(ref string message) { return _server; }
    }
}

namespace UFIDA.U8.WorkFlow.Admin.Engine
{
    public class EngineEnvironmentManager
    {
        private readonly clsLogin _login;

        public EngineEnvironmentManager(clsLogin login) { _login = login; }

        public string GetDefaultEngineServerName() { return _login.GetLoginInfo().AppServer; }
    }
}

namespace UFIDA.U8.WorkFlow.Admin.ProcessInstance
{
    public class InstanceManager
    {
        private const string InstanceColumns = "select PIID,PDID,Version,StartTime,StartPerformer,FlagCode from WF_ActiveFlow ";
        private readonly string _conString;

        public InstanceManager(string wfConString) { _conString = wfConString; }

        /// <summary>The instances of one process design in an account and year.</summary>
        public DataSet GetAccountInstanceList(string engineServerName, string accountID, string year, string processid)
        {
            return Fill(InstanceColumns + "where PDID in (select PDID from Table_WorkFlowRelease where WK_ID=@WK_ID and cAcc_Id=@AccID and cYear=@Year)",
                GuidParameter("@WK_ID", processid), TextParameter("@AccID", accountID), TextParameter("@Year", year));
        }

        /// <summary>The instances of the same process definition as the given instance.</summary>
        public DataSet GetAccountInstanceList(string engineServerName, string PIID)
        {
            return Fill(InstanceColumns + "where PDID in (select PDID from WF_ActiveFlow where PIID=@PIID)", GuidParameter("@PIID", PIID));
        }

        public string GetPDIDFromWKID(string accountID, string year, string WKID)
        {
            return FirstPDID(Fill("select PDID from Table_WorkFlowRelease where WK_ID=@WK_ID and cAcc_Id=@AccID and cYear=@Year",
                GuidParameter("@WK_ID", WKID), TextParameter("@AccID", accountID), TextParameter("@Year", year)));
        }

        public string GetPDIDFromPIID(string PIID)
        {
            return FirstPDID(Fill("select PDID from WF_ActiveFlow where PIID=@PIID", GuidParameter("@PIID", PIID)));
        }

        private static string FirstPDID(DataSet ds)
        {
            DataTable t = ds.Tables[0];
            return t.Rows.Count == 0 ? "" : t.Rows[0]["PDID"].ToString();
        }

        private static SqlParameter GuidParameter(string name, string value)
        {
            return new SqlParameter(name, SqlDbType.UniqueIdentifier) { Value = new Guid(value) };
        }

        private static SqlParameter TextParameter(string name, string value)
        {
            return new SqlParameter(name, SqlDbType.NVarChar, 50) { Value = value };
        }

        private DataSet Fill(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(_conString))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(parameters);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }
    }
}
