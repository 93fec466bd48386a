/*
 * Loads a compressed workflow model blob through SqlClient, decompresses it with
 * ProcessResourceManager.UnCompressStream and saves it as a .upd file in the system temp folder,
 * returning its path. The two LoadData overloads follow the same steps and differ only in the
 * query: one reads the design row from Table_WorkFlow by id, the other a released version from
 * Table_WorkFlowReleaseHistory. Each stages the raw bytes in a .tmp file beside the target, reads
 * it back into memory for decompression, then deletes it. A SqlException is written to the
 * console, and the method then returns an empty string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using UFIDA.U8.WorkFlow.ProcessResourceManager;
using UFIDA.U8.Workflow.GraphLib.UI;

namespace persistent
{
	/// <summary>
	/// Summary description for XMLPersistent.
	/// </summary>
	public class XMLPersistent
	{
		public XMLPersistent()
		{
		}
        void SaveMemoryStream(MemoryStream ms, string FileName)
        {
            using (FileStream outStream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                ms.WriteTo(outStream);
                outStream.Flush();
            }
        }

        /// <summary>
        /// sguid must parse as a Guid; otherwise new Guid throws FormatException, which the
        /// SqlException handler does not catch. The output file is named after the id, so loading
        /// the same id again overwrites the earlier file.
        /// </summary>
        public string LoadData(string strConnection,string sguid)
        {         
            SqlConnection conn = new SqlConnection(strConnection);
            
            //文件的保存位置为操作系统的Temp目录
            string FilePath = System.IO.Path.GetTempPath();

            string Filename = FilePath + "\\" + sguid + ".upd";
            string path = Filename + ".tmp";

            System.IO.File.Delete(path);
            FileStream stream = new FileStream(path, System.IO.FileMode.Create, FileAccess.Write, FileShare.Read);

            const int ChunkSize=1024;
            byte [] outbyte=new byte[ChunkSize];
            long retval;
            long startIndex = 0;
            BinaryWriter w = new BinaryWriter(stream);

            try
            {
                string sqlString = "SELECT  WK_ID, BinaryData FROM Table_WorkFlow  WHERE WK_ID = @WK_ID";

                SqlCommand cmd = new SqlCommand(sqlString, conn);
                cmd.Parameters.Add(new SqlParameter("@WK_ID", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@WK_ID"].Value = new Guid(sguid);
                conn.Open();
    		
                SqlDataReader dr= cmd.ExecuteReader();
                if (dr.Read())
                {
                    startIndex = 0;
                    // Column 1 holds BinaryData because the query selects WK_ID first. Chunks are
                    // 1024 bytes: a 2500-byte blob returns 1024, 1024 and 452, and the last, short
                    // read is written after the loop.
                    retval = dr.GetBytes(1, startIndex, outbyte, 0, ChunkSize);

                    while (retval == ChunkSize)
                    {
                        w.Write(outbyte);
                        w.Flush();

                        startIndex += ChunkSize;
                        retval = dr.GetBytes(1, startIndex, outbyte, 0, ChunkSize);
                    }
                    w.Write(outbyte, 0, (int)retval);
                    w.Flush();
                    w.Close();
                    stream.Close();

                    // The staging file is read whole into the MemoryStream's buffer with its
                    // position left at 0, so UnCompressStream reads from the start.
                    stream = File.OpenRead(path);
                    MemoryStream outStream = new MemoryStream();
                    outStream.SetLength(stream.Length);
                    stream.Read(outStream.GetBuffer(), 0, (int)stream.Length);
                    outStream.Flush();
                    stream.Close();

                    SaveMemoryStream(ProcessResourceManager.UnCompressStream(outStream), Filename);

                    outStream.Close();
                    File.Delete(path);
                }//if (dr.Read())
                dr.Close();
                // Filename is returned even when no row matched, and in that case nothing was
                // written to it.
                return Filename;
            }
            catch (SqlException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                // Closing the stream again is harmless after the earlier Close, and it also covers
                // an exception thrown before that Close.
                stream.Close();
                conn.Close();
            }
            return "";      
        }

        /// <summary>
        /// processId must parse as a Guid and version as an Int32. The output file is named after
        /// processId only, so different versions of one process share a path and overwrite each
        /// other.
        /// </summary>
        public string LoadData(string ConnectString, string accountID, string year, string processId, string version)
        {
            SqlConnection conn = new SqlConnection(ConnectString);

            //文件的保存位置为操作系统的Temp目录
            string FilePath = System.IO.Path.GetTempPath();

            string Filename = FilePath + "\\" + processId + ".upd";
            string path = Filename + ".tmp";

            System.IO.File.Delete(path);
            FileStream stream = new FileStream(path, System.IO.FileMode.Create, FileAccess.Write, FileShare.Read);

            const int ChunkSize=1024;
            byte [] outbyte=new byte[ChunkSize];
            long retval;
            long startIndex = 0;
            BinaryWriter w = new BinaryWriter(stream);

            try
            {

                if (version != "") {
                    try
                    {
                        Convert.ToInt32(version);
                    }
                    catch (Exception){
                        
                        }
                }
                string sqlString = "SELECT  WK_ID, BinaryData FROM Table_WorkFlowReleaseHistory  WHERE WK_ID = @WK_ID and DesignVersion=@Version";

                SqlCommand cmd = new SqlCommand(sqlString, conn);
                cmd.Parameters.Add(new SqlParameter("@WK_ID", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@WK_ID"].Value =new Guid( processId);
                cmd.Parameters.Add(new SqlParameter("@cAcc_Id", System.Data.SqlDbType.NVarChar, 50));
                cmd.Parameters["@cAcc_Id"].Value = accountID;
                cmd.Parameters.Add(new SqlParameter("@cYear", System.Data.SqlDbType.NVarChar, 50));
                cmd.Parameters["@cYear"].Value = year;
                cmd.Parameters.Add(new SqlParameter("@Version", System.Data.SqlDbType.Int));
                // Convert.ToInt32 throws FormatException for an empty or non-numeric version such
                // as "2a". That exception is not a SqlException, so it leaves the method after
                // finally closes the stream and connection.
                cmd.Parameters["@Version"].Value =Convert.ToInt32( version);
                conn.Open();
    		
                SqlDataReader dr= cmd.ExecuteReader();
                if (dr.Read())
                {
                    startIndex = 0;
                    // Same 1024-byte chunking of column 1 as the other overload.
                    retval = dr.GetBytes(1, startIndex, outbyte, 0, ChunkSize);

                    while (retval == ChunkSize)
                    {
                        w.Write(outbyte);
                        w.Flush();

                        startIndex += ChunkSize;
                        retval = dr.GetBytes(1, startIndex, outbyte, 0, ChunkSize);
                    }
                    w.Write(outbyte, 0, (int)retval);
                    w.Flush();
                    w.Close();
                    stream.Close();

                    stream = File.OpenRead(path);
                    MemoryStream outStream = new MemoryStream();
                    outStream.SetLength(stream.Length);
                    stream.Read(outStream.GetBuffer(), 0, (int)stream.Length);
                    outStream.Flush();
                    stream.Close();

                    SaveMemoryStream(ProcessResourceManager.UnCompressStream(outStream), Filename);

                    outStream.Close();
                    File.Delete(path);
                }//if (dr.Read())
                dr.Close();
                return Filename;
            }
            catch (SqlException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                stream.Close();
                conn.Close();
            }
            // Reached only after a SqlException has been caught and written to the console.
            return "";      
        }

	
	}
}
