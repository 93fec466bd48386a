/*
 * Starts a separate database server process through dotnet on a free loopback port, using the
 * server and schema paths read from this test assembly's metadata, and exposes a connection string
 * to it. Tests seed rows through Execute, which AddRelease and AddInstance build on, and SignIn
 * points the login state and SqlDB at the same server. The constructor sets ConnString, so it must
 * finish before any other member is used. Dispose kills the process, and the xunit collection
 * shares one instance across the test classes in the SqlServer collection.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using SelsaRo.U8.Framework.Login.UI;
using UFIDA.U8.Audit.AuditFlowStatusView;
using Xunit;

namespace AuditFlowStatusView.Tests
{
    /// <summary>The SQL Server stand-in on a free loopback port, started with src/Schema.sql.</summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public readonly string ConnString;
        private readonly Process _server;

        public SqlServerFixture()
        {
            // Port 0 asks the OS for a free port, and the listener is stopped before the server
            // starts so that the server can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Metadata("SqlServer") + "\" " + port + " \"" + Metadata("Schema") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes its first line. A null line means the process closed
            // its output before it announced that it was listening.
            string line = _server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening")) throw new InvalidOperationException("The SQL Server stand-in did not start: " + line);
            ConnString = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa;Initial Catalog=Audit";
        }

        /// <summary>Signs in to the stand-in as the portal does and points SqlDB at it.</summary>
        public void SignIn()
        {
            LoginInfo.setLoginInfo((_clsLogin)LoginInfoTests.NewLogin("PROVIDER=SQLOLEDB;" + ConnString));
            SqlDB._ConnectString = LoginInfo.getWFOleConString();
        }

        /// <summary>Runs SQL with @p0, @p1 ... bound to the values.</summary>
        public void Execute(string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(ConnString))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                // Parameters are named by position, so values[0] binds @p0. A null value is sent
                // as DBNull, so the column gets SQL NULL.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public void AddRelease(string table, Guid pdid, Guid wkid, int version, int designVersion, string model)
        {
            // The table name is joined into the text because SQL parameters cannot name tables.
            // WorkflowName comes from designVersion, so 3 gives "Audit 3".
            Execute("insert into " + table + " (PDID,WK_ID,Version,DesignVersion,WorkflowName,cAcc_Id,cYear,BinaryData) values (@p0,@p1,@p2,@p3,@p4,'001','2026',@p5)",
                pdid, wkid, version, designVersion, "Audit " + designVersion, Compress(model));
        }

        public void AddInstance(Guid piid, Guid pdid, int version, string starter, int flag)
        {
            Execute("insert into WF_ActiveFlow (PIID,PDID,Version,StartTime,StartPerformer,FlagCode) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                piid, pdid, version, new DateTime(2026, 12, 1, 9, 30, 0), starter, flag);
        }

        /// <summary>A model text that stays over 4096 bytes once compressed.</summary>
        public static string NewModel()
        {
            // 6000 random bytes barely compress, and Base64 turns them into 8000 characters, so
            // the gzip output stays above 4096 bytes.
            byte[] noise = new byte[6000];
            new Random().NextBytes(noise);
            return "<Process>" + Convert.ToBase64String(noise) + "</Process>";
        }

        /// <summary>Compressed as the workflow stores its models.</summary>
        public static byte[] Compress(string model)
        {
            MemoryStream ms = new MemoryStream();
            // The GZipStream has to be disposed before ToArray so that the final block and trailer
            // are flushed into ms.
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress)) zip.Write(Encoding.UTF8.GetBytes(model), 0, Encoding.UTF8.GetByteCount(model));
            return ms.ToArray();
        }

        private static string Metadata(string key)
        {
            // Single throws if the key is missing or appears more than once.
            return typeof(SqlServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }

        public void Dispose()
        {
            // Kill ends the server so that its port is released when the collection finishes.
            _server.Kill();
            _server.Dispose();
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture> { }
}
