/*
 * Holds process-wide display and configuration values as static fields.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;

namespace Commonlib
{
    public class AppConfigDefined
    {
        public static string ThemeName = "";

        public static double SystemDPI = 96;

        public static double DPIAdaptValue = 1;
        public static double NORMAL_SCREEN_WIDTH = 1920;
        public static double NORMAL_SCREEN_HEIGHT = 1080;
        /// <summary>
        /// Computed once, when the type is first used: primary screen width divided by 1920, times
        /// DPIAdaptValue. A 2560-pixel screen gives 1.333, and later changes to DPIAdaptValue do
        /// not update it.
        /// </summary>
        public static double per = SystemParameters.PrimaryScreenWidth / NORMAL_SCREEN_WIDTH * DPIAdaptValue;
        /// <summary>
        /// 是否启用高分辨率间距标准
        /// </summary>
        public static bool IsHighResolution = false;
        /// <summary>
        /// 语言包
        /// </summary>
        public const string LanguageSection = "PCCONNECT";
        public const string RegeisterPathFile = "{0}{1}";
    }


    public class BluetoothMethod
    {
    }
}
