/*
 * Fetches a compressed workflow model blob through SqlDB's OLE DB reader, decompresses it and
 * writes it to a uniquely named .UPD file in the system temp folder, returning that path.
 * GetModelFile and GetInstModelFile differ only in which tables and keys they query. Both hand the
 * open reader to writeFile, which copies the first row's blob to a .tmp file, reads it back into
 * memory, runs ProcessResourceManager.UnCompressStream on it and saves the result. writeFile
 * closes the reader, and because SqlDB opens it with CommandBehavior.CloseConnection, that also
 * closes the connection.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using UFIDA.U8.WorkFlow.ProcessResourceManager;
using UFIDA.U8.Workflow.GraphLib.UI;

namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// Summary description for ModelWriter.
    /// </summary>
    public class ModelWriter
    {
        public ModelWriter()
        {
        }

        /// <summary>
        /// version picks the source. "" reads the Table_WorkFlow row with Status=1. "current" reads
        /// Table_WorkFlowRelease ordered by version descending, so writeFile's single Read takes
        /// the highest version. Any other value matches DesignVersion in the release and history
        /// tables. When no row matches, the path is still returned but no file is written there.
        /// </summary>
        public string GetModelFile(string accountID, string year, string processid, string version)
        {
            string GUID = Guid.NewGuid().ToString();
            if (version.Equals(""))
            {
                string FilePath = System.IO.Path.GetTempPath();
                string Filename = FilePath + "\\Model" + GUID + ".UPD";
                string sqlString = "select BinaryData from Table_WorkFlow where WK_ID= ? and Status=1";
                OleDbCommand cmd = new OleDbCommand(sqlString);
                cmd.Parameters.AddWithValue("@WK_ID", processid);
                OleDbDataReader odr = SqlDB.GetOleDbDataReader(cmd);
                writeFile(odr, Filename);
                return Filename;
            }
            else if (version == "current")
            {
                string FilePath = System.IO.Path.GetTempPath();
                string Filename = FilePath + "\\Model" + GUID + ".UPD";
                string sqlString = "select BinaryData from Table_WorkFlowRelease where WK_ID= ? order by version desc";
                OleDbCommand cmd = new OleDbCommand(sqlString);
                cmd.Parameters.AddWithValue("@WK_ID", processid);
                OleDbDataReader odr = SqlDB.GetOleDbDataReader(cmd);
                writeFile(odr, Filename);
                return Filename;
            }
            else
            {
                string FilePath = System.IO.Path.GetTempPath();
                string Filename = FilePath + "\\Model" + GUID + ".UPD";
                string sqlString = "select BinaryData from Table_WorkFlowRelease where WK_ID= ? and DesignVersion = ? " + "union all select BinaryData from Table_WorkFlowReleaseHistory where WK_ID= ? and DesignVersion = ?";
                OleDbCommand cmd = new OleDbCommand(sqlString);
                // OLE DB binds ? placeholders by position, so the parameter names are ignored. The
                // four values must follow the order WK_ID, version, WK_ID, version used by the two
                // halves of the union.
                cmd.Parameters.AddWithValue("@WK_ID1", processid);
                cmd.Parameters.AddWithValue("@Version1", version);
                cmd.Parameters.AddWithValue("@WK_ID2", processid);
                cmd.Parameters.AddWithValue("@Version2", version);
                OleDbDataReader odr = SqlDB.GetOleDbDataReader(cmd);
                writeFile(odr, Filename);
                return Filename;
            }
        }
        /// <summary>
        /// 根据流程实例建立流程定义文件。
        /// </summary>
        /// <param name="pdid">流程定义ID</param>
        /// <param name="version">流程定义版本</param>
        /// <returns></returns>
        public string GetInstModelFile(string pdid, string version)
        {
            string GUID = Guid.NewGuid().ToString();
            string FilePath = System.IO.Path.GetTempPath();
            string Filename = FilePath + "\\instance" + GUID + ".UPD";
            string sqlString = "select BinaryData from Table_WorkFlowRelease where PDID= ? and DesignVersion = ? "
                + "union all select BinaryData from Table_WorkFlowReleaseHistory where PDID= ? and DesignVersion = ?";
            OleDbCommand cmd = new OleDbCommand(sqlString);
            cmd.Parameters.AddWithValue("@PDID1", pdid);
            cmd.Parameters.AddWithValue("@Version1", version);
            cmd.Parameters.AddWithValue("@PDID2", pdid);
            cmd.Parameters.AddWithValue("@Version2", version);
            OleDbDataReader odr = SqlDB.GetOleDbDataReader(cmd);
            // Unlike GetModelFile, a missing model is an error here: the reader is closed, which
            // releases its connection, and an exception is thrown.
            if (odr.HasRows)
            {
                writeFile(odr, Filename);
            }
            else
            {
                odr.Close();
                throw new Exception("Have no Model File!");
            }

            return Filename;
        }

        void SaveMemoryStream(MemoryStream ms, string FileName)
        {
            using (FileStream outStream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                ms.WriteTo(outStream);
                outStream.Flush();
            }
        }

        private void writeFile(OleDbDataReader sdr, string fileName)
        {
            // The blob is staged in fileName plus ".tmp". Any leftover from an earlier run is
            // deleted first, and File.Delete does nothing if the file is absent.
            string path = fileName + ".tmp";
            System.IO.File.Delete(path);

            long retval;
            int bufferSize = 4096;
            byte[] outbyte = new byte[bufferSize];

            if (sdr.Read())
            {
                FileStream stream = new FileStream(path, System.IO.FileMode.OpenOrCreate, FileAccess.Write);
                BinaryWriter w = new BinaryWriter(stream);

                long startIndex = 0;
                // Column 0 is read in 4096-byte chunks, and a full chunk means more may follow.
                // For a 10000-byte blob the calls return 4096, 4096 and 1808: the loop writes the
                // two full buffers and the line after it writes the last 1808 bytes. For an exact
                // 8192-byte blob the third call returns 0, and nothing more is written.
                retval = sdr.GetBytes(0, startIndex, outbyte, 0, bufferSize);

                while (retval == bufferSize)
                {
                    w.Write(outbyte);
                    w.Flush();

                    startIndex += bufferSize;
                    retval = sdr.GetBytes(0, startIndex, outbyte, 0, bufferSize);
                }
                w.Write(outbyte, 0, (int)retval);
                w.Flush();
                w.Close();
                stream.Close();

                // The staged file is read straight into the buffer of a MemoryStream sized to its
                // length. The stream's position stays 0, so decompression starts at the first
                // byte.
                stream = File.OpenRead(path);
                MemoryStream outStream = new MemoryStream();
                outStream.SetLength(stream.Length);
                stream.Read(outStream.GetBuffer(), 0, (int)stream.Length);
                outStream.Flush();
                stream.Close();

                SaveMemoryStream(ProcessResourceManager.UnCompressStream(outStream), fileName);

                outStream.Close();
                System.IO.File.Delete(path);
            }
            sdr.Close();

        }

        public void SetActiveStatus(GraphControl ghControl)
        {
        }

    }
}
