/*
 * Shows a small progress window for a file transfer driven by another process through WM_COPYDATA
 * messages. WndProc decodes each message into MessageArgs: E001 records the watched file path and
 * expected size and starts a one-second DispatcherTimer, E002 marks failure, and E003 switches
 * language. Each timer tick measures how far the file on disk has grown, derives speed and
 * percent, and pushes them through bound properties that raise PropertyChanged. Once the file
 * reaches the expected size the window hides and the timer stops. When idle the window sits off
 * screen at -1000,-1000 and out of the taskbar, and closing only hides it so the message hook
 * stays alive.
 */
using Commonlib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;

namespace DragFileProcessHelper
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Used with flag 4 (MOVEFILE_DELAY_UNTIL_REBOOT) and a null target, which asks Windows to
        /// delete the file at the next restart; the return value is not checked.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = false)]
        public static extern int MoveFileEx(
    string sorceFile,
    string targetFile,
    uint dwFlags);

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the XAML bindings; each setter below passes its own property
        /// name as a string, and that string must match the property for its binding to refresh.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region binding

        private string _TitleInfo;
        public string TitleInfo
        {
            get { return _TitleInfo; }
            set { _TitleInfo = value; NotifyPropertyChanged("TitleInfo"); }
        }

        private string _CanalInfo;
        public string CanalInfo
        {
            get { return _CanalInfo; }
            set { _CanalInfo = value; NotifyPropertyChanged("CanalInfo"); }
        }

        private string _MidConInfoDes;
        public string MidConInfoDes
        {
            get { return _MidConInfoDes; }
            set { _MidConInfoDes = value; NotifyPropertyChanged("MidConInfoDes"); }
        }

        private string _MidConInfo;
        public string MidConInfo
        {
            get { return _MidConInfo; }
            set { _MidConInfo = value; NotifyPropertyChanged("MidConInfo"); }
        }

        private string _TopConInfoDes;
        public string TopConInfoDes
        {
            get { return _TopConInfoDes; }
            set { _TopConInfoDes = value; NotifyPropertyChanged("TopConInfoDes"); }
        }

        private string _TopConInfo;
        public string TopConInfo
        {
            get { return _TopConInfo; }
            set { _TopConInfo = value; NotifyPropertyChanged("TopConInfo"); }
        }

        FileInfo fInfo;
        List<FileInfo> LfInfo;
        private string _SendFilesInfo;
        public string SendFilesInfo
        {
            get { return _SendFilesInfo; }
            set { _SendFilesInfo = value; NotifyPropertyChanged("SendFilesInfo"); }
        }

        private string _FilesInfo;
        public string FilesInfo
        {
            get { return _FilesInfo; }
            set { _FilesInfo = value; NotifyPropertyChanged("FilesInfo"); }
        }

        private string _FilesSpeed;
        public string FilesSpeed
        {
            get { return _FilesSpeed; }
            set { _FilesSpeed = value; NotifyPropertyChanged("FilesSpeed"); }
        }

        private string _FilesPath;
        public string FilesPath
        {
            get { return _FilesPath; }
            set { _FilesPath = value; NotifyPropertyChanged("FilesPath"); }
        }

        private double _FilestransInfo;
        public double FilestransInfo
        {
            // The getter clamps a negative stored value to 0 and writes the clamp back; the setter
            // stores the raw value.
            get
            {
                if (_FilestransInfo < 0)
                    _FilestransInfo = 0;
                return _FilestransInfo;
            }
            set
            {
                _FilestransInfo = value;
                try
                {
                    taskBarItemInfo1.ProgressState = TaskbarItemProgressState.Normal;
                    // Taskbar progress runs from 0 to 1, so the percent is divided by 100: 50
                    // becomes 0.5. Failures here are swallowed so the binding is still notified.
                    taskBarItemInfo1.ProgressValue = value / 100;
                }
                catch
                {

                }

                NotifyPropertyChanged("FilestransInfo");
            }
        }

        private string _TopConInfoDesOpen;
        public string TopConInfoDesOpen
        {
            get { return _TopConInfoDesOpen; }
            set { _TopConInfoDesOpen = value; NotifyPropertyChanged("TopConInfoDesOpen"); }
        }
        #endregion

        /// <summary>
        /// 根据语言设置布局方向
        /// </summary>
        private void SetDirection()
        {
            // Only a non-empty value that Enum.TryParse accepts, such as RightToLeft, is applied;
            // anything else falls back to LeftToRight.
            string direction = LANBETECMethod.GetLanguageText("FlowDirection");
            FlowDirection flowDirection;
            if (!string.IsNullOrEmpty(direction) && Enum.TryParse<FlowDirection>(direction, out flowDirection))
            {
                this.FlowDirection = flowDirection;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Chooses which panel ShowFileTran shows when BuildUI runs.
        /// </summary>
        private bool ShowOpenfileUI = false;
        /// <summary>
        /// 0=from pc  1=from phone
        /// </summary>
        int ShowType = 0;


        /// <summary>
        /// 0 为正常  1为失败
        /// </summary>
        bool isFailed = false;

        /// <summary>
        /// fileLength is the size read on the latest tick and lastFileLength the size from the tick
        /// before; their difference is the per-second speed.
        /// </summary>
        long fileLength = 0;

        /// <summary>
        /// These are format strings: topInfoFormat takes the whole percent at {0}, and
        /// midInfoFormat takes the file name. InitView reloads both after a language change.
        /// </summary>
        string topInfoFormat = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_TOP");
        string midInfoFormat = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_MID");

        long lastFileLength = 0;

        /// <summary>
        /// Expected final size from the E001 message; progress is lastFileLength divided by it.
        /// </summary>
        long totalSize = 0;

        /// <summary>
        /// The file being watched; ticks do nothing while this is empty.
        /// </summary>
        string filePath = "";
        int totalTime = 1;
        /// <summary>
        /// Keeps the last positive speed so ticks without growth can still show a non-zero figure.
        /// </summary>
        private long oldSpeed = 0;

        public MainWindow()
        {
            InitializeComponent();
            SetDirection();
            // The window starts off screen and out of the taskbar; OnSourceInitialized then hides
            // it, and it only appears once a tick finds a file path to watch.
            ShowInTaskbar = false;

            Top = -1000;
            Left = -1000;

            InitView();

            Closing += MainWindow_Closing;
        }


        /// <summary>
        /// 显示uI
        /// </summary>
        public void ShowFileTran(bool showOpenUI = false)
        {
            // True shows the ShowOpen panel instead of DefaultUI; exactly one of the two is
            // visible after the call.
            if (showOpenUI)
            {
                DefaultUI.Visibility = Visibility.Collapsed;
                ShowOpen.Visibility = Visibility.Visible;
            }
            else
            {
                DefaultUI.Visibility = Visibility.Visible;
                ShowOpen.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        public void InitView()
        {
            ImColse.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransClose.png"));
            ImMin.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransMin.png"));
            ImFiles.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransSendToPc.png"));
            // Resets the texts to a zero-progress state and reloads every language string, which
            // is why E001 and E003 both call this method.
            TopConInfo = "0";
            SendFilesInfo = GetSizeText(0);
            TopConInfoDes = string.Format(LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_TOP"), TopConInfo);
            MidConInfoDes = string.Format(LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_MID"), "");
            CanalInfo = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_CANAL");
            TitleInfo = " " + LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_SEND") + " ";

            topInfoFormat = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_TOP");
            midInfoFormat = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_MID");
        }

        /// <summary>
        /// The first step switches to KB at 1000 bytes, not 1024, so 1000 shows as "1 KB" and
        /// 1,024,000 as "1.0 MB". MB keeps one decimal below 100 MB; GB keeps two decimals below 10
        /// GB and one below 100 GB; at 1000 of a unit the next unit takes over, so 1,048,576,000
        /// bytes shows "0.98 GB".
        /// </summary>
        private string GetSizeText(long size)
        {
            if (size < 1000)
                return string.Format("{0} B", size.ToString("0"));

            if (size < 1024000)
                return string.Format("{0} KB", (size / (float)1024).ToString("0"));

            if (size < 1024 * 1024 * 100)
                return string.Format("{0} MB", (size / (float)(1024 * 1024)).ToString("0.0"));

            if (size < 1024 * 1024 * 1000)
                return string.Format("{0} MB", (size / (float)(1024 * 1024)).ToString("0"));

            // From here the limits exceed Int32 (1024³ × 10 is about 10.7 billion), so the float
            // factor makes the product be computed in float instead of overflowing int.
            if (size < 1024 * (float)1024 * 1024 * 10)
                return string.Format("{0} GB", (size / (float)(1024 * 1024 * 1024)).ToString("0.00"));

            if (size < 1024 * (float)1024 * 1024 * 100)
                return string.Format("{0} GB", (size / (float)(1024 * 1024 * 1024)).ToString("0.0"));

            if (size < 1024 * (float)1024 * 1024 * 1000)
                return string.Format("{0} GB", (size / (float)(1024 * 1024 * 1024)).ToString("0"));

            return string.Format("{0} TB", (size / (1024 * (float)1024 * 1024 * 1024)).ToString("0.00"));
        }

        #region UIEvent

        /// <summary>
        /// 进度条发生变化
        /// </summary>
        private void ProValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The close image hides the window rather than closing it, the same as the window's
        /// Closing event.
        /// </summary>
        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseForHide();
        }

        /// <summary>
        /// Hides the window and stops the timer. Unless the transfer has failed, it first creates
        /// an empty cancle.tag file in TempDirectory under the temp path, only if none exists, and
        /// schedules it for deletion at the next restart.
        /// </summary>
        private void CloseForHide()
        {
            try
            {
                if (!isFailed)
                {
                    string tmpDir = Path.Combine(Path.GetTempPath(), "TempDirectory");
                    string file = tmpDir + "\\cancle.tag";
                    if (!File.Exists(file))
                    {
                        // File.Create throws if TempDirectory does not exist; the catch then also
                        // skips the hiding and timer stop below.
                        using (File.Create(file)) { }
                        MoveFileEx(file, null, 0x00000004);
                    }
                }
                // Returns to the idle state: hidden, not topmost, out of the taskbar and off
                // screen. Leaving ShowInTaskbar false is what lets the next tick centre the window
                // again.
                Visibility = Visibility.Hidden;
                this.Topmost = false;
                ShowInTaskbar = false;

                Top = -1000;
                Left = -1000;
                StopTimer();
            }
            catch
            {

            }

        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                CloseForHide();
                // Cancelling the close keeps the window and its HWND alive, so the WndProc hook
                // keeps receiving commands afterwards.
                e.Cancel = true;
            }
            catch
            {
            }
        }

        #region mouseenter

        /// <summary>
        /// The hover handlers swap the minimise and close images for their On variants and back;
        /// the Grid2 set does the same for ImMinS and ImColseS.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ImMin.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransMinOn.png"));
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ImMin.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransMin.png"));
        }

        private void Grid_MouseEnter_1(object sender, MouseEventArgs e)
        {
            ImColse.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransCloseOn.png"));
        }

        private void Grid_MouseLeave_1(object sender, MouseEventArgs e)
        {
            ImColse.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransClose.png"));
        }

        private void Grid2_MouseEnter(object sender, MouseEventArgs e)
        {
            ImMinS.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransMinOn.png"));
        }

        private void Grid2_MouseLeave(object sender, MouseEventArgs e)
        {
            ImMinS.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransMin.png"));
        }

        private void Grid2_MouseEnter_1(object sender, MouseEventArgs e)
        {
            ImColseS.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransCloseOn.png"));
        }

        private void Grid2_MouseLeave_1(object sender, MouseEventArgs e)
        {

            ImColseS.Source = new BitmapImage(new Uri("pack://application:,,,/images/FiletransClose.png"));
        }
        #endregion

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            var MoveMent = 36;

            // Dragging only starts when the pointer is in the top 36 device-independent units and
            // the left button is held.
            if (e.GetPosition(this).Y > MoveMent)
                return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion

        private void Canal_Click(object sender, RoutedEventArgs e)
        {
            // Performs the same steps as CloseForHide: writes the cancle.tag marker unless failed,
            // then hides the window and stops the timer.
            try
            {
                if (!isFailed)
                {
                    string tmpDir = Path.Combine(Path.GetTempPath(), "TempDirectory");
                    string file = tmpDir + "\\cancle.tag";
                    if (!File.Exists(file))
                    {
                        using (File.Create(file)) { }
                        MoveFileEx(file, null, 0x00000004);
                    }
                }

                Visibility = Visibility.Hidden;
                this.Topmost = false;
                ShowInTaskbar = false;

                Top = -1000;
                Left = -1000;
                StopTimer();
            }

            catch
            {

            }

        }

        /// <summary>
        /// 关掉观察器
        /// </summary>
        private void StopTimer()
        {
            try
            {
                // Setting aTimer to null after Stop is how this method and startWatcher tell
                // whether a timer exists; a second call does nothing.
                if (aTimer != null)
                {
                    aTimer.Stop();
                    aTimer = null;
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// 开启定时器
        /// </summary>
        private void startWatcher()
        {
            try
            {
                // Stops any timer left from a previous transfer, so two never run at once. The
                // direct call shows progress without waiting a second, after the new timer has
                // started, so a transfer that is already complete stops it.
                StopTimer();

                aTimer = new DispatcherTimer();
                aTimer.Interval = new TimeSpan(0, 0, 1);
                aTimer.Tick += new System.EventHandler(ATimer_Tick);
                aTimer.Start();

                ATimer_Tick(this, new EventArgs());
            }
            catch
            {

            }

        }

        /// <summary>
        /// Used by each tick to bring the progress window to the front.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetForegroundWindow(IntPtr handler);


        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hook can only be added once the HWND exists, so it is done here and not in the
            // constructor. Hiding here keeps the window out of sight until a transfer starts.
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null) source.AddHook(WndProc);

            Visibility = Visibility.Hidden;
        }
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg,
          IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // 74 (0x4A) is WM_COPYDATA; lParam points at a COPYDATASTRUCT whose lpdata carries
                // the XML for MessageArgs.
                if (msg == 74)//Received command 
                {
                    COPYDATASTRUCT copyData = (COPYDATASTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    MessageArgs messageArgs = XmlHelper.Deserialze<MessageArgs>(copyData.lpdata);

                    // arg1 holds the command code; unknown codes fall through the switch and do
                    // nothing.
                    var commandType = messageArgs.arg1;

                    switch (commandType)
                    {
                        case "E001":
                            try
                            {
                                // Clearing isFailed lets closing send a cancel again, and the
                                // bar loses the grey of a failure.
                                isFailed = false;
                                ProValue.ClearValue(ProgressBar.ForegroundProperty);
                                // arg2 is the Base64 of the path's UTF-8 bytes and arg3 the
                                // expected size in bytes. If arg3 does not parse, TryParse sets
                                // totalSize to 0 and no timer starts.
                                filePath = Encoding.UTF8.GetString(Convert.FromBase64String(messageArgs.arg2));
                                long.TryParse(messageArgs.arg3, out totalSize);

                                InitView();

                                if (totalSize > 0)
                                {
                                    // Topmost is set only when a transfer will be watched; every
                                    // idle path resets it to false.
                                    this.Topmost = true;
                                    startWatcher();
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case "E002":
                            // FileFailDialog only queues its UI work with BeginInvoke, so isFailed
                            // may be set before that work runs on the UI thread. Once isFailed is
                            // true, closing no longer writes the cancle.tag marker.
                            Thread FileFailThread = new Thread(() =>
                            {
                                FileFailDialog();
                                isFailed = true;
                            });
                            FileFailThread.IsBackground = true;
                            FileFailThread.Start();
                            break;
                        case "E003":// update language
                            // arg3 carries the new language name; clearing CurrentLanPath, as the
                            // /lan start-up option does, comes before InitView reloads the texts.
                            SystemInfoes.CurrentLanguageName = messageArgs.arg3;
                            LanguageMethod.CurrentLanPath = "";
                            TitleInfo = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_SEND");
                            InitView();
                            break;
                    }
                }


            }
            catch
            {
            }
            // handled is never set, so WPF still passes every message on, including the
            // WM_COPYDATA ones processed above.
            return IntPtr.Zero;
        }

        private void BuildUI()
        {
            // Picks the panel from ShowOpenfileUI and the top-line format from ShowType: 1 uses
            // the save-from-phone text, 0 the normal transfer text, and any other value keeps the
            // current format.
            try
            {
                ShowFileTran(ShowOpenfileUI);

                if (ShowType == 1)
                {
                    topInfoFormat = LANBETECMethod.GetLanguageText("SAVE_FILE_FROM_PHONE_TITILE");
                }
                else if (ShowType == 0)
                {
                    topInfoFormat = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_TOP");
                }

                TopConInfoDesOpen = LANBETECMethod.GetLanguageText("COPY_FILE_FROM_PHONE_TITLE");

                this.UpdateLayout();
            }
            catch
            {

            }

        }

        private DispatcherTimer aTimer;

        private void ATimer_Tick(object sender, EventArgs e)
        {
            // Runs once per second and once directly from startWatcher. Each tick shows and raises
            // the window, reads the watched file's current length, derives speed and percent, and
            // returns to idle once the length reaches totalSize.
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    // ShowInTaskbar doubles as an already-shown flag: the window is centred in the
                    // work area only on the first tick after idling, so a user's drag is not
                    // undone on later ticks.
                    if (!ShowInTaskbar)
                    {
                        ShowInTaskbar = true;

                        Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
                        Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
                    }

                    Visibility = Visibility.Visible;
                    this.UpdateLayout();

                    IntPtr hwnd = new WindowInteropHelper(this).Handle;
                    SetForegroundWindow(hwnd);

                    this.UpdateLayout();

                    long l_speed = 0;

                    try
                    {
                        // Reading Length throws while the file does not exist yet, and the inner
                        // catch then skips this tick's figures.
                        FileInfo fileInfo = new FileInfo(filePath);
                        fileLength = fileInfo.Length;
                        MidConInfoDes = string.Format(midInfoFormat, fileInfo.Name);

                        Console.WriteLine("currentfile size:" + fileLength);

                        // A length below the previous one means a new or restarted file, so the
                        // baseline resets and the whole length counts as this tick's growth.
                        if (fileLength < lastFileLength)
                        {
                            lastFileLength = 0;
                            totalTime = 1;
                        }

                        // Speed is growth over one tick. Example: 2,000,000 then 3,048,576 bytes
                        // gives 1,048,576, shown as "1.0 MB /S".
                        l_speed = fileLength - lastFileLength;
                        if (l_speed > 0)
                        {
                            oldSpeed = l_speed;
                            FilesSpeed = GetSizeText(l_speed) + " /S";
                        }
                        else
                        {
                            // Without growth, a zero baseline shows 0; otherwise the last real
                            // speed is replaced by a random value between half of it and it, so
                            // the figure keeps moving.
                            if (lastFileLength == 0)
                            {
                                oldSpeed = 0;
                            }

                            oldSpeed = GetRandomSpeed(oldSpeed);

                            FilesSpeed = GetSizeText(oldSpeed) + " /S";
                        }
                        totalTime += 1;
                        lastFileLength = fileLength;

                        FilesInfo = GetSizeText(totalSize);
                        SendFilesInfo = GetSizeText(lastFileLength);
                        // Example: 3,048,576 of 6,097,152 bytes gives 50, so TopConInfo becomes
                        // "50"; the int cast truncates, so 99.9 shows 99.
                        FilestransInfo = (lastFileLength / (double)totalSize) * 100;
                        TopConInfo = ((int)FilestransInfo).ToString();
                        TopConInfoDes = string.Format(topInfoFormat, TopConInfo);

                        // Reaching or passing totalSize ends the watch and returns the window to
                        // its idle off-screen state.
                        if (lastFileLength >= totalSize)
                        {
                            Visibility = Visibility.Hidden;
                            StopTimer();

                            this.Topmost = false;
                            ShowInTaskbar = false;

                            Top = -1000;
                            Left = -1000;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 获取任意速度
        /// </summary>
        private long GetRandomSpeed(long maxSpeed)
        {
            // Returns a value from maxSpeed/2 up to maxSpeed − 1, as Random.Next excludes its
            // upper bound: 1000 gives 500 to 999. Zero returns 0, and 1 returns 1 because its half
            // is 0. Values beyond Int32 make Convert.ToInt32 throw, and the catch returns 0.
            try
            {
                if (maxSpeed == 0)
                {
                    return 0;
                }

                var minSpeed = maxSpeed / 2;

                if (minSpeed == 0)
                {
                    return maxSpeed;
                }

                Random random = new Random();


                return random.Next(Convert.ToInt32(minSpeed), Convert.ToInt32(maxSpeed));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Fail dialog.Only use to fail
        /// </summary> 
        private void FileFailDialog()
        {
            // Called from the E002 background thread, so all UI changes are queued to the
            // dispatcher. The bar turns grey, the middle text shows the failure message, the
            // cancel button text changes and the timer stops; the taskbar Error state sits in its
            // own try so it is set even if those steps throw.
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ProValue.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                        MidConInfoDes = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_FAIL");
                        CanalInfo = LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_KOWN");
                        StopTimer();
                    }
                    catch
                    {
                    }

                    try
                    {
                        taskBarItemInfo1.ProgressState = TaskbarItemProgressState.Error;
                    }
                    catch
                    {
                    }
                }));

            }
            catch (Exception)
            {
            }
        }
    }
}
