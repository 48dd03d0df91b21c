/*
 * Encrypts and decrypts strings and files with Rijndael. The key and IV come from
 * PasswordDeriveBytes over a password, salted with the password's length as ASCII digits. The text
 * methods turn UTF-16 text into Base64 ciphertext and back. The file methods stream data in chunks
 * through a CryptoStream: encrypting writes name + ".enc", and decrypting either strips that
 * suffix or returns the plaintext in memory. Each file method checks the name with
 * ValidateFileName, then fills an empty key from the file name with GetEncryptionKey, so both
 * directions must get the same key. The file methods lower the calling thread's priority while
 * working and set it to Normal afterwards.
 */
#pragma warning disable 1570, 1584, 1591, 1573
namespace PriraVik.Encryption
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;

    internal class RijndaelBusinessLogic
    {
        /// <summary>
        /// Turns the text into UTF-16 bytes, encrypts them with ANSIX923 padding and returns the
        /// ciphertext as Base64; DecryptTextRijndael reverses this only when it is given the same
        /// key.
        /// </summary>
        internal string EncryptTextRijndael(string key, string text)
        {
            var rm = new RijndaelManaged();
            rm.Padding = PaddingMode.ANSIX923;

            byte[] clearBytes = Encoding.Unicode.GetBytes(text);
            // The salt depends only on the key's length: a six-character key gives the salt "6",
            // one ASCII byte.
            var salt = Encoding.ASCII.GetBytes(key.Length.ToString());

            var pdb = new PasswordDeriveBytes(key, salt);
            // Both GetBytes calls draw from the same derivation in order, so the 32-byte (256-bit)
            // key is followed by a 16-byte IV matching Rijndael's default 128-bit block;
            // decryption must request them in this same order.
            ICryptoTransform encryptor = rm.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
            cs.Write(clearBytes, 0, clearBytes.Length);
            // Flushing writes the final padded block; calling ToArray before this would drop the
            // last block of ciphertext.
            cs.FlushFinalBlock();

            // clearBytes is reused to hold the ciphertext read back from the memory stream.
            clearBytes = ms.ToArray();

            ms.Close();
            cs.Close();

            return Convert.ToBase64String(clearBytes);
        }

        /// <summary>
        /// Mirrors EncryptTextRijndael: Base64-decodes, decrypts with the same derived key and IV,
        /// and decodes UTF-16; any exception, such as invalid Base64 or a padding mismatch from a
        /// different key, makes it return an empty string.
        /// </summary>
        internal string DecryptTextRijndael(string key, string text)
        {
            try
            {
                var rm = new RijndaelManaged();
                rm.Padding = PaddingMode.ANSIX923;

                var cipherBytes = Convert.FromBase64String(text);
                var salt = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, salt);
                ICryptoTransform decryptor = rm.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                var ms = new MemoryStream(cipherBytes);
                var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
                // Padded plaintext is never longer than its ciphertext, so a buffer of the
                // ciphertext's length is large enough.
                var decryptedData = new byte[cipherBytes.Length];
                int decryptedCount = cs.Read(decryptedData, 0, decryptedData.Length);

                ms.Close();
                cs.Close();

                // Only the decryptedCount bytes actually read are decoded, so the unused tail of
                // the buffer is ignored.
                return Encoding.Unicode.GetString(decryptedData, 0, decryptedCount);
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Decrypts a ".enc" file into a new MemoryStream rewound to position 0, which the caller
        /// then owns; if validation fails, the error text is dropped and an empty stream is
        /// returned.
        /// </summary>
        internal MemoryStream DecryptFileInMemoryRijndael(string fileName, string key)
        {
            ////if we want the thread to run slower and use less cpu
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            string error = string.Empty;
            var ms = new MemoryStream();
            ////makes sure the file name is valid
            error = this.ValidateFileName(fileName, EncryptionActionType.Decrypt);
            if (string.IsNullOrEmpty(error))
            {
                FileStream fs = null;
                CryptoStream cs = null;
                RijndaelManaged rm = null;
                ICryptoTransform decryptor = null;
                MemoryStream mem = null;
                try
                {
                    ////the key needs to be the same password it was encrypted with.  If the key is not passed in
                    ////then if must have been encrypted by the build and the key would have needed to be the file name
                    key = this.GetEncryptionKey(key, fileName);

                    fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    mem = new MemoryStream();
                    rm = new RijndaelManaged();
                    rm.Padding = PaddingMode.ANSIX923;
                    var salt = Encoding.ASCII.GetBytes(key.Length.ToString());

                    var pdb = new PasswordDeriveBytes(key, salt);
                    decryptor = rm.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                    cs = new CryptoStream(mem, decryptor, CryptoStreamMode.Write);
                    // Reads the file in 4096-byte (64 × 64) chunks.
                    var bytesSize = 64 * 64;
                    var bytes = new byte[bytesSize];

                    int i;
                    // When Read returns 0 at end of file, a zero-length write is passed to the
                    // stream and the loop ends.
                    do
                    {
                        i = fs.Read(bytes, 0, bytesSize);
                        cs.Write(bytes, 0, i);
                    }
                    while (i != 0);

                    // The final block is decrypted and its padding removed here; an exception from
                    // this step reaches the caller after the finally block runs.
                    cs.FlushFinalBlock();

                    // Copies the plaintext into ms before the finally block closes mem, so the
                    // returned stream stays usable.
                    mem.WriteTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                }
                finally
                {
                    // Runs on success and failure alike, so the thread priority is set back to
                    // Normal even when decryption throws.
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;

                    if (fs != null)
                    {
                        fs.Close();
                    }

                    if (rm != null)
                    {
                        rm.Clear();
                    }

                    if (cs != null)
                    {
                        cs.Close();
                    }

                    if (mem != null)
                    {
                        mem.Close();
                    }

                    if (decryptor != null)
                    {
                        decryptor.Dispose();
                    }
                }
            }

            ////set the thread back to normal
            Thread.CurrentThread.Priority = ThreadPriority.Normal;

            return ms;
        }

        /// <summary>
        /// Encrypts into fileName + ".enc". The source is mem, or the file's own bytes when mem is
        /// null or empty. Returns the validation error, which is empty on success. The plain file
        /// is deleted only after the whole ciphertext has been written. The stream passed in is
        /// closed in every case.
        /// </summary>
        internal string EncryptFileInMemoryRijndael(string fileName, string key, MemoryStream mem)
        {
            ////if we want the thread to run slower and use less cpu
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            string error = this.ValidateFileName(fileName, EncryptionActionType.Encrypt);
            if (string.IsNullOrEmpty(error))
            {
                FileStream fs = null;
                CryptoStream cs = null;
                RijndaelManaged rm = null;
                ICryptoTransform encryptor = null;
                var done = false;
                try
                {
                    key = this.GetEncryptionKey(key, fileName);

                    // With no usable in-memory content, the plaintext is loaded from disk through
                    // GetUnencryptedFile.
                    if (mem == null || mem.Length <= 0)
                    {
                        mem = this.GetUnencryptedFile(fileName);
                    }

                    // Rewinds the stream, because a caller-supplied stream may be positioned at
                    // its end after it was written.
                    mem.Seek(0, SeekOrigin.Begin);
                    fs = new FileStream(fileName + ".enc", FileMode.Create, FileAccess.Write);
                    rm = new RijndaelManaged();
                    rm.Padding = PaddingMode.ANSIX923;
                    var salt = Encoding.ASCII.GetBytes(key.Length.ToString());

                    ////create arrays to use for encryption
                    var pdb = new PasswordDeriveBytes(key, salt);
                    encryptor = rm.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                    ////write the encrypted stream to the encrypted file
                    cs = new CryptoStream(fs, encryptor, CryptoStreamMode.Write);
                    // Streams the plaintext in 40960-byte chunks.
                    var blockSizeBytes = 40960;
                    var data = new byte[blockSizeBytes];

                    int i;
                    do
                    {
                        i = mem.Read(data, 0, blockSizeBytes);

                        cs.Write(data, 0, i);
                    }
                    while (i != 0);

                    cs.FlushFinalBlock();
                    // Set only after the final block has been flushed, so an exception earlier
                    // leaves the original file in place.
                    done = true;
                }
                finally
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;

                    if (fs != null)
                    {
                        fs.Close();
                    }

                    if (rm != null)
                    {
                        rm.Clear();
                    }

                    if (cs != null)
                    {
                        cs.Close();
                    }

                    if (mem != null)
                    {
                        mem.Close();
                    }

                    if (encryptor != null)
                    {
                        encryptor.Dispose();
                    }

                    fs?.Dispose();
                    cs?.Dispose();
                    mem?.Close();
                    encryptor?.Dispose();

                    // On success the plain file is removed and only the ".enc" copy remains.
                    if (done && File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    GC.Collect();
                }
            }

            ////set the thread back to normal
            Thread.CurrentThread.Priority = ThreadPriority.Normal;

            return error;
        }

        /// <summary>
        /// Reads the whole file into a MemoryStream rewound to 0, so memory use equals the file
        /// size; the length is cast to int for both the read and the write.
        /// </summary>
        private MemoryStream GetUnencryptedFile(string fileName)
        {
            var mem = new MemoryStream();
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
                var bytes = br.ReadBytes((int)fs.Length);
                mem.Write(bytes, 0, (int)fs.Length);
                mem.Seek(0, SeekOrigin.Begin);
                return mem;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }

                if (br != null)
                {
                    br.Close();
                }
            }
        }

        /// <summary>
        /// Encrypts or decrypts file to file depending on decrypt. For example, "data.xml" becomes
        /// "data.xml.enc" and "data.xml.enc" becomes "data.xml". When deleteFile is set, the input
        /// is removed only after success. Returns the validation error, which is empty on success.
        /// </summary>
        internal string EncryptDecryptFileRijndael(string fileName, string key, bool deleteFile, bool decrypt)
        {
            ////if we want the thread to run slower and use less cpu
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            string error = string.Empty;
            if (decrypt)
            {
                error = this.ValidateFileName(fileName, EncryptionActionType.Decrypt);
            }
            else
            {
                error = this.ValidateFileName(fileName, EncryptionActionType.Encrypt);
            }

            if (string.IsNullOrEmpty(error))
            {
                // The input is opened before the try block, so if the file cannot be opened the
                // exception leaves without running the cleanup below.
                var fsIn = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                FileStream fsOut = null;
                CryptoStream cs = null;
                RijndaelManaged rm = null;
                ICryptoTransform crypt = null;
                var done = false;
                try
                {
                    key = this.GetEncryptionKey(key, fileName);

                    if (decrypt)
                    {
                        // Cutting the last four characters is only correct because validation has
                        // already required a ".enc" suffix for decryption.
                        fsOut = new FileStream(fileName.Substring(0, fileName.Length - ".enc".Length), FileMode.Create, FileAccess.Write);
                    }
                    else
                    {
                        fsOut = new FileStream(fileName + ".enc", FileMode.Create, FileAccess.Write);
                    }

                    rm = new RijndaelManaged();
                    rm.Padding = PaddingMode.ANSIX923;
                    var salt = Encoding.ASCII.GetBytes(key.Length.ToString());

                    ////create arrays to use for encryption
                    var pdb = new PasswordDeriveBytes(key, salt);
                    if (decrypt)
                    {
                        crypt = rm.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                    }
                    else
                    {
                        crypt = rm.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                    }

                    ////write the encrypted stream to the encrypted file
                    cs = new CryptoStream(fsOut, crypt, CryptoStreamMode.Write);
                    var blockSizeBytes = 40960;
                    var data = new byte[blockSizeBytes];

                    int i;
                    do
                    {
                        i = fsIn.Read(data, 0, blockSizeBytes);

                        cs.Write(data, 0, i);
                    }
                    while (i != 0);

                    cs.FlushFinalBlock();
                    done = true;
                }
                finally
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;

                    if (fsIn != null)
                    {
                        fsIn.Close();
                    }

                    if (fsOut != null)
                    {
                        fsOut.Close();
                    }

                    if (rm != null)
                    {
                        rm.Clear();
                    }

                    if (cs != null)
                    {
                        cs.Close();
                    }

                    if (crypt != null)
                    {
                        crypt.Dispose();
                    }

                    fsIn.Dispose();
                    fsOut?.Dispose();
                    cs?.Dispose();
                    crypt?.Dispose();

                    // done is true only after FlushFinalBlock, so a failed run never deletes the
                    // input file.
                    if (done && deleteFile && File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    GC.Collect();
                }
            }

            ////set the thread back to normal
            Thread.CurrentThread.Priority = ThreadPriority.Normal;
            return error;
        }

        /// <summary>
        /// Returns an empty string when the name is usable, and a message otherwise. The name must
        /// be non-empty and must exist. Encryption rejects names ending in ".enc" and decryption
        /// requires that suffix.
        /// </summary>
        private string ValidateFileName(string fileName, EncryptionActionType action)
        {
            string error = string.Empty;
            if (!string.IsNullOrEmpty(fileName))
            {
                if (File.Exists(fileName))
                {
                    var extension = ".enc";
                    if (fileName.EndsWith(extension))
                    {
                        if (action == EncryptionActionType.Encrypt)
                        {
                            error = "File name " + fileName + " has already been encrypted.";
                        }
                    }
                    else
                    {
                        if (action == EncryptionActionType.Decrypt)
                        {
                            error = "File name " + fileName + " has already been decrypted.";
                        }
                    }
                }
                else
                {
                    error = "File name " + fileName + " does not exist.";
                }
            }
            else
            {
                error = "No file name passed.";
            }

            return error;
        }

        /// <summary>
        /// Returns a non-empty key unchanged. Otherwise it uses the file's base name: the text
        /// after the last separator ('\\' or the platform separator) up to the first dot after it.
        /// For example, "C:\\mods\\Reports.v2.dll.enc" gives "Reports". With no separator the
        /// search starts at index 0. A name with no dot after the separator gives a negative
        /// length, and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetEncryptionKey(string key, string fileName)
        {
            var lastSeparator = fileName.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar });
            var firstDot = ".";
            if (string.IsNullOrEmpty(key))
            {
                key = fileName.Substring(lastSeparator + 1, fileName.IndexOf(firstDot, lastSeparator + 1) - lastSeparator - 1);
            }

            return key;
        }
    }
}
