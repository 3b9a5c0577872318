/*
 * Returns the embedded StartTrace.sql resource as plain bytes, decrypted with Rijndael under the
 * key and IV fields. The whole resource is read into one buffer sized to the stream length and
 * then decrypted in a single call, so nothing is cached between reads.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;

public class StartTrace {

    private Byte[] _IV = new Byte[] { 149, 145, 168, 101, 251, 128, 156, 108, 167, 70, 124, 51, 172, 141, 13, 118 };
    private Byte[] _publicKey = new Byte[32]; // key placeholder

    internal Byte[] Value {
        get {
            string file = "StartTrace.sql";
            // The full resource name is this namespace prefix plus the file name.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalbemex.DbTools.Plugins.Tracer.Scripts." + file);
            try {
                byte[] buffer = new Byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                RijndaelManaged rm = new RijndaelManaged();
                ICryptoTransform decryptor = rm.CreateDecryptor(_publicKey, _IV);
                Byte[] decryptData = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                return decryptData;
            } finally {
                stream.Close();
            }
        }
    }
}
