/*
 * Shows a progress strip for a file being written at FilePath, laid over a target element of its
 * owner window and kept there as the owner moves or the element resizes. A one-second
 * DispatcherTimer reads the file's length into CurrentSize and passes its fraction of TotalSize to
 * a HideWindowForTaskBar companion. The strip appears at construction, or once the owner becomes
 * visible, and can close itself after three seconds. A close before the length reaches TotalSize
 * writes a cancel marker file, unless the owner reported an error first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Commonlib;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using DragMaskHelper;
using System.Windows.Media.Effects;
using System.Web;
using System.Runtime.InteropServices;

namespace Slogan.View
{
    /// <summary>
    /// NewFiletransWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewFiletransWindow : Window, INotifyPropertyChanged
    {
        #region 属性
        /// <summary>
        /// Element whose on-screen rectangle the window covers; Closing also uses it to find the
        /// window that holds the event handlers.
        /// </summary>
        private FrameworkElement _placementTarget;
        private string tile;
        public string ContentText { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public string Tile
        {
            get
            {
                return tile;
            }
            set
            {
                tile = value;
                NotifyPropertyChanged("Tile");//调用 NotifyPropertyChanged方法，触发PropertyChanged事件
            }
        }
        private string filenames;
        private string filetran;
        private string _FilePath;
        public string FilePath
        {
            get
            {

                return _FilePath;
            }
            set
            {
                _FilePath = value;
                NotifyPropertyChanged("FilePath");//调用 NotifyPropertyChanged方法，触发PropertyChanged事件
            }
        }
        public string Filenames
        {
            get
            {
                return filenames;
            }
            set
            {
                filenames = value;
                NotifyPropertyChanged("Filenames");//调用 NotifyPropertyChanged方法，触发PropertyChanged事件
            }
        }
        /// <summary>
        /// Expected final byte count; it is the divisor for the progress fraction and the threshold
        /// that separates a finished transfer from a cancel.
        /// </summary>
        private long _TotalSize;
        public long TotalSize
        {
            get
            {
                return _TotalSize;
            }
            set
            {
                _TotalSize = value;
                NotifyPropertyChanged("TotalSize");//调用 NotifyPropertyChanged方法，触发PropertyChanged事件
            }
        }
        /// <summary>
        /// Last length read from disk by ATimer_Tick; it keeps its old value when a read fails.
        /// </summary>
        private long _CurrentSize;
        public long CurrentSize
        {
            get
            {
                return _CurrentSize;
            }
            set
            {
                _CurrentSize = value;
                NotifyPropertyChanged("CurrentSize");//调用 NotifyPropertyChanged方法，触发PropertyChanged事件
            }
        }
        //自动关闭
        public bool _AutoClose;
        //类型
        public string Filetran
        {
            get
            {
                return filetran;
            }
            set
            {
                filetran = value;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// Used by SetCancel on the cancel marker file, and only when that file has just been
        /// created.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern int MoveFileEx(String sorceFile, String targetFile, uint dwFlags);
        /// <summary>
        /// Read once at construction; OnSizeLocationChanged multiplies the screen point by it to
        /// set Left and Top.
        /// </summary>
        public double dpi = LANBETECMethod.GetSystemDPI();
        private Thread AutoClostThread;
        private DispatcherTimer aTimer;
        private DragMaskHelper.HideWindowForTaskBar hideWindow = new DragMaskHelper.HideWindowForTaskBar();
        /// <summary>
        /// Set only by ErrorAct, so that the close which follows a reported error is not treated as
        /// a cancel.
        /// </summary>
        private bool IsFailed = false;
        /// <summary>
        /// whichone is stored in Filetran and fileSize becomes TotalSize; AutoClose asks for the
        /// three-second self-close once the window is shown.
        /// </summary>
        public NewFiletransWindow(FrameworkElement placementTarget, string filePath, string whichone, long fileSize, bool AutoClose = true)
        {
            InitializeComponent();
            string filename = System.IO.Path.GetFileName(filePath);
            TotalSize = fileSize;
            Tile = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_SEND") + "...";
            Filetran = whichone;
            FilePath = filePath;
            Filenames = filename;
            _AutoClose = AutoClose;

            _placementTarget = placementTarget;
            Window owner = Window.GetWindow(placementTarget);
            try
            {
                // Only a MainWindow owner exposes ErrorHandler; other owners still get the
                // position tracking below.
                if (owner is DragMaskHelper.MainWindow)
                { (owner as DragMaskHelper.MainWindow).ErrorHandler += ErrorAct; }
            }
            catch { }
            owner.LocationChanged += Owner_LocationChanged;
            _placementTarget.SizeChanged += Owner_LocationChanged;
            this.Closing += NewFiletransWindow_Closing;

            // Polling starts before any show, so CurrentSize is filled even while the owner is
            // hidden.
            startWatcher();
            // A hidden owner defers the show sequence to Owner_IsVisibleChanged.
            if (owner.IsVisible)
            {
                try
                {
                    // Owner must be set before positioning, because OnSizeLocationChanged
                    // translates the target into Owner's coordinates.
                    this.Owner = owner;
                    OnSizeLocationChanged();
                    Show();
                    hideWindow.Title = Tile;
                    hideWindow.Show();
                    if (AutoClose)
                    {
                        AutoCloseStart();
                    }
                }
                catch { }
            }
            else
                owner.IsVisibleChanged += Owner_IsVisibleChanged;
        }

        /// <summary>
        /// Runs the same show sequence as the constructor once the owner becomes visible.
        /// </summary>
        private void Owner_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Window ownerwindow = sender as Window;
                if (ownerwindow.IsVisible)
                {
                    this.Owner = ownerwindow;
                    OnSizeLocationChanged();
                    Show();
                    hideWindow.Show();
                    
                    if (_AutoClose)
                    {
                        AutoCloseStart();
                    }
                    
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// IsFailed is set before Close so the Closing handler writes no cancel marker; the red
        /// background marks the failure.
        /// </summary>
        private void ErrorAct(object sender, EventArgs e)
        {
            this.Tile = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_FAIL");
            borfail.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(236, 62, 80));
            IsFailed = true;
            StopTimer();
            try
            {
                hideWindow.StopProcess();
            }
            catch { }
            Close();
        }

        private void NewFiletransWindow_Closing(object sender, CancelEventArgs e)
        {
            // Any close before the file reaches TotalSize counts as a cancel, including the
            // 3-second auto-close; the full-size close skips it, and so does a close after a
            // failure, which is only an acknowledgement.
            if (CurrentSize < TotalSize && !IsFailed)
            {
                SetCancel();
            }
            StopTimer();
            // The handlers were added to the target's window, which Owner may no longer be (the
            // auto-close path clears it), so they are removed from that window.
            Window owner = Window.GetWindow(_placementTarget);
            try
            {
                if (owner is DragMaskHelper.MainWindow)
                { (owner as DragMaskHelper.MainWindow).ErrorHandler -= ErrorAct; }
                owner.IsVisibleChanged -= Owner_IsVisibleChanged;
                owner.LocationChanged -= Owner_LocationChanged;
                _placementTarget.SizeChanged -= Owner_LocationChanged;
                this.Owner = null;
            }
            catch { }
            try
            {
                hideWindow.Close();
            }
            catch { }
        }

        /// <summary>
        /// Serves both the owner's LocationChanged and the target's SizeChanged, since either
        /// changes where the strip must sit.
        /// </summary>
        private void Owner_LocationChanged(object sender, EventArgs e)
        {
            OnSizeLocationChanged();
        }

        /// <summary>
        /// 鼠标移入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Swaps the close icon image while the pointer is over the grid; Grid_MouseLeave
            // restores it.
            ImColse.Source = new BitmapImage(new Uri("pack://application:,,,/res/image/Pro_BarS.png"));
        }
        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImColse_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// 鼠标移出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ImColse.Source = new BitmapImage(new Uri("pack://application:,,,/res/image/Pro_Bar.png"));
        }
        /// <summary>
        /// The delay runs on a background thread, which does not keep the process alive, and the
        /// teardown is marshalled to the dispatcher because it touches WPF objects.
        /// </summary>
        private void AutoCloseStart()
        {
            AutoClostThread = new Thread(() => {
                Thread.Sleep(3000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Handlers are detached through Owner before it is cleared; the later
                        // Closing handler reaches the same window through the target.
                        Owner.IsVisibleChanged -= Owner_IsVisibleChanged;
                        Owner.LocationChanged -= Owner_LocationChanged;
                        _placementTarget.SizeChanged -= Owner_LocationChanged;
                        this.Owner = null;
                        StopTimer();
                        try
                        {
                            hideWindow.StopProcess();
                        }
                        catch { }
                        Close();
                    }catch { }
                }));
            });
            AutoClostThread.IsBackground = true;
            AutoClostThread.Start();
            
        }
        #region 大小位置

        /// <summary>
        /// Places the strip over the target in screen pixels. For example, at 150% scaling a target
        /// at (10,20) of size 200x30 becomes (15,30) and 300x45 after TransformToDevice; with the
        /// owner's client area at screen (100,100), ClientToScreen gives (115,130), and MoveWindow
        /// uses that point and size. Any failure leaves the window where it was.
        /// </summary>
        private void OnSizeLocationChanged()
        {
            try
            {
                Point targetOrigin = _placementTarget.TranslatePoint(new Point(), this.Owner);
                Point targetSize = new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);
                this.Width = _placementTarget.ActualWidth;
                HwndSource source = (HwndSource)PresentationSource.FromVisual(this.Owner);
                System.Windows.Media.CompositionTarget target = source.CompositionTarget;
                targetOrigin = target.TransformToDevice.Transform(targetOrigin);
                targetSize = target.TransformToDevice.Transform(targetSize);

                Win32.POINT point1 = new Win32.POINT(targetOrigin);
                Win32.ClientToScreen(source.Handle, ref point1);
                this.Left = point1.X * dpi;
                this.Top = point1.Y * dpi;
                Win32.POINT point2 = new Win32.POINT(targetSize);
                Win32.MoveWindow(((HwndSource)PresentationSource.FromVisual(this)).Handle, point1.X, point1.Y, point2.X, point2.Y, true);
            }
            catch { }
        }

        #endregion


        /// <summary>
        /// Closes once the progress value reaches TotalSize; the companion is stopped first.
        /// </summary>
        private void ProValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue >= this.TotalSize)
            {
                try
                {
                    hideWindow.StopProcess();
                }
                catch { }
                Close();
            }
        }

        /// <summary>
        /// Cancels at once but closes after one second on the dispatcher; the Closing handler then
        /// calls SetCancel again, which skips the marker because it already exists.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetCancel();
          
            //关闭
            Thread thread = new Thread(() => {
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Close();
                }));
            });
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 取消发送
        /// </summary>
        private void SetCancel()
        {
            // The marker goes in a TempDirectory folder under the user's temp path; an existing
            // marker is left as it is, so repeated cancels create it once.
            string tempPath = Path.Combine(Path.GetTempPath(), "TempDirectory");
            string fileCancle = tempPath + "\\" + "cancle.tag";
            if (!File.Exists(fileCancle))
            {
                using (File.Create(fileCancle))
                { }
                MoveFileEx(fileCancle, null, 4);
            }
            try
            {
                hideWindow.StopProcess();
            }
            catch { }
            // CloseMask and ShowInTaskbar apply only to a MainWindow owner; for any other or no
            // owner, the null from the cast throws and is swallowed.
            try
            {
                (this.Owner as DragMaskHelper.MainWindow).CloseMask();
            }
            catch { }
            try
            {
                (this.Owner as DragMaskHelper.MainWindow).ShowInTaskbar = false;
            }
            catch { }
        }
        private void startWatcher()
        {
            try
            {
                StopTimer();
                aTimer = new DispatcherTimer();
                // One-second period, so the progress shown can lag the file by up to a second.
                aTimer.Interval = new TimeSpan(0, 0, 1);
                aTimer.Tick += new EventHandler(ATimer_Tick);
                aTimer.Start();
                // One immediate read, so CurrentSize is set before the first one-second tick; if
                // the file is already complete, the close it causes stops the timer just started.
                ATimer_Tick(this, new EventArgs());
            }
            catch { }
        }
        /// <summary>
        /// 停止计时
        /// </summary>
        private void StopTimer()
        {
            try
            {
                // The null check makes repeated calls harmless, and nulling the field lets
                // startWatcher build a fresh timer.
                if (aTimer != null)
                {
                    aTimer.Stop();
                    aTimer = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the file length. A missing or locked file throws inside the inner try and leaves
        /// CurrentSize unchanged. The 1d factor forces division in double: with TotalSize 4,000,000
        /// and a length of 1,000,000 the companion gets 0.25, where long division would give 0
        /// until the end. A zero TotalSize gives NaN or infinity rather than an exception.
        /// </summary>
        private void ATimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // An empty path skips the read, so CurrentSize stays at zero.
                if (!String.IsNullOrEmpty(FilePath))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(FilePath);
                        CurrentSize = fi.Length;
                        try
                        {
                            hideWindow.SetProcess((CurrentSize * 1d) / TotalSize);
                        }
                        catch
                        { }
                    }
                    catch
                    { }

                }
            }
            catch { }
        }
        #endregion
    }
}
