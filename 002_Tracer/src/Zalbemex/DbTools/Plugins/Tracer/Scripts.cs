/*
 * Decrypts embedded SQL script resources and returns them as text, with one static property per
 * script name, each calling GetString. GetString appends an x to the given name, so
 * CreateTrace.sql reads the resource ending in CreateTrace.sqlx rather than the .sql resource the
 * CreateTrace class reads. It then decrypts with the shared static key and IV and decodes the
 * bytes as UTF-16 little-endian. Nothing is cached: every property read reopens, decrypts and
 * decodes the resource again.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;

namespace Zalbemex.DbTools.Plugins.Tracer
{
    class Scripts
    {
        private static byte[] _publicKey = new byte[32];
        private static byte[] _IV = new byte[16];

        private static string GetString(string fileName)
        {
            // Scripts must be embedded under their name with this x appended.
            fileName += "x";
            Stream stream = Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Zalbemex.DbTools.Plugins.Tracer.Scripts." + fileName);

            try
            {
                Encoding encoding = Encoding.Unicode;

                byte[] inputBuffer = new byte[stream.Length];
                stream.Read(inputBuffer, 0, (int)stream.Length);

                RijndaelManaged rijndael = new RijndaelManaged();
                ICryptoTransform decryptor = rijndael.CreateDecryptor(_publicKey, _IV);
                // The whole resource is decrypted in one call, and the default padding is removed
                // before decoding.
                byte[] buffer = decryptor.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
                return encoding.GetString(buffer);
            }
            finally
            {
                stream.Close();
            }
        }
        
        internal static string CreateJobTrace 
        {
            get 
            {
                return GetString("CreateJobTrace.sql");
            }
        }

        internal static string RemoveTraceDefinition
        {
            get
            {
                return GetString("RemoveTraceDefinition.sql");
            }
        }

        internal static string CreateTrace
        {
            get
            {
                return GetString("CreateTrace.sql");
            }
        }

        internal static string PauseTrace
        {
            get
            {
                return GetString("PauseTrace.sql");
            }
        }

        internal static string SetEventTrace
        {
            get
            {
                return GetString("SetEventTrace.sql");
            }
        }

        internal static string StartTrace
        {
            get
            {
                return GetString("StartTrace.sql");
            }
        }

        internal static string StopTrace
        {
            get
            {
                return GetString("StopTrace.sql");
            }
        }
    }
}
