/*
 * Checks the encryption helpers for round trips and for their failure results. Each call returns
 * an empty string or a message rather than throwing.
 */
using System.IO;
using PriraVik.Encryption;
using Xunit;
using SecurityHelper = PriraVik.Client.Infrastructure.Security.EncryptionHelper;
using ServicesHelper = PriraVik.Client.Infrastructure.Services.EncryptionHelper;

namespace PriraVik.UpdateEngine.Tests
{
    public class EncryptionTests : SettingsFolderTest
    {
        [Fact]
        public void TextRoundTripsWithTheRightKeyOnly()
        {
            var manager = new EncryptionManager();
            var cipher = manager.EncryptTextRijndael("key", "secret text");
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", manager.DecryptTextRijndael("key", cipher));
            // A wrong key gives an empty string rather than an exception.
            Assert.Equal("", manager.DecryptTextRijndael("other key", cipher));

            var base64 = SecurityHelper.EncryptConvertToBase64("key", "secret");
            Assert.Equal("secret", SecurityHelper.DecryptConvertFromBase64("key", base64));
            // Whitespace-only text encrypts to "", and "" decrypts to "".
            Assert.Equal("", SecurityHelper.EncryptConvertToBase64("key", " "));
            Assert.Equal("", SecurityHelper.DecryptConvertFromBase64("key", ""));

            var helper = new ServicesHelper();
            var salt = helper.CreateNewSalt(helper.RandomIndex(20), 12);
            Assert.Equal("value", helper.Decrypt(helper.Encrypt("value", salt), salt));
            Assert.Equal("", helper.Decrypt(helper.Encrypt("", salt), salt));
            // An empty salt makes Decrypt return "".
            Assert.Equal("", helper.Decrypt("x", ""));
            Assert.Equal("text", helper.Decode(helper.Encode("text")));
        }

        [Fact]
        public void FilesRoundTripWithTheFileNameAsDefaultKey()
        {
            var manager = new EncryptionManager();
            var file = Path.Combine(Root, "data.txt");
            File.WriteAllText(file, "file content");

            // Success returns "" and writes the encrypted copy as the original name plus ".enc".
            Assert.Equal("", manager.EncryptFileRijndael(file, "data"));
            File.Delete(file);
            var moved = Path.Combine(Root, "moved");
            Directory.CreateDirectory(moved);
            File.Move(file + ".enc", Path.Combine(moved, "data.txt.enc"));
            // This decrypts with no key after the original file is gone and the .enc has moved
            // folders. So the default key comes from the file name, which matches the "data" used
            // to encrypt "data.txt". With true, the .enc file is removed afterwards.
            Assert.Equal("", manager.DecryptFileRijndael(Path.Combine(moved, "data.txt.enc"), true));
            Assert.Equal("file content", File.ReadAllText(Path.Combine(moved, "data.txt")));
            Assert.False(File.Exists(Path.Combine(moved, "data.txt.enc")));

            Assert.Equal("", manager.EncryptFileInMemoryRijndael(Path.Combine(moved, "data.txt"), "k2"));
            // The in-memory decrypt returns a stream to read rather than writing a file.
            Assert.Equal("file content", new StreamReader(manager.DecryptFileInMemoryRijndael(Path.Combine(moved, "data.txt.enc"), "k2")).ReadToEnd());

            // Errors come back as message text: a missing file, a file that already ends in .enc,
            // an empty name.
            Assert.Contains("does not exist", manager.EncryptFileRijndael(Path.Combine(Root, "none.txt")));
            Assert.Contains("already been encrypted", manager.EncryptFileRijndael(Path.Combine(moved, "data.txt.enc")));
            Assert.Equal("No file name passed.", manager.DecryptFileRijndael(""));
        }
    }
}
