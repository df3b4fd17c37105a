using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Autodesk.SmartMonkey.Utility;
using Xunit;

namespace Autodesk.SmartMonkey.Utility.Tests
{
    /// <summary>
    /// Unit tests for the utility helpers. Files are written under unique names in the temp folder,
    /// so separate runs cannot collide.
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// Also serves as the POST body in SignedRequestTests.
        /// </summary>
        [DataContract]
        public class Settings
        {
            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public int Count { get; set; }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes.
        /// </summary>
        private static string NewTempFile(string extension, string text = "content")
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(path, text);
            return path;
        }

        internal static string ReadLog()
        {
            string logPath = LogUtilities.GetLogPath(typeof(UtilityTests));
            // log4net's appender keeps the log open for writing, so the reader must share
            // ReadWrite access or the open can fail.
            using (StreamReader reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CategoryIdsAreRecognised()
        {
            // Checks each fixed id against each category test; a null id is not a frequent
            // category.
            Assert.True(CategoryUtilities.IsUncategorizedCategory("CF622917-CA58-4F4B-80E0-2D52A9276E8F"));
            Assert.False(CategoryUtilities.IsUncategorizedCategory("E8BCC83E-7415-4115-92C6-A7C56760DD76"));
            Assert.True(CategoryUtilities.IsFrequentCategory("E8BCC83E-7415-4115-92C6-A7C56760DD76"));
            Assert.False(CategoryUtilities.IsFrequentCategory(null));
        }

        [Fact]
        public void DesTextRoundTripsWithGeneratedAndGivenKey()
        {
            // A null key asks DESEncrypt to generate one and return it through ref.
            string key = null;
            string secret = CryptorUtilities.DESEncrypt("hello, world", ref key);
            Assert.False(string.IsNullOrEmpty(key));
            Assert.NotEqual("hello, world", secret);
            Assert.Equal("hello, world", CryptorUtilities.DESDecrypt(secret, key));

            string givenKey = key;
            // A key that is already given stays unchanged, and it decrypts with that key.
            string again = CryptorUtilities.DESEncrypt("second text", ref givenKey);
            Assert.Equal(key, givenKey);
            Assert.Equal("second text", CryptorUtilities.DESDecrypt(again, key));
        }

        [Fact]
        public void EncryptorAndDecryptorFromOnePasswordMatch()
        {
            byte[] plain = Encoding.UTF8.GetBytes("a secret message");
            byte[] cipher;
            // Two transforms built from the same password must match. TransformFinalBlock handles
            // the whole message, padding included.
            using (ICryptoTransform encryptor = CryptorUtilities.CreateEncryptor("password"))
            {
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }

            Assert.NotEqual(plain, cipher);
            using (ICryptoTransform decryptor = CryptorUtilities.CreateDecryptor("password"))
            {
                Assert.Equal(plain, decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        [Fact]
        public void ImageChecksAnswerByExtensionAndExistence()
        {
            // The extension check ignores case but leaves out gif; a gif is recognised from the
            // file name by IsGifImage.
            Assert.True(FileUtilities.IsImageFileExt("PNG"));
            Assert.False(FileUtilities.IsImageFileExt("gif"));
            Assert.False(FileUtilities.IsImageFileExt(null));
            Assert.True(FileUtilities.IsGifImage("photo.GIF"));
            Assert.False(FileUtilities.IsGifImage("photo.png"));

            string error = null;
            // Failure reasons come back through the ref error; success leaves it null.
            Assert.False(FileUtilities.IsExistingImageFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"), ref error));
            Assert.Equal("File not exist.", error);

            string text = NewTempFile(".txt");
            error = null;
            Assert.False(FileUtilities.IsExistingImageFile(text, ref error));
            Assert.Equal("File is not a picture file.", error);

            // The file holds text, not an image, so the check goes only by its extension, in any
            // case, and by its existence.
            string image = NewTempFile(".Jpg");
            error = null;
            Assert.True(FileUtilities.IsExistingImageFile(image, ref error));
            Assert.Null(error);
        }

        [Fact]
        public void GetIconFallsBackToUnknown()
        {
            // Known extensions map to their icon under the relative icon folder; an unknown or
            // empty extension gets unknown.png.
            Assert.Equal("../Resources/File_icon/pdf.png", FileUtilities.GetIcon("pdf"));
            Assert.Equal("../Resources/File_icon/unknown.png", FileUtilities.GetIcon("nosuchext"));
            Assert.Equal("../Resources/File_icon/unknown.png", FileUtilities.GetIcon(string.Empty));
        }

        [Fact]
        public void CacheFoldersExistAndHoldImagePaths()
        {
            // The getters are expected to create their folders, since each folder is asserted to
            // exist.
            string imageCache = FileUtilities.GetImageCachePath();
            Assert.True(Directory.Exists(imageCache));
            Assert.True(Directory.Exists(FileUtilities.GetTempImagePath()));
            Assert.True(Directory.Exists(FileUtilities.GetDownloadCachePath()));
            Assert.True(Directory.Exists(Path.GetDirectoryName(FileUtilities.GetDataCachePath("data.json"))));

            string imagePath = FileUtilities.ConvertFileIdToImgPath("file-1", "png");
            Assert.StartsWith(imageCache, imagePath);
            Assert.EndsWith("file-1.png", imagePath);
            // A null id gives an empty string rather than a path.
            Assert.Equal(string.Empty, FileUtilities.ConvertFileIdToImgPath(null, "png"));
        }

        [Fact]
        public void SaveLocalFileCopiesOverExistingFile()
        {
            string source = NewTempFile(".txt", "new");
            string destination = NewTempFile(".txt", "old");
            FileUtilities.SaveLocalFile(source, destination);
            Assert.Equal("new", File.ReadAllText(destination));
        }

        [Fact]
        public void CleanupExpiredLogsDeletesOnlyExpiredFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string expired = Path.Combine(folder, "old.log");
            string recent = Path.Combine(folder, "new.log");
            File.WriteAllText(expired, "old");
            File.WriteAllText(recent, "new");
            // Ten days old against a seven-day limit, while the other file is new.
            File.SetCreationTime(expired, DateTime.Now.AddDays(-10));
            // Mono on Linux reads a file's creation time from its last write time.
            File.SetLastWriteTime(expired, DateTime.Now.AddDays(-10));

            FileUtilities.CleanupExpiredLogs(folder, 7);

            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void TemporaryGuidsStartWithDash()
        {
            // Temporary and ordinary GUID strings must be told apart.
            Assert.True(GUIDUtility.IsTempGUIDStr(GUIDUtility.CreateTempleGUIDStr()));
            Assert.False(GUIDUtility.IsTempGUIDStr(GUIDUtility.CreateGUIDStr()));
        }

        [Fact]
        public void JsonRoundTripsThroughFileAndMissingFileGivesDefault()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            // The non-ASCII name checks that the text encoding survives the round trip.
            JsonUtilities.Serialize(path, new Settings { Name = "déjà vu", Count = 3 });

            Settings read = JsonUtilities.Deserialize<Settings>(path);
            Assert.Equal("déjà vu", read.Name);
            Assert.Equal(3, read.Count);
            // A missing file gives null rather than an exception.
            Assert.Null(JsonUtilities.Deserialize<Settings>(path + ".missing"));
        }

        [Fact]
        public void LogWarnLandsInTheLogFile()
        {
            string message = "warning " + Guid.NewGuid();
            LogUtilities.LogWarn(typeof(UtilityTests), message);

            // The log path must lie under the log folder.
            Assert.StartsWith(FileUtilities.GetLogFolder(), LogUtilities.GetLogPath(typeof(UtilityTests)));
            Assert.Contains(message, ReadLog());
        }

        [Fact]
        public void XmlHelperLoadsXmlAndRefusesDtd()
        {
            XmlDocument document = XmlHelper.LoadXmlSafely("<root><item id=\"1\"/></root>");
            Assert.Equal("1", document.SelectSingleNode("/root/item/@id").Value);

            // An inline DOCTYPE with an entity must throw XmlException, so documents with a DTD
            // are refused.
            Assert.Throws<XmlException>(() => XmlHelper.LoadXmlSafely(
                "<!DOCTYPE root [<!ENTITY e \"x\">]><root>&e;</root>"));
        }
    }
}
