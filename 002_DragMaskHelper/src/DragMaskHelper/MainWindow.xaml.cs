/*
 * Hidden mask window that takes WM_COPYDATA messages from another process. Each message carries a
 * MessageArgs as XML. Command E001 shows the window and opens a NewFiletransWindow on the mask
 * element for the announced file and size, and E002 raises ErrorHandler. The hook is added once,
 * when the native window is created, and CloseMask only hides the window, so later messages still
 * arrive.
 */
using Commonlib;
using DragFileProcessHelper;
using Slogan.View;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace DragMaskHelper
{
    /// <summary>
    /// 遮罩窗口：收到宿主的 E001 后在遮罩上显示传输进度，E002 时通知失败
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raised on E002 with empty arguments, from inside the message hook on the window's UI
        /// thread.
        /// </summary>
        public event EventHandler ErrorHandler;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 隐藏遮罩窗口，窗口与消息钩子留给下一次传输
        /// </summary>
        public void CloseMask()
        {
            Visibility = Visibility.Hidden;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The HwndSource exists only after the native window is created, so the hook is
            // attached here rather than in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null) source.AddHook(WndProc);

            // The window is hidden until a transfer starts.
            Visibility = Visibility.Hidden;
        }

        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // 74 is WM_COPYDATA; its lpdata is read as a string that holds the serialized
                // MessageArgs.
                if (msg == 74)
                {
                    COPYDATASTRUCT copyData = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    MessageArgs messageArgs = XmlHelper.Deserialze<MessageArgs>(copyData.lpdata);

                    switch (messageArgs.arg1)
                    {
                        case "E001":
                            // arg2 is the Base64 of the UTF-8 path, arg3 the announced size.
                            string filePath = Encoding.UTF8.GetString(Convert.FromBase64String(messageArgs.arg2));
                            long totalSize;
                            // A missing or non-numeric size parses as 0, and any size that is 0 or
                            // less leaves the message ignored.
                            long.TryParse(messageArgs.arg3, out totalSize);
                            if (totalSize > 0)
                            {
                                Show();
                                // AutoClose is off: the overlay's Closing cancels any unfinished transfer.
                                NewFiletransWindow filetransWindow = new NewFiletransWindow(mask, filePath, messageArgs.type.ToString(), totalSize, false);
                                filetransWindow.Closed += (sender, args) => CloseMask();
                            }
                            break;
                        case "E002":
                            if (ErrorHandler != null)
                            {
                                ErrorHandler(this, EventArgs.Empty);
                            }
                            break;
                    }
                }
            }
            catch
            {
            }
            return IntPtr.Zero;
        }
    }
}
