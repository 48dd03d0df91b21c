/*
 * Wraps Rijndael encryption from EncryptionManager in a Base64 layer, so the result is plain ASCII
 * text. EncryptConvertToBase64 and DecryptConvertFromBase64 undo each other only when given the
 * same key. Blank input gives an empty string in both directions.
 */
using PriraVik.Encryption;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PriraVik.Client.Infrastructure.Security
{
    public static class EncryptionHelper
    {
        public static string EncryptConvertToBase64(string key, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";
            EncryptionManager em = new EncryptionManager();
            // The ciphertext string is UTF-8 encoded and then Base64 encoded, so decryption must
            // remove the Base64 layer before calling DecryptTextRijndael.
            return Base64Encode(em.EncryptTextRijndael(key, text));
        }
        public static string DecryptConvertFromBase64(string key, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";
            text = Base64Decode(text);
            EncryptionManager em = new EncryptionManager();
            return em.DecryptTextRijndael(key, text);
        }

        public static string Base64Encode(string plainText)
        {
            if (plainText == null)
                return "";
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            if (base64EncodedData == null)
                return "";
            // Throws FormatException when the text is not valid Base64. Only null is mapped to an
            // empty string.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string RandomString()
        {
            // GetRandomFileName gives eight characters, a dot and three more characters. Removing
            // the dot leaves an 11-character random string, for example x2k4p9qab7c.
            return Path.GetRandomFileName().Replace(".", "");
        }
    }
}
