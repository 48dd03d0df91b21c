/*
 * Turns an XML-serializable object into an encrypted settings file and back again. WriteObject
 * serializes the object by its runtime type, passes the XML through enc and writes the result to
 * disk. ReadObject reads the text, passes it through dec and deserializes it as T. enc and dec
 * must stay paired: the stored text is the encrypted salt, then the marker string, then the
 * payload encrypted with that salt. Any read failure ends as default(T), so callers cannot tell a
 * missing file from a damaged one.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using PriraVik.Client.Common;
using System.Security.Cryptography;
using PriraVik.Encryption;
using PriraVik.Client.Infrastructure.Services;

namespace PriraVik.Client.Infrastructure.Installer
{
    public class EncryptionHelper
    {
        const string companyName = "Northwind Logistics Software";
        const string beMySmiley = "^😅^";
        static public void WriteObject(string path, object item)
        {
            if (File.Exists(path))
                File.Delete(path);
            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                // The serializer is built from the runtime type, not a declared one, so ReadObject
                // must be called with that same type for the XML root to match. A null item fails
                // here on GetType.
                XmlSerializer serializer = new XmlSerializer(item.GetType());
                serializer.Serialize(writer, item);
            }

            string text = enc(sb.ToString());
            File.WriteAllText(path, text);
            FileIOSecurity.AdjustReadWriteFile(path);
        }
        static public T ReadObject<T>(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    T temp = default(T);
                    using (StringReader reader = new StringReader(dec(File.ReadAllText(path))))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        temp = (T)serializer.Deserialize(reader);
                    }
                    return temp;
                }
            }
            catch (Exception)
            {
            }
            // Reached when the file is missing or when dec or deserialization throws. For a class
            // T this is null, which is what callers test for.
            return default(T);
        }
        static private string enc(string gs)
        {
            EncryptionManager em = new EncryptionManager();
            Services.EncryptionHelper h = new Services.EncryptionHelper();
            int index = h.RandomIndex(20);
            string salt = h.CreateNewSalt(index, 12);
            string r = h.Encrypt(gs, salt);
            // The salt is itself encrypted, with the company-name constant as key, and placed
            // before the marker. That lets dec recover the salt from the file alone, with no other
            // stored state.
            r = em.EncryptTextRijndael(companyName, salt) + beMySmiley + r;
            return r;
        }

        static private string dec(string g)
        {

            try
            {

                EncryptionManager em = new EncryptionManager();
                Services.EncryptionHelper h = new Services.EncryptionHelper();
                // Every failure path returns an empty string instead of throwing. ReadObject then
                // fails to deserialize that empty text and falls back to default(T).
                if (g == null || !g.Contains(beMySmiley))
                    return "";
                string[] s = g.Split(new string[] { beMySmiley }, StringSplitOptions.None);
                if (s.Length < 2)
                    return "";
                if (s[1].Length == 0)
                    return "";
                // Only the first two segments are used: s[0] is the encrypted salt and s[1] is the
                // payload, in the order enc wrote them.
                string salt = em.DecryptTextRijndael(companyName, s[0]);
                return h.Decrypt(s[1], salt);

            }
            catch (Exception)
            { }
            return "";

        }
    }


}
