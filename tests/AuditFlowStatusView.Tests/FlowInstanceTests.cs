/*
 * Checks FlowInstance's lookups of instances, versions, tasks and audit opinions against rows
 * inserted through SqlServerFixture and the AddTask helper. Each test keys its rows by new GUIDs
 * or by user ids that carry one, so rows left in the shared database by other tests don't change
 * the counts. The instance methods take no connection string and rely on the constructor's SignIn,
 * while the static methods are given one directly. The last test pins down what each method
 * returns for unknown ids, a null connection string and a server that can't be reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UFIDA.U8.Audit.AuditFlowStatusView;
using Xunit;

namespace AuditFlowStatusView.Tests
{
    [Collection("SqlServer")]
    public class FlowInstanceTests
    {
        private readonly SqlServerFixture _db;

        public FlowInstanceTests(SqlServerFixture db)
        {
            _db = db;
            _db.SignIn();
        }

        [Fact]
        public void InstanceLookupsGoThroughTheInstanceManager()
        {
            Guid pdid = Guid.NewGuid(), wkid = Guid.NewGuid(), piid = Guid.NewGuid();
            // AddRelease's fourth and fifth arguments are the version and the design version. Both
            // instances point at this definition, so both related-instance queries must count 2.
            _db.AddRelease("Table_WorkFlowRelease", pdid, wkid, 1, 1, "model");
            _db.AddInstance(piid, pdid, 1, "demo", 1);
            _db.AddInstance(Guid.NewGuid(), pdid, 1, "demo", 2);
            FlowInstance flow = new FlowInstance();

            Assert.Equal(pdid.ToString(), flow.GetPDIDFromPIID(piid.ToString()));
            // The workflow id is passed in upper case, so the lookup must match it whatever its
            // case.
            Assert.Equal(pdid.ToString(), flow.GetPDIDFromWKID("001", "2026", wkid.ToString().ToUpper()));
            Assert.Equal(2, flow.GetAllRelateInstances("appsrv", "001", "2026", wkid.ToString()).Tables[0].Rows.Count);
            Assert.Equal(2, flow.GetAllRelateInstances("appsrv", piid.ToString()).Tables[0].Rows.Count);
            // "appsrv" is the AppServer value LoginInfoTests.NewLogin puts into its logins.
            Assert.Equal("appsrv", flow.GetEngineServerName());
        }

        [Fact]
        public void InstanceAndVersionQueriesReadCurrentAndHistoryReleases()
        {
            Guid pdid = Guid.NewGuid(), wkid = Guid.NewGuid(), piid = Guid.NewGuid();
            _db.AddRelease("Table_WorkFlowRelease", pdid, wkid, 2, 5, "model");
            // The current release has version 2 and design version 5, and the history release has
            // version 1 and design version 4, so GetDesignVersionFromVersion must search both
            // tables by version.
            _db.AddRelease("Table_WorkFlowReleaseHistory", pdid, wkid, 1, 4, "model");
            _db.AddInstance(piid, pdid, 1, "Zhang", 3);
            string conn = _db.ConnString;

            string account = "", year = "", modelId = "";
            // The two ReadInstanceInfo overloads differ only in their ref types: three strings
            // receive account, year and model id, and two strings with an int receive start time,
            // starter and flag.
            FlowInstance.ReadInstanceInfo(conn, piid.ToString(), ref account, ref year, ref modelId);
            string startTime = "", starter = "";
            int flag = 0;
            FlowInstance.ReadInstanceInfo(conn, piid.ToString(), ref startTime, ref starter, ref flag);

            Assert.Equal(new[] { "001", "2026", wkid.ToString() }, new[] { account, year, modelId });
            // The start time comes back as text, so it is parsed before being compared with the
            // fixed time AddInstance stores.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), DateTime.Parse(startTime));
            Assert.Equal("Zhang", starter);
            Assert.Equal(3, flag);
            Assert.Equal(1, FlowInstance.GetVersionFromPIID(conn, piid.ToString()));
            Assert.Equal(2, FlowInstance.GetVersionFromPDID(conn, pdid.ToString()));
            Assert.Equal(4, FlowInstance.GetDesignVersionFromVersion(conn, pdid.ToString(), "1"));
            Assert.Equal(5, FlowInstance.GetDesignVersionFromVersion(conn, pdid.ToString(), "2"));
            Assert.Equal("Audit 5", FlowInstance.GetDesignNameFromPDID(conn, pdid.ToString()));
            Assert.Equal(3, FlowInstance.GetFlagcodeFromPIID(conn, piid.ToString()));
        }

        [Fact]
        public void PeopleAndTaskQueries()
        {
            string piid = Guid.NewGuid().ToString(), activity = Guid.NewGuid().ToString(), conn = _db.ConnString;
            // Appending the instance id keeps these person ids unique in the shared hr_hi_person
            // table.
            string li = "li" + piid, wang = "wang" + piid, nameless = "none" + piid;
            // The middle person has a NULL name, so GetUserName must skip it and join only the two
            // real names with a comma.
            _db.Execute("insert into hr_hi_person (cpsn_num,cpsn_name) values (@p0,'Li'),(@p1,NULL),(@p2,'Wang')", li, nameless, wang);
            Guid done = Guid.NewGuid();
            // A finished task (state 2) by li, reassigned from wang; AddTask stores the
            // reassigning user in ExtendField5.
            AddTask(done, li, piid, activity, 2, "Agree", wang);
            AddTask(Guid.NewGuid(), wang, piid, activity, 0, null, null);
            AddTask(Guid.NewGuid(), li, piid, activity, 1, null, null);
            _db.Execute("insert into WFAudit (InstanceId,ActivatyID,TaskId,[action],FromUserId,FromUserName,OperatorId,OperatorName,Opinion) values (@p0,@p1,@p2,1,@p3,'Wang',@p4,'Li','Agreed')",
                new Guid(piid), new Guid(activity), done, wang, li);

            Assert.Equal("Li,Wang", FlowInstance.GetUserName(new ArrayList { li, nameless, wang }, conn));

            // State argument 0 is expected to return the finished and the open task, with cState
            // "2" then "0", and to leave out the state 1 task, which argument 1 returns on its
            // own.
            List<Hashtable> openOrDone = FlowInstance.GetTaskInfoFromPIID(piid, activity, 0, conn, "001", "2026");
            Assert.Equal(new[] { "2", "0" }, openOrDone.ConvertAll(t => (string)t["cState"]));
            Hashtable finished = openOrDone[0];
            Assert.Equal(new object[] { li, "Li", "Agree", wang }, new[] { finished["UserID"], finished["UserName"], finished["ActionCode"], finished["ReAssignUser"] });
            Assert.Equal(new DateTime(2026, 12, 2, 10, 0, 0), finished["CreateTime"]);
            // An open task has no end time and reports DateTime.MinValue rather than null.
            Assert.Equal(DateTime.MinValue, openOrDone[1]["EndTime"]);
            Assert.Equal("1", (string)Assert.Single(FlowInstance.GetTaskInfoFromPIID(piid, activity, 1, conn, "001", "2026"))["cState"]);

            Assert.Equal(wang, Assert.Single(FlowInstance.GetTaskReAssignFromPIID(piid, activity, 1, conn, "001", "2026"))["FromUserId"]);
            Assert.Equal("Agreed", FlowInstance.GetLastExcutedOpinion(piid, activity, conn, li, "001", "2026"));
            // At a second activity Li finished two tasks, the later one stored last; Wang gave no opinion.
            string next = Guid.NewGuid().ToString();
            Guid earlier = Guid.NewGuid(), later = Guid.NewGuid(), silent = Guid.NewGuid();
            AddTask(earlier, li, piid, next, 2, null, null);
            AddTask(later, li, piid, next, 2, null, null);
            AddTask(silent, wang, piid, next, 2, null, null);
            // Setting the later task's end time an hour past the others makes it the latest by end
            // time as well as by insertion order.
            _db.Execute("update table_task set cEndTime=@p1 where cTK_ID=@p0", later, new DateTime(2026, 12, 2, 12, 0, 0));
            _db.Execute("insert into WFAudit (InstanceId,ActivatyID,TaskId,OperatorId,Opinion) values (@p0,@p1,@p2,@p5,'Earlier'),(@p0,@p1,@p3,@p5,'Later'),(@p0,@p1,@p4,@p6,NULL)",
                new Guid(piid), new Guid(next), earlier, later, silent, li, wang);
            Assert.Equal("Later", FlowInstance.GetLastExcutedOpinion(piid, next, conn, li, "001", "2026"));
            // wang's only audit row has a NULL opinion, which must come back as an empty string,
            // not as the null returned for a missing connection string.
            Assert.Equal("", FlowInstance.GetLastExcutedOpinion(piid, next, conn, wang, "001", "2026"));
            // At the first activity only li has an audit row, so there is exactly one actual
            // performer.
            Assert.Equal(li, Assert.Single(FlowInstance.GetActivityActualPerformerFromPIID(piid, activity, conn, "001", "2026"))["OperatorId"]);
        }

        [Fact]
        public void UnknownInstanceBadArgumentsAndSqlErrors()
        {
            string unknown = Guid.NewGuid().ToString();
            // Sentinel values show that, for an unknown instance, both ReadInstanceInfo overloads
            // leave every ref argument as it was.
            string startTime = "before", starter = "before";
            int flag = -1;
            FlowInstance.ReadInstanceInfo(_db.ConnString, unknown, ref startTime, ref starter, ref flag);
            string account = "before", year = "before", modelId = "before";
            FlowInstance.ReadInstanceInfo(_db.ConnString, unknown, ref account, ref year, ref modelId);

            Assert.Equal(new object[] { "before", "before", -1, "before", "before", "before" }, new object[] { startTime, starter, flag, account, year, modelId });
            Assert.Equal("", new FlowInstance().GetPDIDFromPIID(unknown));
            Assert.Equal(0, FlowInstance.GetVersionFromPIID(_db.ConnString, unknown));
            // With an unknown instance and an empty account, the task list is null rather than
            // empty.
            Assert.Null(FlowInstance.GetTaskInfoFromPIID(unknown, unknown, 0, _db.ConnString, "", "2026"));
            Assert.Null(FlowInstance.GetLastExcutedOpinion(unknown, unknown, null, "u", "001", "2026"));

            string unreachable = "Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=1";
            // A failed connection (one-second timeout) must yield flag 0 and, below, an empty
            // non-null performer list, not an exception.
            Assert.Equal(0, FlowInstance.GetFlagcodeFromPIID(unreachable, unknown));
            Assert.Empty(FlowInstance.GetActivityActualPerformerFromPIID(unknown, unknown, unreachable, "001", "2026"));
        }

        /// <summary>
        /// Inserts one table_task row. Only state 2 gets an end time, one hour after the fixed
        /// create time, and reassignedFrom goes into ExtendField5, which the task query reports as
        /// ReAssignUser.
        /// </summary>
        private void AddTask(Guid id, string user, string piid, string activity, byte state, string action, string reassignedFrom)
        {
            _db.Execute("insert into table_task (cTK_ID,cUserID,cProcInstID,cActivityInstID,cCreateTime,cEndTime,ActionCode,ExtendField5,cTK_State) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)",
                id, user, new Guid(piid), new Guid(activity), new DateTime(2026, 12, 2, 10, 0, 0), state == 2 ? (object)new DateTime(2026, 12, 2, 11, 0, 0) : null, action, reassignedFrom, state);
        }
    }
}
