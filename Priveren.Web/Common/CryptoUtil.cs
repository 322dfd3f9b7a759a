using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Priveren.Web.Common
{
    /// <summary>
    /// Triple DES encryption of short texts (passwords) with a key derived from the CryptoKey setting,
    /// and cookies that hold such encrypted values. The base64 result holds a random IV before the
    /// cipher text, so one text encrypts differently each time.
    /// </summary>
    public class CryptoUtil
    {
        private static byte[] Key()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(AppSettings.GetSetting("CryptoKey")));
                byte[] key = new byte[24];
                Array.Copy(hash, key, key.Length);
                return key;
            }
        }

        /// <summary>Encrypts a text; the result is base64.</summary>
        public static string EncryptTripleDES(string plainText)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Key();
                des.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = des.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[des.IV.Length + cipher.Length];
                    des.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, des.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>Decrypts a value EncryptTripleDES made.</summary>
        public static string DecryptTripleDES(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Key();
                byte[] iv = new byte[des.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                des.IV = iv;
                using (ICryptoTransform decryptor = des.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>Sets a cookie holding the encrypted value; expires is a DateTime.ToString() text.</summary>
        public void SetTripleDESEncryptedCookie(string cookieName, string value, string expires)
        {
            HttpCookie cookie = new HttpCookie(cookieName, EncryptTripleDES(value));
            cookie.Expires = DateTime.Parse(expires);
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        /// <summary>The decrypted value of the request's cookie, or "" when there is no such cookie or it is empty.</summary>
        public string GetTripleDESEncryptedCookieValue(string cookieName)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[cookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                return string.Empty;
            }
            return DecryptTripleDES(cookie.Value);
        }
    }
}
