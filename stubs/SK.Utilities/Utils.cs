// Stand-in for the SK.Utilities helpers: Zip and Unzip are GZip of UTF-8 text.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SK.Utilities
{
    public static class Utils
    {
        public static byte[] Zip(string text)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress)) gzip.Write(Encoding.UTF8.GetBytes(text));
            return output.ToArray();
        }

        public static string Unzip(byte[] data)
        {
            using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
