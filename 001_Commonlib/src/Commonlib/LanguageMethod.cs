/*
 * Static reload switch shared with LANBETECMethod.GetLanguageText.
 */
namespace Commonlib
{
    public class LanguageMethod
    {
        /// <summary>
        /// 当前语言包路径，置空后下次取文字时重新加载语言包
        /// </summary>
        public static string CurrentLanPath = "";
    }
}
