/*
 * Runs startup for a single-instance tray application. A named mutex decides whether this process
 * is the first copy; a launch with arguments only saves them to a file and exits, and a first copy
 * without administrator rights relaunches itself elevated and exits. An elevated first copy
 * creates the tray icon, initializes secure settings and the VPN connection, awaits an update
 * check, and then shows the login window and starts listening for a registered window message.
 * Later copies post that message to windows titled Main or Login so the running copy brings its
 * window forward, and exit releases the icon, menu and mutex.
 */
using Telsavex.Core.Security;
using Telsavex.Core.Services;
using Telsavex.Core.Utils;
using QUABERIA.App.ViewModels;
using QUABERIA.App.Views;
using ObnoRel.Helper;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using System.Data;
using Application = System.Windows.Application;
using Forms = System.Windows.Forms;



namespace QUABERIA.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created once when the type is initialized and shared by every caller through the static
        /// property.
        /// </summary>
        public static AppState State { get; } = new();

        const string MAIN_VIEW_NAME = "MainWindow";
        /// <summary>
        /// RegisterWindowMessage returns the same id in every process for the same string, so a
        /// second copy can post this message and the first copy recognizes it in HandleMessage.
        /// </summary>
        private static readonly int ShowAppMessage = RegisterWindowMessage("show_QUABERIA");
        private static Mutex _mutex;
        /// <summary>
        /// True only when this process created the mutex and so owns it; OnExit releases the mutex
        /// only in that case, since releasing a mutex the thread does not own throws.
        /// </summary>
        private static bool _ownsMutex;
 

        private void NotifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right click while the menu is open hides it rather than closing it, so the
                // same instance is reused by the next ShowTrayMenu.
                if (_trayMenu != null && _trayMenu._isTrayMenuOpen)
                {
                    // 오른쪽 버튼을 눌렀을 때 메뉴가 열려 있으면 닫기
                    _trayMenu.Hide();
                    _trayMenu._isTrayMenuOpen = false; // 플래그 초기화
                    return;
                }

                // 메뉴가 닫혀 있으면 메뉴를 연다
                ShowTrayMenu();
                // ShowTrayMenu has just created the menu if it was null, so the flag can be set
                // directly here.
                _trayMenu._isTrayMenuOpen = true; // 메뉴가 열림 플래그 설정
            }
        }

        private void ShowTrayMenu()
        {
            // 메뉴가 이미 null이라면 새로 생성
            if (_trayMenu == null)
            {
                _trayMenu = new TrayMenu();
                // Once the menu is closed (for example in OnExit), this handler clears the field,
                // so the next right click builds a fresh menu.
                _trayMenu.Closed += (s, e) => _trayMenu = null; // 메뉴가 닫히면 _trayMenu를 null로 설정
            }

            // 마우스 커서의 위치를 가져옵니다.
            ScaleParseHelper.getMouseCursorPosition(out System.Drawing.Point cursorPos);

            // 메뉴의 위치를 트레이 아이콘의 위치에 맞게 설정합니다.
            _trayMenu.Left = cursorPos.X - _trayMenu.Width;  // 커서의 X 좌표 왼쪽에 메뉴 표시
            // The menu is placed up and to the left of the cursor, for example a cursor at (1800,
            // 1050) with a 200×150 menu gives Left 1600 and Top 910.
            _trayMenu.Top = cursorPos.Y - _trayMenu.Height + 10;  // 커서의 Y 좌표 위에 메뉴 표시


            // 메뉴를 최상위로 설정하고 포커스를 설정
            _trayMenu.Topmost = true;
            _trayMenu.Show();

            _trayMenu.Activate();  // 강제로 활성화
            _trayMenu.Focusable = true;  // 포커스 가능하게 설정
            _trayMenu.Focus();  // 포커스 강제로 설정
        }

        private void ShowMainWindow()
        {
            if (Current.MainWindow == null) return;
            
            // 메인 창이 숨겨져 있다면 표시
            if (!Current.MainWindow.IsVisible)
            {
                Current.MainWindow.Show();
            }

            // 창이 최소화 상태라면 일반 상태로 변경
            if (Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            }

            // 메인 창을 활성화
            Current.MainWindow.Activate();
        }

        public Forms.NotifyIcon TrayIcon => _notifyIcon;
        public TrayMenu TrayMenu => _trayMenu;

        private LoginWindow _window;
        private Forms.NotifyIcon _notifyIcon;
        private TrayMenu _trayMenu;
        public bool _isExit = false;

        /// <summary>
        /// The RelayCommand attribute makes the toolkit generate a command for this method, so tray
        /// menu bindings can call it.
        /// </summary>
        [RelayCommand]
        private async void ExitApp()
        {
            // VPN 연결 해제
            await VpnConnection.Instance?.DisconnectAsync();
            
            _isExit = true;
            // The icon is null when tray creation failed at startup, so it is checked before it is
            // hidden.
            if (_notifyIcon != null)
                _notifyIcon.Visible = false;
            Application.Current.Shutdown();
        }

        // DllImport로 윈도우 메시지 처리용
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        protected override async void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // Requests initial ownership; if another copy already holds the name, createdNew is
            // false and this thread does not get ownership.
            _mutex = new Mutex(true, "QUABERIA", out createdNew);
            _ownsMutex = createdNew;

            // 커맨드 라인 인수가 있으면 처리
            if (e.Args.Length > 0)
            {
                // Arguments are handled before the instance check, so an argument launch saves its
                // command even while another copy runs, and it does not activate that copy.
                ProcessArguments(e.Args);
                Shutdown(); // 인수가 포함된 경우 항상 종료
                return;
            }

            if (!createdNew)
            {
                // The running copy brings its own window forward when it receives the posted
                // message, and this copy then exits.
                ActivateExistingInstance();
                Shutdown();
                return;
            }

            // 관리자 권한 체크
            if (!IsRunAsAdministrator())
            {
                // 재실행된 복사본이 뮤텍스를 얻도록 먼저 닫는다
                _mutex.Dispose();
                // If this copy kept the mutex, the elevated copy would see createdNew as false and
                // would only signal this copy before exiting.
                _ownsMutex = false;
                // 자동으로 관리자 권한으로 재실행
                RestartAsAdmin();
                // 재실행 성공 여부와 관계없이 이 복사본은 종료
                Shutdown();
                return;
            }

            base.OnStartup(e);

            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                _notifyIcon = new Forms.NotifyIcon
                {
                    Icon = new System.Drawing.Icon(System.IO.Path.Combine(baseDir, "Assets", "Icon.ico")),
                    Visible = true,
                    Text = "QUABERIA"
                };

                _notifyIcon.MouseDown += NotifyIcon_MouseDown;
                _notifyIcon.DoubleClick += (s, args) => ShowMainWindow();
            }
            catch
            {
                // A failure leaves the app running without a tray icon; ExitApp and OnExit both
                // allow a null icon.
                LogManager.Instance.Log($"트레이 생성 오류 발생");
                _notifyIcon = null;
            }

            // SecureSettings 초기화 추가
            SecureSettings.Initialize(new SecureOptions
            {
                BrandName = "QUABERIA",
                HomeURL = "https://www.vendor.example",
                AdmURL = "https://adm.vendor.example",
                Entropy = Encoding.UTF8.GetBytes("<ENTROPY_PLACEHOLDER>"),
                Scope = DataProtectionScope.LocalMachine, 
                DefaultConnectSelected = "사용 안함",
                DefaultDisConnectSelected = "사용 안함",
                AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            });

            VpnConnection.Initialize("QUABERIA");
            var settings = new SettingManager("QUABERIA");
            // The login window is created only after this await completes.
            await settings.CheckForUpdatesAsync("Updater", 1);
            // 로그인 윈도우 생성
            StartWindow();
        }

        private static void ActivateExistingInstance()
        {
            // Both titles are searched because the running copy may show either window; the login
            // window gets the title Login in StartWindow.
            IntPtr hWnd = FindWindow(null, "Main");
            if (hWnd != IntPtr.Zero)
            {
                // 이미 실행 중인 인스턴스에 메시지 전송
                PostMessage(hWnd, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);
            }

            hWnd = FindWindow(null, "Login");
            if (hWnd != IntPtr.Zero)
            {
                // 이미 실행 중인 인스턴스에 메시지 전송
                PostMessage(hWnd, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private bool IsRunAsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Verb runas with UseShellExecute asks Windows for elevation; a refused prompt throws,
        /// which is logged here, and the caller exits either way.
        /// </summary>
        private static bool RestartAsAdmin()
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = Process.GetCurrentProcess().MainModule.FileName,
                    UseShellExecute = true,
                    Verb = "runas"
                };

                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("[Elevate] " + ex);
                return false;
            }
        }

        private void StartWindow()
        {
            _window = new LoginWindow
            {
                Title = "Login",
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            _window.Show();
            // Setting Topmost briefly and then clearing it brings the new window to the front
            // without keeping it above other windows.
            _window.Topmost = true;
            _window.Activate();
            _window.Topmost = false;

            // The handler is added only after the login window exists, so a message posted earlier
            // goes unhandled.
            ComponentDispatcher.ThreadPreprocessMessage += HandleMessage;
        }

        private static void ProcessArguments(string[] args)
        {
            try
            {
                // 커맨드 라인 인수 파일에 저장
                string argsText = string.Join(" ", args);
                string keyPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Key");
                string commandPath = System.IO.Path.Combine(keyPath, "Command.txt");

                // 디렉토리가 없으면 생성
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(commandPath));

                // 명령어 저장
                File.WriteAllText(commandPath, argsText);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log($"[Args][Fail] {e.Message}");
            }
        }

        private void HandleMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message == ShowAppMessage)
            {
                // The first loaded window is chosen, and MainWindow is used only when no window is
                // loaded.
                var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsLoaded)
                             ?? Application.Current.MainWindow;

                if (window == null)
                    return;

                // 강제로 보이게
                if (window.Visibility != Visibility.Visible)
                    window.Visibility = Visibility.Visible;

                // 최소화 상태 복귀
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;

                // 최상단 강제 활성화
                if (window != null)
                {
                    var oldTop = window.Topmost;
                    window.Topmost = true;
                    window.Activate();
                    // The earlier Topmost value is restored after activation so that a normal
                    // window does not stay always on top.
                    window.Topmost = oldTop;
                }

                // Marks the message as handled so it is not passed on to further processing.
                handled = true;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 메시지 핸들러 제거
            ComponentDispatcher.ThreadPreprocessMessage -= HandleMessage;

            // Disposing the icon removes it from the notification area at shutdown.
            _notifyIcon?.Dispose();
            _trayMenu?.Close();
            if (_ownsMutex)
            {
                _mutex?.ReleaseMutex();
            }
            _mutex?.Dispose();
            base.OnExit(e);
        }
    }
}
