// Stand-in for the workflow's resource library: its string table and the compression of stored
// process models. Strings are not translated here: a key stands for itself.
using System.IO;
using System.IO.Compression;

namespace UFIDA.U8.WorkFlow.ProcessResourceManager
{
    public class ProcessResourceManager
    {
        public static string GetString(string key) { return key; }

        /// <summary>Decompresses a stored model (GZip) from the stream's start.</summary>
        public static MemoryStream UnCompressStream(MemoryStream stream)
        {
            MemoryStream result = new MemoryStream();
            stream.Position = 0;
            using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress, true)) zip.CopyTo(result);
            result.Position = 0;
            return result;
        }
    }
}
