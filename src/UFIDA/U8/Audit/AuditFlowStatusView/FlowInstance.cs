/*
 * Reads workflow instance, release and task data from SQL Server tables so an audit-flow status
 * view can show it. A FlowInstance object builds two managers from the current login and forwards
 * instance-list and PDID lookups to them. The static helpers share no state: each opens its own
 * SqlConnection from a connection string passed in, runs one parameterised query, reads either the
 * first row or every row, and closes the connection in finally. Identifier strings such as PIID,
 * PDID and activity IDs are turned into Guid parameters, so they must be Guid text. A caught
 * SqlException is printed or logged, and the method then returns or leaves whatever default or
 * partial values it already held.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using UFIDA.U8.WorkFlow.Admin;
using UFIDA.U8.WorkFlow.Admin.Engine;
using UFIDA.U8.WorkFlow.Admin.ProcessInstance;
using UFIDA.U8.WorkFlow.WorkList.Common;
using UFIDA.U8.Portal;
using System.Resources;
using UFIDA.U8.Audit.BusinessService;
namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    public class FlowInstance
    {
        /// <summary>
        /// The engine manager is used only by GetEngineServerName.
        /// </summary>
        private EngineEnvironmentManager engManager = null;
        /// <summary>
        /// The instance manager serves the instance-list and PDID lookups below. It is built from
        /// the workflow connection string that LoginInfo supplies.
        /// </summary>
        private InstanceManager instanceManager = null;

        public FlowInstance()
        {
            // Both managers are built when the object is created, from whatever login LoginInfo
            // holds at that moment. Later login changes do not reach an existing FlowInstance.
            engManager = new EngineEnvironmentManager(LoginInfo.getU8Login());
            instanceManager = new InstanceManager(LoginInfo.getWFConString());
        }
        #region "继承自上一版"

        public DataSet GetAllRelateInstances(string EngineServerName, string accountID, string year, string processid)
        {
            // The first overload narrows the list by engine server, account, year and process ID.
            return instanceManager.GetAccountInstanceList(EngineServerName, accountID, year, processid);
        }

        public DataSet GetAllRelateInstances(string EngineServerName, string PIID)
        {
            // The second overload narrows the list by engine server and a single process instance
            // ID.
            return instanceManager.GetAccountInstanceList(EngineServerName, PIID);
        }
        #endregion

        //根据WKID取得PDID
        public string GetPDIDFromWKID(string accountID, string year, string WKID)
        {
            // The result comes straight from the instance manager. No caching happens here.
            return instanceManager.GetPDIDFromWKID(accountID, year, WKID);
        }
        //根据PIID取得PDID
        public string GetPDIDFromPIID(string PIID)
        {
            return instanceManager.GetPDIDFromPIID(PIID);
        }
        //根据PIID取得Account Year PDID
        public static void ReadInstanceInfo(string mConnectionString, string PIID, ref string AccountID, ref string Year, ref string ModelID)
        {
            // Two queries run on one open connection. The first reads PDID and Version from the
            // instance's active-flow row. The second uses that pair to find the release record
            // that holds the account, year and model ID.
            string PDID = "";
            int iVersion = 0;
            string SQLString = "select PDID,Version from WF_ActiveFlow Where PIID =@PIID ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(PIID);
                objConn.Open();
                // Only the first row is read, so if several rows share a PIID, one of them is
                // used.
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        PDID = myReader["PDID"].ToString();
                        iVersion = Convert.ToInt32(myReader["Version"]);
                    }
                }
                myReader.Close();
                // An unknown PIID has no PDID to look up; the ref outputs keep the caller's values.
                if (PDID == "")
                {
                    return;
                }

                // The same select list and filter are applied to both the release table and the
                // release-history table, joined by UNION. The instance's version is found
                // whichever table holds its row, and rows that are identical in both tables
                // collapse into one.
                string SelectStr = "select WK_ID,cAcc_Id,cYear from  ";
                string WhereStr = " where PDID=@PDID And Version=@Version ";
                SQLString = SelectStr;
                SQLString += " Table_WorkFlowRelease ";
                SQLString += WhereStr;
                SQLString += " union ";
                SQLString += SelectStr;
                SQLString += " Table_WorkFlowReleaseHistory ";
                SQLString += WhereStr;
                myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PDID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PDID"].Value = new System.Guid(PDID);
                myCommand.Parameters.Add(new SqlParameter("@Version", SqlDbType.Int));
                myCommand.Parameters["@Version"].Value = iVersion;
                // The first reader was closed above, so this second reader can run on the same
                // connection.
                SqlDataReader myReader1 = myCommand.ExecuteReader();
                if (myReader1.HasRows)
                {
                    if (myReader1.Read())
                    {
                        // The three ref outputs are overwritten only when a release row matches.
                        // Otherwise they keep the caller's values.
                        ModelID = myReader1["WK_ID"].ToString();
                        AccountID = myReader1["cAcc_Id"].ToString();
                        Year = myReader1["cYear"].ToString();
                    }
                }
                myReader1.Close();
            }
            catch (SqlException e)
            {
                // A SqlException from either query leaves the outputs as they stood at that point.
                // Only the exception message is printed.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Close in finally also runs after the early return above, so the connection is
                // released on every path out of the try.
                objConn.Close();
            }
        }

        //取得该单据的信息(开始时间,提交人,状态)
        public static void ReadInstanceInfo(string mConnectionString, string PIID, ref string StartTime, ref string StartPerformer, ref int iFlag)
        {
            // This overload takes an int as its last ref parameter, which sets it apart from the
            // account/year/model overload. It reads start time, submitter and flag code from one
            // active-flow row.
            string SQLString = "select StartTime,StartPerformer,FlagCode from WF_ActiveFlow Where PIID =@PIID ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(PIID);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        // StartTime is text from the value's ToString. With no matching row, all
                        // three ref values keep what the caller passed in.
                        StartTime = myReader["StartTime"].ToString();
                        StartPerformer = myReader["StartPerformer"].ToString();
                        iFlag = Convert.ToInt32(myReader["FlagCode"]);
                    }
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                objConn.Close();
            }
        }

        public static int GetVersionFromPDID(string mConnectionString, string PDID)
        {
            // The result stays 0 when no release row exists for the PDID or a SqlException is
            // caught. Callers cannot tell these cases apart from a stored version of 0.
            int iVersion = 0;
            // Only the current release table is queried, not the history table. A PDID found only
            // in history gives 0.
            string SQLString = "select Version from Table_WorkFlowRelease Where PDID =@PDID ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PDID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PDID"].Value = new System.Guid(PDID);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        // Example: a stored Version of 3 is read, turned into the text "3" and
                        // parsed back to 3.
                        iVersion = Convert.ToInt32(myReader["Version"].ToString());
                    }
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                objConn.Close();
            }
            return iVersion;
        }
        //取设计器模板的版本号
        public static int GetDesignVersionFromVersion(string mConnectionString, string PDID, string version)
        {
            // Returns the designer template version for a given PDID and release version, or 0
            // when nothing matches.
            int iVersion = 0;
            string SQLString = "select DesignVersion from Table_WorkFlowRelease Where PDID =@PDID And Version=@Version ";
            // UNION ALL keeps rows from both tables. Only the first row read is used.
            SQLString += " union all select  DesignVersion from Table_WorkFlowReleaseHistory  Where PDID =@PDID And Version=@Version ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PDID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PDID"].Value = new System.Guid(PDID);
                myCommand.Parameters.Add(new SqlParameter("@Version", SqlDbType.Int));
                // The version string is parsed with Convert.ToInt32, so it must be integer text.
                // For example, "2" selects rows with Version 2.
                myCommand.Parameters["@Version"].Value = Convert.ToInt32(version);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        iVersion = Convert.ToInt32(myReader["DesignVersion"].ToString());
                    }
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                objConn.Close();
            }
            return iVersion;
        }

        //取所有版本中工单名称最新的一个作为当前的工单名称（移步到DLL层处理）
        public static string GetDesignNameFromPDID(string mConnectionString, string PDID)
        {
            // An empty string is returned when the PDID has no row in the current release table or
            // a SqlException is caught.
            string strName = "";
            string SQLString = "select WorkflowName from Table_WorkFlowRelease Where PDID =@PDID ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PDID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PDID"].Value = new System.Guid(PDID);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        // Only the first returned row's WorkflowName is used.
                        strName = myReader["WorkflowName"].ToString();
                    }
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                objConn.Close();
            }
            return strName;
        }

        //根据PIID取得版本信息
        public static int GetVersionFromPIID(string mConnectionString, string PIID)
        {
            // The version stored on the running instance's active-flow row is returned, or 0 when
            // there is no row or on error.
            int iVersion = 0;
            string SQLString = "select Version from WF_ActiveFlow Where PIID =@PIID ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(PIID);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        iVersion = Convert.ToInt32(myReader["Version"].ToString());
                    }
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                // Unlike most helpers here, this one reports the failure through LogHelper rather
                // than the console.
                LogHelper.LogError(e);
            }
            finally
            {
                objConn.Close();
            }
            return iVersion;
        }

        //取得该单据的工作状态
        public static int GetFlagcodeFromPIID(string mConnectionString, string PIID)
        {
            // 0 is returned when no row is found or on error.
            int iFlag = 0;
            string SQLString = "select flagcode from WF_ActiveFlow Where PIID =@PIID ";
            SqlConnection objConn = new SqlConnection(mConnectionString);
            try
            {
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(PIID);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        // The flag code is read, turned to text and parsed, so a stored 2 gives 2.
                        iFlag = Convert.ToInt32(myReader["flagcode"].ToString());
                    }
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                // This method also logs a failure through LogHelper.
                LogHelper.LogError(e);
            }
            finally
            {
                objConn.Close();
            }
            return iFlag;
        }

        public static string GetUserName(IList list, string connStr)
        {
            // The IN list is built from numbered parameters rather than from the values
            // themselves. Each list item becomes its own VarChar parameter holding the item's
            // ToString() text.
            string strFilter = "";
            string UserName = string.Empty;
            List<SqlParameter> paras = new List<SqlParameter>();
            foreach (object o in list)
            {
                // Names come from the running parameter count, so three items give @p0, @p1 and
                // @p2.
                string paraName = "@p" + paras.Count;
                strFilter += paraName + ",";
                SqlParameter para = new SqlParameter(paraName, SqlDbType.VarChar);
                para.Value = o.ToString();
                paras.Add(para);
            }
            // This removes the trailing comma. For example, "@p0,@p1," becomes "@p0,@p1", which is
            // placed inside "in ( … )".
            strFilter = strFilter.Substring(0, strFilter.Length - 1);
            if (strFilter == string.Empty)
            {
                throw new Exception();
            }
            string SQLString = " Select cpsn_name as UserName " +
                               " from hr_hi_person " +
                               " where cpsn_num in ( " + strFilter + ")";
            SqlConnection objConn = null;
            try
            {
                objConn = new SqlConnection(connStr);
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.AddRange(paras.ToArray());
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // A NULL name adds nothing, and every other name adds itself plus a comma.
                    // Example: rows "Li", NULL, "Wang" build "Li,Wang,".
                    UserName = UserName + (myReader.IsDBNull(0) ? string.Empty : myReader.GetString(0) + ",");
                }
                if (UserName != string.Empty)
                {
                    // This strips the final comma, so "Li,Wang," becomes "Li,Wang". The names
                    // follow the order the query returns them, which is not tied to the list
                    // order.
                    UserName = UserName.Substring(0, UserName.Length - 1);
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (objConn != null)
                {
                    objConn.Close();
                }
            }
            // Returns a comma-separated name string. It is empty when no row matched or a
            // SqlException was caught.
            return UserName;
        }

        public static List<Hashtable> GetTaskInfoFromPIID(string piid, string activityID, int state, string connStr, string accid, string year)
        {
            // Returns null when any of the string arguments is null or empty. accid and year are
            // checked here, but the query does not use them.
            if (string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(piid) || string.IsNullOrEmpty(activityID) || string.IsNullOrEmpty(accid) || string.IsNullOrEmpty(year))
            {
                return null;
            }
            // The inner join drops tasks whose cUserID has no matching hr_hi_person row. Only
            // tasks at this instance and activity are selected.
            string SQLString = " Select cUserID,cCreateTime,cEndTime,ActionCode,h.cpsn_name as UserName,ExtendField5,cTK_State "+
                               " from table_task as t "+
                               " inner join hr_hi_person as h "+
                               " with(nolock) "+
                               " on t.cuserID=h.cpsn_num "+
                               " where cProcInstID=@PIID And cActivityInstID=@activityID ";
            // A state of 0 selects tasks whose state is '0' or '2'. Any other value filters on
            // that exact state; for example, state 1 gives cTK_State=1.
            if (state != 0)
            {
                SQLString += " And cTK_State=@state";
            }
            else
            {
                SQLString += " And (cTK_State='0' or cTK_State='2')";
            }

            SqlConnection objConn = null;
            List<Hashtable> listTask = new List<Hashtable>();
            try
            {
                objConn = new SqlConnection(connStr);
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(piid);
                myCommand.Parameters.Add(new SqlParameter("@activityID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@activityID"].Value = new System.Guid(activityID);
                // The @state parameter is added under the same condition as its SQL clause, so the
                // text and the parameters always match.
                if (state != 0)
                {
                    myCommand.Parameters.Add(new SqlParameter("@state", SqlDbType.SmallInt));
                    myCommand.Parameters["@state"].Value = state;
                }
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                Hashtable ht = null;
                while (myReader.Read())
                {
                    // Each row gets a fresh Hashtable. Values are read by column position in the
                    // select list, so reordering that list shifts the keys: 0 is cUserID, 4 is
                    // cpsn_name and 5 is ExtendField5.
                    ht = new Hashtable();
                    ht["UserID"] = myReader.IsDBNull(0) ? string.Empty : myReader.GetString(0);
                    ht["UserName"] = myReader.IsDBNull(4) ? string.Empty : myReader.GetString(4);
                    // A NULL create or end time becomes DateTime.MinValue rather than null, so
                    // callers test against that value.
                    ht["CreateTime"] = myReader.IsDBNull(1) ? DateTime.MinValue : myReader.GetDateTime(1);
                    ht["EndTime"] = myReader.IsDBNull(2) ? DateTime.MinValue : myReader.GetDateTime(2);
                    ht["ActionCode"] = myReader.IsDBNull(3) ? string.Empty : myReader.GetString(3);
                    ht["ReAssignUser"] = myReader.IsDBNull(5) ? string.Empty : myReader.GetString(5);
                    // The state column is read as a SqlByte and then turned into text. For
                    // example, a stored 2 becomes "2".
                    ht["cState"] = myReader.IsDBNull(6) ? string.Empty : Convert.ToString(myReader.GetSqlByte(6));
                    listTask.Add(ht);
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (objConn != null)
                {
                    objConn.Close();
                }
            }
            // An empty list means no task matched. Rows read before a caught SqlException stay in
            // the list.
            return listTask;
        }
        public static List<Hashtable> GetTaskReAssignFromPIID(string piid, string activityID, int state, string connStr, string accid, string year)
        {
            // Returns null when any string argument is null or empty. accid and year are checked
            // only for emptiness.
            if (string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(piid) || string.IsNullOrEmpty(activityID) || string.IsNullOrEmpty(accid) || string.IsNullOrEmpty(year))
            {
                return null;
            }
            // The query selects the FromUserId and FromUserName of audit records for this instance
            // and activity whose action equals the given state code. Unlike GetTaskInfoFromPIID,
            // state is always used as an exact filter, so 0 matches only action 0.
            string SQLString = "Select FromUserId,FromUserName from  WFAudit with(nolock) where instanceid=@PIID And ActivatyID=@activityID And [action]=@state ";

            SqlConnection objConn = null;
            List<Hashtable> listTask = new List<Hashtable>();
            try
            {
                objConn = new SqlConnection(connStr);
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(piid);
                myCommand.Parameters.Add(new SqlParameter("@activityID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@activityID"].Value = new System.Guid(activityID);
                myCommand.Parameters.Add(new SqlParameter("@state", SqlDbType.SmallInt));
                myCommand.Parameters["@state"].Value = state;
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                Hashtable ht = null;
                while (myReader.Read())
                {
                    ht = new Hashtable();
                    // Each audit row becomes one Hashtable with the source user's ID and name. A
                    // NULL value becomes an empty string.
                    ht["FromUserId"] = myReader.IsDBNull(0) ? string.Empty : myReader.GetString(0);
                    ht["FromUserName"] = myReader.IsDBNull(1) ? string.Empty : myReader.GetString(1);
                    listTask.Add(ht);
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (objConn != null)
                {
                    objConn.Close();
                }
            }
            // The list is empty, not null, when no audit row matched or a SqlException was caught.
            return listTask;
        }

        public static string GetLastExcutedOpinion(string piid, string activityID, string connStr, string userid, string accid, string year)
        {
            // A null result means invalid arguments, and an empty string means no opinion was
            // found. userid is not part of this emptiness check.
            if (string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(piid) || string.IsNullOrEmpty(activityID) || string.IsNullOrEmpty(accid) || string.IsNullOrEmpty(year))
            {
                return null;
            }
            // The inner query takes the last completed task (state '2') of this user at this
            // activity. The outer query again requires that the opinion's operator is the same
            // user.
            string SQLString = "select top 1 Opinion from WFAudit where TaskId = (select top 1 convert(varchar(50),cTK_ID) from table_task " +
                                    " where cUserID=@userid and cProcInstID =@PIID and cActivityInstID=@activityID and cTK_State ='2' order by cEndTime desc) and  operatorid=@userid";

            SqlConnection objConn = null;
            String Opinion = String.Empty;
            
            try
            {
                objConn = new SqlConnection(connStr);
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(piid);
                myCommand.Parameters.Add(new SqlParameter("@activityID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@activityID"].Value = new System.Guid(activityID);
                // The same @userid parameter serves both the inner task filter and the outer
                // operator filter.
                myCommand.Parameters.Add(new SqlParameter("@userid", SqlDbType.VarChar));
                myCommand.Parameters["@userid"].Value = userid;
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // The loop ends with the value of the last row read, and the query returns at
                    // most one row. A NULL Opinion gives an empty string.
                    Opinion = myReader.IsDBNull(0) ? String.Empty : myReader.GetString(0);
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (objConn != null)
                {
                    objConn.Close();
                }
            }
            // The opinion text is returned, or an empty string if nothing was found.
            return Opinion;
        }

        public static List<Hashtable> GetActivityActualPerformerFromPIID(string piid, string activityID, string connStr, string accid, string year)
        {
            // Returns null when any required string argument is null or empty. accid and year are
            // only checked.
            if (string.IsNullOrEmpty(connStr) || string.IsNullOrEmpty(piid) || string.IsNullOrEmpty(activityID) || string.IsNullOrEmpty(accid) || string.IsNullOrEmpty(year))
            {
                return null;
            }
            // Operators are taken from audit rows whose task, in table_task for the same instance
            // and activity, has state 2. The subquery reuses @PIID and @activityID, so both
            // filters always refer to the same instance and activity.
            string SQLString = " select OperatorId,OperatorName from wfaudit where InstanceId=@PIID and ActivatyId = @activityID \r\n" +
                               "and taskid in ( select ctk_id from table_task where cprocinstid=@PIID \r\n" +
                               " and cactivityinstid = @activityID   and ctk_state = 2)";

            SqlConnection objConn = null;
            List<Hashtable> listTask = new List<Hashtable>();
            try
            {
                objConn = new SqlConnection(connStr);
                SqlCommand myCommand = new SqlCommand(SQLString, objConn);
                myCommand.Parameters.Add(new SqlParameter("@PIID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@PIID"].Value = new System.Guid(piid);
                myCommand.Parameters.Add(new SqlParameter("@activityID", SqlDbType.UniqueIdentifier));
                myCommand.Parameters["@activityID"].Value = new System.Guid(activityID);
                objConn.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                Hashtable ht = null;
                // One Hashtable is added per audit row. An operator with several matching audit
                // rows appears several times, because nothing removes duplicates.
                while (myReader.Read())
                {
                    ht = new Hashtable();
                    ht["OperatorId"] = myReader.IsDBNull(0) ? string.Empty : myReader.GetString(0);
                    ht["OperatorName"] = myReader.IsDBNull(1) ? string.Empty : myReader.GetString(1);
                    listTask.Add(ht);
                }
                myReader.Close();
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (objConn != null)
                {
                    objConn.Close();
                }
            }
            // The list is empty when nothing matched. It holds any rows read before a caught
            // SqlException.
            return listTask;
        }

        public string GetEngineServerName()
        {
            // The default engine server name comes from the engine manager built in the
            // constructor.
            return engManager.GetDefaultEngineServerName();
        }
    }
}
