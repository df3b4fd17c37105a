/*
 * Groups file helpers for a WPF client. It checks image extensions, inserts a single picture into
 * a FlowDocument, maps extensions to icon paths, builds cache and log folders under local
 * application data, copies and opens files, and deletes old logs. Most folder getters create
 * missing directories. On failure they log a warning through LogUtilities and return an empty
 * string, so callers test for empty rather than catch. GetTempImagePath builds on
 * GetImageCachePath, while the other getters each rebuild the base folder themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Autodesk.SmartMonkey.Utility;
using System.Diagnostics;

namespace Autodesk.SmartMonkey.Utility
{
    public class FileUtilities
    {
        /// <summary>
        /// Flag values and the Backspace virtual key passed to keybd_event, used to simulate one
        /// Backspace press after an image is inserted.
        /// </summary>
        public const int KEYEVENTF_KEYDOWN = 0x0001;
        public const int KEYEVENTF_KEYUP = 0x0002;
        public const int BACK = 0x08; // VK_BACK
        [DllImport("user32.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        /// <summary>
        /// Takes a bare extension without the dot and compares it case-insensitively. "PNG", "jpg"
        /// and "bmp" count; "gif", "jpeg" and the dotted form ".png" do not.
        /// </summary>
        public static bool IsImageFileExt(string strExt)
        {
            if (strExt == null)
            {
                return false;
            }

            if (strExt.ToLower() == "png" || strExt.ToLower() == "jpg" || strExt.ToLower() == "bmp")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the dotted extension of the file name without regard to case, so "a.GIF" is true.
        /// Any exception from parsing the path is logged and answered with false.
        /// </summary>
        public static bool IsGifImage(string fileName)
        {
            try
            {
                string extension = Path.GetExtension(fileName);
                if (string.Compare(extension, ".gif", true) == 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Checks existence first, then the extension. errorMsg is assigned only on failure, so a
        /// true result leaves it unchanged. Unlike IsImageFileExt, this compares the dotted
        /// extension, so "photo.PNG" passes.
        /// </summary>
        public static bool IsExistingImageFile(string fileName, ref string errorMsg)
        {
            if (!File.Exists(fileName))
            {
                errorMsg = "File not exist.";
                return false;
            }

            FileInfo fileInfo;
            try
            {
                fileInfo = new FileInfo(fileName);
            }
            catch (Exception err)
            {
                errorMsg = err.ToString();
                return false;
            }

            if (fileInfo.Extension.ToLower() != ".jpg" && fileInfo.Extension.ToLower() != ".bmp"
                && fileInfo.Extension.ToLower() != ".png")
            {
                errorMsg = "File is not a picture file.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Treats any BlockUIContainer among the top-level blocks as an image; containers nested
        /// inside other blocks are not seen.
        /// </summary>
        public static bool IsImageInFlowDocument(FlowDocument doc)
        {
            if (doc.Blocks.Where(b => b.GetType() == typeof(BlockUIContainer)).Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows one image per document. If a BlockUIContainer is already present, it sets the
        /// error message and adds nothing.
        /// </summary>
        public static bool AddImageIntoFlowDocument(FlowDocument doc, Image image, ref string error)
        {
            error = string.Empty;
            if (IsImageInFlowDocument(doc))
            {
                error = "Can only contain one picture in one reply.";
                return false;
            }

            doc.Blocks.Add(new BlockUIContainer(image));
            // The caret moves only when the document is hosted in a RichTextBox; any other
            // document just gets the block appended.
            RichTextBox box = doc.Parent as RichTextBox;
            if (box != null)
            {
                // A line break is inserted after the image and the caret is placed there. Focus is
                // set before the synthetic keystroke because keybd_event delivers input to
                // whatever control has keyboard focus.
                TextPointer t = box.CaretPosition.DocumentEnd;
                t = t.InsertLineBreak();

                box.CaretPosition = t;
                box.Focus();
                keybd_event(BACK, 0, KEYEVENTF_KEYDOWN, 0);
                keybd_event(BACK, 0, KEYEVENTF_KEYUP, 0);
            }

            return true;
        }

        /// <summary>
        /// Looks up fileExt in Constant.FileIconDic. An empty key, a missing entry or an empty icon
        /// name all yield the unknown icon. The result is a relative path,
        /// "../Resources/File_icon/" followed by the mapped name.
        /// </summary>
        public static string GetIcon(string fileExt)
        {
            string icon = string.Empty;
            string path = "../Resources/File_icon/unknown.png";
            if (!string.IsNullOrEmpty(fileExt))
            {
                if (Constant.FileIconDic.TryGetValue(fileExt, out icon) && !string.IsNullOrEmpty(icon))
                {
                    path = "../Resources/File_icon/" + icon;
                }
            }
            return path;
        }

        /// <summary>
        /// Returns the imagecache folder under DataCache in local application data, creating it and
        /// any missing parents when needed.
        /// </summary>
        public static string GetImageCachePath()
        {
            try
            {
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                string dataFolder = Path.Combine(localFolder, "Autodesk\\Revit\\Communicator\\DataCache");
                string imageCacheFolder = Path.Combine(dataFolder, "imagecache");
                if (!Directory.Exists(imageCacheFolder))
                {
                    Directory.CreateDirectory(imageCacheFolder);
                }

                return imageCacheFolder;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the DataCache folder is created; fileName is combined with it, and no file is
        /// created.
        /// </summary>
        public static string GetDataCachePath(string fileName)
        {
            try
            {
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                string dataFolder = Path.Combine(localFolder, "Autodesk\\Revit\\Communicator\\DataCache");
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }

                return Path.Combine(dataFolder, fileName);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the cache getters, this does not create the Logs folder, so callers must handle a
        /// missing directory, as CleanupExpiredLogs does.
        /// </summary>
        public static string GetLogFolder()
        {
            try
            {
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                return Path.Combine(localFolder, "Autodesk\\Revit\\Communicator\\Logs");
            }
            catch(Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// An empty result from GetImageCachePath is passed on, so the temp folder is only ever
        /// created inside an existing image cache.
        /// </summary>
        public static string GetTempImagePath()
        {
            string imageCachePath = GetImageCachePath();
            if (imageCachePath == string.Empty)
            {
                return string.Empty;
            }

            try
            {
                string tempFolder = Path.Combine(imageCachePath, "temp");
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }

                return tempFolder;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return string.Empty;
            }
        }

        public static string GetDownloadCachePath()
        {
            try
            {
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                string dataFolder = Path.Combine(localFolder, "Autodesk\\Revit\\Communicator\\DataCache");
                string cacheFolder = Path.Combine(dataFolder, "downloadcache");
                if (!Directory.Exists(cacheFolder))
                {
                    Directory.CreateDirectory(cacheFolder);
                }

                return cacheFolder;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds imagecache\&lt;fileId&gt;.&lt;fileExt&gt; and uses fileExt as given, so it should
        /// carry no dot. For example, ("abc", "png") gives ...\imagecache\abc.png. Only the folder
        /// is created, not the file, and a null or empty fileId returns an empty string.
        /// </summary>
        public static string ConvertFileIdToImgPath(string fileId,string fileExt)
        {
            try
            {
                string imagepath = string.Empty;
                if (string.IsNullOrEmpty(fileId))
                    return imagepath;
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                string dataFolder = Path.Combine(localFolder, "Autodesk\\Revit\\Communicator\\DataCache");
                string imageCacheFolder = Path.Combine(dataFolder, "imagecache");
                imagepath = $"{ imageCacheFolder}\\{fileId}.{ fileExt}";

                string path = Path.GetDirectoryName(imagepath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return imagepath;


            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return string.Empty;

            }
        }

        /// <summary>
        /// Overwrites an existing destination. Copy failures are logged and reported as false.
        /// </summary>
        public static bool SaveLocalFile(string source, string destination)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(destination))
            {
                return false;
            }
            try
            {
                File.Copy(source, destination, true);
                return true;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true once the process starts, not when the file has finished opening. A
        /// Win32Exception goes to the fallback; any other exception is logged and gives false.
        /// </summary>
        public static bool OpenLocalFile(string filePath)
        {
            try
            {
                Process.Start(filePath);
                return true;
            }
            catch (Win32Exception)
            {
                // Windows does not know how to open this, use open with filename.ext method. 
                return OpenUncategorizedFile(filePath);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return false;
            }
        }

        private static bool OpenUncategorizedFile(string filePath)
        {
            try
            {
                // rundll32 calls the shell's OpenAs_RunDLL entry, which shows the Open With
                // chooser for filePath.
                string OpenWithPath = "rundll32.exe";
                string OpenWithArgs = string.Format("SHELL32.DLL,OpenAs_RunDLL {0}", filePath);
                Process.Start(OpenWithPath, OpenWithArgs);
                return true;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                return false;
            }
        }
        /// <summary>
        /// Deletes files directly in logFolder, not in subfolders, whose creation time is more than
        /// expiredDays days old. With 7, a file created 8 days ago is removed. A failed delete is
        /// logged and the loop continues; a failure to list the folder is logged and ends the
        /// cleanup.
        /// </summary>
        public static void CleanupExpiredLogs(string logFolder, int expiredDays)
        {
            if (!Directory.Exists(logFolder))
                return;
            try
            {
                string[] files = Directory.GetFiles(logFolder);
                foreach (string file in files)
                {
                    //Delete file if it's been logged expiredDays days ago
                    DateTime creDate = File.GetCreationTime(file);
                    // Compares in local time against now, so an expiredDays of zero or less
                    // removes every file created before this moment.
                    if (creDate.AddDays(expiredDays) < DateTime.Now)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(FileUtilities), ex.ToString(), ex);
            }
        }
    }
}
