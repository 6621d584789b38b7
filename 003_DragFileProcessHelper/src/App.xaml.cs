/*
 * Handles start-up: an optional "/lan <name>" argument pair sets the current language, then a font
 * resource dictionary chosen for that language replaces the application's merged dictionaries.
 */
using System.Windows;

namespace DragFileProcessHelper
{
    public partial class App : Application
    {
        public App()
        {
            Startup += App_Startup;
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            // Only the first two arguments are read, as a name and value pair; any name other than
            // /lan is ignored.
            if(e.Args.Length>=2 )
            {
                var argName = e.Args[0];
                var argValue = e.Args[1];

                switch (argName)
                {
                    case "/lan":
                        Commonlib.SystemInfoes.CurrentLanguageName = argValue;
                        Commonlib.LanguageMethod.CurrentLanPath = "";//强制更新
                        break;
                    default:
                        break;
                }
            }
            LoadDifferentFontResource();
        }

        /// <summary>
        /// Load Resource base on Language
        /// </summary>
        private void LoadDifferentFontResource()
        {
            try
            {
                // Clear runs first, so if the load below throws, the merged dictionaries stay
                // empty and the error is swallowed.
                Resources.MergedDictionaries.Clear();
                Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(new System.Uri("/DragFileProcessHelper;component/FontDefine/" + Commonlib.SystemInfoes.GetCurrentLanguageForPic() + ".xaml", System.UriKind.RelativeOrAbsolute)));
            }
            catch
            {
            }
        }
    }
}
