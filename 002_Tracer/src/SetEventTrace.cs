/*
 * Returns the embedded SetEventTrace.sql resource as plain bytes, decrypted with Rijndael under
 * the key and IV fields. Each read of Value reopens the resource and decrypts it again, and the
 * finally block closes the stream even when decryption throws.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;

public class SetEventTrace {

    private Byte[] _IV = new Byte[] { 149, 145, 168, 101, 251, 128, 156, 108, 167, 70, 124, 51, 172, 141, 13, 118 };
    private Byte[] _publicKey = new Byte[32]; // key placeholder

    internal Byte[] Value {
        get {
            string file = "SetEventTrace.sql";
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalbemex.DbTools.Plugins.Tracer.Scripts." + file);
            try {
                byte[] buffer = new Byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                RijndaelManaged rm = new RijndaelManaged();
                ICryptoTransform decryptor = rm.CreateDecryptor(_publicKey, _IV);
                // Default CBC mode with PKCS7 padding applies, so the padding is stripped and the
                // result is shorter than the resource.
                Byte[] decryptData = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                return decryptData;
            } finally {
                stream.Close();
            }
        }
    }
}
