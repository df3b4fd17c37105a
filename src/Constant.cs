/*
 * Maps a file extension, without its dot, to an icon image name. Keys compare ignoring case, so
 * "PDF" and "pdf" both give "pdf.png". Several extensions share one icon: all five image types map
 * to "image.png", and zip, rar and 7z map to "zip.png". The dictionary is static and readonly, but
 * its entries can still be changed at run time.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.SmartMonkey.Utility
{
    public class Constant
    {
        // File extension (without its dot) to its icon in Resources/File_icon.
        public static readonly Dictionary<string, string> FileIconDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "doc", "doc.png" },
            { "docx", "doc.png" },
            { "xls", "xls.png" },
            { "xlsx", "xls.png" },
            { "ppt", "ppt.png" },
            { "pptx", "ppt.png" },
            { "pdf", "pdf.png" },
            { "txt", "txt.png" },
            { "dwg", "dwg.png" },
            { "dxf", "dxf.png" },
            { "dwf", "dwf.png" },
            { "png", "image.png" },
            { "jpg", "image.png" },
            { "jpeg", "image.png" },
            { "bmp", "image.png" },
            { "gif", "image.png" },
            { "zip", "zip.png" },
            { "rar", "zip.png" },
            { "7z", "zip.png" },
        };
    }
}
