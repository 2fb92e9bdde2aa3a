// Stand-in for the outside library DataClass (DataClass.DES), written from what the program calls.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataClass
{
    public static class DES
    {
        /// <summary>
        /// Decrypts Base64 text made with DES-CBC (PKCS#7 padding); the key is the first 8 bytes
        /// of the key text. Gives the UTF-8 text.
        /// </summary>
        public static string Decrypt(string base64Text, string key, byte[] iv)
        {
            byte[] keyBytes = new byte[8];
            Array.Copy(Encoding.UTF8.GetBytes(key), keyBytes, 8);
            byte[] data = Convert.FromBase64String(base64Text);
            using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(keyBytes, iv))
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                    cs.Write(data, 0, data.Length);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
