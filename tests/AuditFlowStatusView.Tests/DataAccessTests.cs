/*
 * Exercises the data-access layer against the database SqlServerFixture provides: signing in from
 * a login object, loading compressed workflow models into files, and the SqlDB helpers over both
 * SqlClient and the OleDb types reached through the "main" alias. xUnit builds a new instance for
 * each test, so the constructor's SignIn call runs before every test. Rows are keyed by new GUIDs,
 * so tests sharing the one database don't see each other's rows. The Max Pool Size suffixes cut
 * the pool to one connection, so any helper that leaves its connection open makes the next helper
 * fail.
 */
extern alias main;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using persistent;
using UFIDA.U8.Audit.AuditFlowStatusView;
using Xunit;
using OleDbCommand = main::System.Data.OleDb.OleDbCommand;

namespace AuditFlowStatusView.Tests
{
    /// <summary>
    /// Joins the SqlServer collection, so this class shares one fixture and database with the other
    /// test classes and its tests run one after another.
    /// </summary>
    [Collection("SqlServer")]
    public class DataAccessTests
    {
        private readonly SqlServerFixture _db;

        public DataAccessTests(SqlServerFixture db)
        {
            _db = db;
            _db.SignIn();
        }

        [Fact]
        public void SetLoginInfoFromClsLoginAsksTheWorkflowDatabase()
        {
            Assert.True(LoginInfo.setLoginInfo(LoginInfoTests.NewLogin("PROVIDER=SQLOLEDB;" + _db.ConnString)));

            // The expected server is whatever follows "Data Source=" in the fixture string's first
            // entry, so that string must start with it; "Data Source=host,port;User ID=..." gives
            // "host,port".
            string server = _db.ConnString.Split(';')[0].Substring("Data Source=".Length);
            Assert.Equal(server, LoginInfo.getMOMServer());
            Assert.Equal(server, LoginInfo.Instance().EngineHost);
            // A server that can't be reached within the one-second connect timeout must make
            // setLoginInfo return false rather than throw.
            Assert.False(LoginInfo.setLoginInfo(LoginInfoTests.NewLogin("Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=1")));
        }

        [Fact]
        public void XmlPersistentLoadsDesignAndHistoryVersion()
        {
            Guid wkid = Guid.NewGuid(), pdid = Guid.NewGuid();
            string design = SqlServerFixture.NewModel(), history = SqlServerFixture.NewModel();
            // BinaryData holds the model compressed by the fixture, and the file LoadData writes
            // must hold the uncompressed text.
            _db.Execute("insert into Table_WorkFlow (WK_ID,Status,BinaryData) values (@p0,1,@p1)", wkid, SqlServerFixture.Compress(design));
            // The fifth argument is the design version, 7, which the five-argument LoadData call
            // asks for as "7".
            _db.AddRelease("Table_WorkFlowReleaseHistory", pdid, wkid, 1, 7, history);
            XMLPersistent persistent = new XMLPersistent();

            Assert.Equal(design, File.ReadAllText(persistent.LoadData(_db.ConnString, wkid.ToString())));
            Assert.Equal(history, File.ReadAllText(persistent.LoadData(_db.ConnString, "001", "2026", wkid.ToString(), "7")));
            // For an unknown workflow id, the returned value must not name an existing file.
            Assert.False(File.Exists(persistent.LoadData(_db.ConnString, Guid.NewGuid().ToString())));
        }

        [Fact]
        public void ModelWriterWritesDesignCurrentAndHistoryModels()
        {
            Guid wkid = Guid.NewGuid(), pdid = Guid.NewGuid();
            string design = SqlServerFixture.NewModel(), first = SqlServerFixture.NewModel(), second = SqlServerFixture.NewModel(), old = SqlServerFixture.NewModel();
            // Both rows share one workflow id, with status 0 holding the old model and status 1
            // the design; the empty version argument must pick the status 1 row.
            _db.Execute("insert into Table_WorkFlow (WK_ID,Status,BinaryData) values (@p0,0,@p1),(@p0,1,@p2)", wkid, SqlServerFixture.Compress(old), SqlServerFixture.Compress(design));
            // Two current releases have versions 1 and 2: "current" must return the second model,
            // while an instance lookup for version "1" returns the first.
            _db.AddRelease("Table_WorkFlowRelease", pdid, wkid, 1, 1, first);
            _db.AddRelease("Table_WorkFlowRelease", pdid, wkid, 2, 2, second);
            _db.AddRelease("Table_WorkFlowReleaseHistory", pdid, wkid, 0, 9, old);
            ModelWriter writer = new ModelWriter();

            Assert.Equal(design, File.ReadAllText(writer.GetModelFile("001", "2026", wkid.ToString(), "")));
            Assert.Equal(second, File.ReadAllText(writer.GetModelFile("001", "2026", wkid.ToString(), "current")));
            Assert.Equal(old, File.ReadAllText(writer.GetModelFile("001", "2026", wkid.ToString(), "9")));
            Assert.Equal(first, File.ReadAllText(writer.GetInstModelFile(pdid.ToString(), "1")));
            // A version with no release row must throw a plain Exception with exactly this
            // message.
            Assert.Equal("Have no Model File!", Assert.Throws<Exception>(() => writer.GetInstModelFile(pdid.ToString(), "5")).Message);
        }

