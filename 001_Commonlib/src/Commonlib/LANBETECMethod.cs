/*
 * Looks up interface text in the current language pack and reports the screen scale. Texts are
 * cached in a static dictionary that is filled on the first lookup and filled again only after
 * LanguageMethod.CurrentLanPath is cleared. SystemInfoes chooses the pack file, and only the
 * configured section of that ini is read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Commonlib
{
    public class LANBETECMethod
    {
        /// <summary>
        /// Holds one section's key/text pairs; a reload replaces the table as a whole and never
        /// merges into it.
        /// </summary>
        private static Dictionary<string, string> languageTexts = new Dictionary<string, string>();

        /// <summary>
        /// 取当前语言包 [PCCONNECT] 段中 key 的文字，没有时返回空串
        /// </summary>
        public static string GetLanguageText(string key)
        {
            // An empty path is the reload signal, so changing SystemInfoes.CurrentLanguageName
            // alone keeps the old texts until this path is cleared.
            if (string.IsNullOrEmpty(LanguageMethod.CurrentLanPath))
            {
                string path = SystemInfoes.GetLanguagePackPath(SystemInfoes.GetCurrentLanguageForPic());
                languageTexts = ReadSection(path, AppConfigDefined.LanguageSection);
                LanguageMethod.CurrentLanPath = path;
            }
            string text;
            return languageTexts.TryGetValue(key, out text) ? text : "";
        }

        /// <summary>
        /// 读取ini文件中一个段的全部键值
        /// </summary>
        private static Dictionary<string, string> ReadSection(string path, string section)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            // A missing pack gives an empty table, so every lookup then returns an empty string.
            if (!File.Exists(path))
            {
                return texts;
            }
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Every header line resets the flag, so keys count only between the matching
                    // header and the next one; "[ Name ]" and "[name]" both match Name.
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.IndexOf('=') > 0)
                {
                    int index = line.IndexOf('=');
                    texts[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            return texts;
        }

        /// <summary>
        /// 96 除以系统DPI，用于把设备像素换算成WPF单位
        /// </summary>
        public static double GetSystemDPI()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Measured on the desktop's graphics; at 144 DPI this gives 96/144 ≈ 0.667.
                return 96 / graphics.DpiX;
            }
        }
    }
}
