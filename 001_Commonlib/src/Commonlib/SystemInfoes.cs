/*
 * Chooses the language pack file. The current name, which defaults to the UI culture, is used when
 * Language\<name>.ini exists under the program's base directory; otherwise en-US is used.
 */
using System;
using System.Globalization;
using System.IO;

namespace Commonlib
{
    /// <summary>
    /// 系统信息
    /// </summary>
    public class SystemInfoes
    {
        /// <summary>
        /// 当前语言名称，如 zh-CN，默认为系统界面语言
        /// </summary>
        public static string CurrentLanguageName { get; set; } = CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// 语言包与字体所用的语言：当前语言有语言包时用它，否则用 en-US
        /// </summary>
        public static string GetCurrentLanguageForPic()
        {
            // For example, xx-XX with no xx-XX.ini gives en-US; whether en-US.ini exists is not
            // checked.
            if (File.Exists(GetLanguagePackPath(CurrentLanguageName)))
            {
                return CurrentLanguageName;
            }
            return "en-US";
        }

        /// <summary>
        /// 语言包路径：程序目录下 Language\语言名.ini
        /// </summary>
        internal static string GetLanguagePackPath(string languageName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", languageName + ".ini");
        }
    }
}
