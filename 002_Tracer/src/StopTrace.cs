/*
 * Returns the embedded StopTrace.sql resource as plain bytes, decrypted with Rijndael under the
 * key and IV fields. A fresh decryptor is built on every read of Value, and the finally block
 * closes the stream on both success and failure.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;

public class StopTrace {

    private Byte[] _IV = new Byte[] { 149, 145, 168, 101, 251, 128, 156, 108, 167, 70, 124, 51, 172, 141, 13, 118 };
    private Byte[] _publicKey = new Byte[32]; // key placeholder

    internal Byte[] Value {
        get {
            string file = "StopTrace.sql";
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalbemex.DbTools.Plugins.Tracer.Scripts." + file);
            try {
                byte[] buffer = new Byte[stream.Length];
                // The buffer length fixes how much input TransformFinalBlock gets, padding
                // included.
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
