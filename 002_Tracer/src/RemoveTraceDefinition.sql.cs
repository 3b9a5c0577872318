/*
 * Reads the embedded resource whose name ends in RemoveTraceDefinition.sql and returns it as raw
 * bytes, decrypted with Rijndael using the key and IV held in the two fields. Each read of Value
 * reopens and decrypts the resource again.
 */
using System.Text;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;

public class RemoveTraceDefinition
{
    private byte[] _IV = new byte[16];
    private byte[] _publicKey = new byte[32];

    internal byte[] Value
    {
        get
        {
            string fileName = "RemoveTraceDefinition.sql";
            Stream stream = Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Zalbemex.DbTools.Plugins.Tracer.Scripts." + fileName);

            try
            {
                byte[] inputBuffer = new byte[stream.Length];
                stream.Read(inputBuffer, 0, (int)stream.Length);

                RijndaelManaged rijndael = new RijndaelManaged();
                ICryptoTransform decryptor = rijndael.CreateDecryptor(_publicKey, _IV);
                // Decrypts the whole resource in one call; under the default PKCS7 padding,
                // invalid input throws CryptographicException, and the finally still closes the
                // stream.
                byte[] buffer = decryptor.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
                return buffer;
            }
            finally
            {
                stream.Close();
            }
        }
    }
}
