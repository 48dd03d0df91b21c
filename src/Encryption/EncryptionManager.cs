/*
 * Encrypts and decrypts text and files through overloads that fill in missing arguments and
 * forward each call to the RijndaelBusinessLogic instance held in _bl. Shorter overloads chain to
 * longer ones before the fullest overload reaches _bl: a missing key becomes string.Empty, a
 * missing MemoryStream becomes null, and a missing deleteFile becomes false. File encryption and
 * file decryption both end in the same EncryptDecryptFileRijndael call, and its two boolean
 * arguments tell them apart.
 */
using System.IO;

namespace PriraVik.Encryption
{
    public class EncryptionManager
    {
        /// <summary>
        /// Every public method ends in a call on this one object, so all calls made through one
        /// manager share it.
        /// </summary>
        private RijndaelBusinessLogic _bl = new RijndaelBusinessLogic();
        public string EncryptTextRijndael(string key, string text)
        {
            return _bl.EncryptTextRijndael(key, text);
        }

        public string DecryptTextRijndael(string key, string text)
        {
            return _bl.DecryptTextRijndael(key, text);
        }

        public string EncryptFileRijndael(string fileName)
        {
            return EncryptFileRijndael(fileName, string.Empty);
        }

        public string EncryptFileRijndael(string fileName, string key)
        {
            // Encryption passes true in the slot that the decrypt overloads fill from deleteFile,
            // and passes false in the last slot, which the decrypt overloads set to true.
            return _bl.EncryptDecryptFileRijndael(fileName, key, true, false);
        }

        public string EncryptFileInMemoryRijndael(string fileName)
        {
            return EncryptFileInMemoryRijndael(fileName, string.Empty);
        }
        
        public string EncryptFileInMemoryRijndael(string fileName, string key)
        {
            return EncryptFileInMemoryRijndael(fileName, key, null);
        }
        
        public string EncryptFileInMemoryRijndael(string fileName, MemoryStream mem)
        {
            return EncryptFileInMemoryRijndael(fileName, string.Empty, mem);
        }

        /// <summary>
        /// The fullest in-memory encrypt overload; the three shorter ones reach _bl only through
        /// this method.
        /// </summary>
        public string EncryptFileInMemoryRijndael(string fileName, string key, MemoryStream mem)
        {
            return _bl.EncryptFileInMemoryRijndael(fileName, key, mem);
        }

        public string DecryptFileRijndael(string fileName)
        {
            return DecryptFileRijndael(fileName, string.Empty);
        }

        public string DecryptFileRijndael(string fileName, string key)
        {
            return DecryptFileRijndael(fileName, key, false);
        }

        public string DecryptFileRijndael(string fileName, bool deleteFile)
        {
            return DecryptFileRijndael(fileName, string.Empty, deleteFile);
        }

        public string DecryptFileRijndael(string fileName, string key, bool deleteFile)
        {
            return _bl.EncryptDecryptFileRijndael(fileName, key, deleteFile, true);
        }

        /// <summary>
        /// Unlike the other file methods, these return the decrypted content as a MemoryStream
        /// rather than a string.
        /// </summary>
        public MemoryStream DecryptFileInMemoryRijndael(string fileName)
        {
            return DecryptFileInMemoryRijndael(fileName, string.Empty);
        }

        public MemoryStream DecryptFileInMemoryRijndael(string fileName, string key)
        {
            return _bl.DecryptFileInMemoryRijndael(fileName, key);
        }

    }
}
