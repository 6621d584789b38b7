/*
 * At startup, replaces the application's merged resource dictionaries with one font dictionary
 * from the DragIconWindow assembly, whose file name comes from GetCurrentLanguageForPic; a load
 * failure is swallowed and leaves the dictionaries empty.
 */
using System;
using System.Windows;

namespace DragMaskHelper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            Startup += new StartupEventHandler(App_Startup);

        }


        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Application.Current.Resources.MergedDictionaries.Clear();
                ResourceDictionary font = (ResourceDictionary)LoadComponent(new Uri("/DragIconWindow;component/FontDefine/" + Commonlib.SystemInfoes.GetCurrentLanguageForPic() + ".xaml", UriKind.Relative));
                Resources.MergedDictionaries.Add(font);
            }
            catch { }
        }
    }
}