        [Fact]
        public void SqlDbClientHelpersShareTheOleDbConnectionString()
        {
            // One connection in the pool: a helper that leaves its connection open stops the next.
            SqlDB._ConnectString += ";Max Pool Size=1";
            // One-argument forms use SqlDB._ConnectString; two-argument forms take their own
            // string, given the same one-connection limit.
            SqlDB.ExecNonQuery("create table SqlDBCheck (n int)");
            SqlCommand insert = new SqlCommand("insert into SqlDBCheck (n) values (@n)");
            insert.Parameters.AddWithValue("@n", 7);
            SqlDB.ExecNonQuery(insert);
            SqlDB.ExecNonQuery(_db.ConnString + ";Max Pool Size=1", "insert into SqlDBCheck (n) values (8)");
            SqlDB.ExecNonQuery(_db.ConnString + ";Max Pool Size=1", "insert into SqlDBCheck (n) values (9)");

            // GetDataSet is expected to name its table "t", and its first row must hold 7, the
            // value inserted first.
            Assert.Equal(7, SqlDB.GetDataSet("select n from SqlDBCheck").Tables["t"].Rows[0]["n"]);
            // Disposing the reader hands back the only pooled connection before the next helper
            // opens one.
            using (SqlDataReader reader = SqlDB.GetDataReader("select n from SqlDBCheck"))
            {
                Assert.True(reader.Read());
                Assert.Equal(7, reader.GetInt32(0));
            }
            SqlCommand select = new SqlCommand("select count(*) from SqlDBCheck where n=@n");
            select.Parameters.AddWithValue("@n", 7);
            using (SqlDataReader reader = SqlDB.GetDataReader(select))
            {
                Assert.True(reader.Read());
            }
            // A failing statement must come out of the helper as SqlException, not be swallowed.
            Assert.Throws<SqlException>(() => SqlDB.ExecNonQuery("select n from NoSuchTable"));
        }

        [Fact]
        public void SqlDbOleDbHelpersGoThroughTheReplacementProvider()
        {
            SqlDB._ConnectString += ";Max Pool Size=1";
            SqlDB.ExecOleNonQuery("create table OleDbCheck (n int, b image)");
            // OleDb parameters are positional: the ? marks take values in the order they were
            // added, whatever their names.
            OleDbCommand insert = new OleDbCommand("insert into OleDbCheck (n, b) values (?, ?)");
            insert.Parameters.AddWithValue("@n", 5);
            insert.Parameters.AddWithValue("@b", new byte[] { 1, 2, 3 });
            SqlDB.ExecOleNonQuery(insert);
            SqlDB.ExecOleNonQuery(SqlDB._ConnectString, "update OleDbCheck set n = 6");
            Assert.Throws<main::System.Data.OleDb.OleDbException>(() => SqlDB.ExecOleNonQuery(new OleDbCommand("insert into NoSuchTable (n) values (1)")));

            var reader = SqlDB.GetOleDbDataReader("select b from OleDbCheck");
            byte[] bytes = new byte[8];
            Assert.True(reader.HasRows && reader.Read());
            // GetBytes into an 8-byte buffer returns the count actually read, 3 for the stored {
            // 1, 2, 3 }.
            Assert.Equal(3, reader.GetBytes(0, 0, bytes, 0, 8));
            // Closing by hand frees the single pooled connection before the failing query below
            // needs it.
            reader.Close();
            Assert.Throws<main::System.Data.OleDb.OleDbException>(() => SqlDB.GetOleDbDataReader("select n from NoSuchTable"));
        }
    }
}
