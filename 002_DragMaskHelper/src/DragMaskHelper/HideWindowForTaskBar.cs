/*
 * Gives the application a taskbar button whose progress bar can be driven. The window is a 1×1
 * borderless window, placed far off screen and not activated when shown. Its TaskbarItemInfo is
 * created in the constructor, so both methods can use it at once.
 */
using System.Windows;
using System.Windows.Shell;

namespace DragMaskHelper
{
    /// <summary>
    /// 只为任务栏按钮而存在的窗口，位于屏幕外，在任务栏上显示传输进度
    /// </summary>
    public class HideWindowForTaskBar : Window
    {
        public HideWindowForTaskBar()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = true;
            ShowActivated = false;
            Width = 1;
            Height = 1;
            // At -10000 the window sits outside any usual screen but still shows in the taskbar.
            Left = -10000;
            Top = -10000;
            TaskbarItemInfo = new TaskbarItemInfo();
        }

        /// <summary>
        /// 设置任务栏进度，value 为 0 到 1
        /// </summary>
        public void SetProcess(double value)
        {
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            TaskbarItemInfo.ProgressValue = value;
        }

        /// <summary>
        /// 停止显示任务栏进度
        /// </summary>
        public void StopProcess()
        {
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
        }
    }
}
