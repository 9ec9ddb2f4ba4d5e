/*
 * Hosts the portal in a borderless WPF window backed by WebView2. Each constructor stores the
 * start address, then starts the asynchronous browser setup, which ends by navigating there. Once
 * the native handle exists, the window is excluded from screen capture. Ctrl+S and Ctrl+P are
 * blocked both in WPF and inside pages, and the title bar handlers supply the window's own chrome.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EvleVex
{
    public partial class MainWindow : Window
    {
        // ثوابت حماية النوافذ من التقاط الشاشة
        private const uint WDA_EXCLUDEFROMCAPTURE = 0x00000011;

        /// <summary>
        /// This Win32 call sets how capture tools may show the window, and its return value is
        /// ignored.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint SetWindowDisplayAffinity(IntPtr hwnd, uint dwAffinity);

        private string _targetUrl;

        public MainWindow()
        {
            InitializeComponent();
            _targetUrl = "https://learning-portal.example/?dev=YOUR_DEV_PASS"; // رابط احتياطي
            // InitializeWebView is async void, so the constructor returns before the browser is
            // ready, and failures are reported only by that method's own catch.
            InitializeWebView();
            this.PreviewKeyDown += MainWindow_PreviewKeyDown;
        }

        public MainWindow(string targetUrl)
        {
            InitializeComponent();
            _targetUrl = targetUrl; 
            InitializeWebView();
            this.PreviewKeyDown += MainWindow_PreviewKeyDown;
        }

        // حماية الاختصارات الداخلية داخل الموقع
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The check requires Control alone, so Ctrl+Shift+S or Ctrl+Alt+P pass through.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.S || e.Key == Key.P)
                {
                    e.Handled = true;
                }
            }
        }

        private async void InitializeWebView()
        {
            try
            {
                CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(
                    "--enable-gpu-rasterization --enable-oop-rasterization --enable-zero-copy"
                );

                string defaultAppDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UpScaleApp_Data");
                // The folder is the user-data location, so cookies and saved passwords persist
                // across runs in one profile.
                var env = await CoreWebView2Environment.CreateAsync(null, defaultAppDataPath, options);

                // This must finish first, because CoreWebView2 is null until initialization
                // completes.
                await videoPlayer.EnsureCoreWebView2Async(env);

                videoPlayer.CoreWebView2.Settings.IsPasswordAutosaveEnabled = true;
                videoPlayer.CoreWebView2.Settings.IsGeneralAutofillEnabled = true;
                videoPlayer.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false; 

                // Any exception from this setting is swallowed so that the rest of the setup still
                // runs.
                try { videoPlayer.CoreWebView2.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.Print | CoreWebView2PdfToolbarItems.Save | CoreWebView2PdfToolbarItems.SaveAs; } catch {}

                // This script runs in each new document before page scripts. It flags the page as
                // hosted here and cancels Ctrl+S and Ctrl+P in either letter case, alongside
                // MainWindow_PreviewKeyDown.
                await videoPlayer.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"
                    window.isUpScaleApp = true;
                    window.addEventListener('keydown', function(e) {
                        if (e.ctrlKey && (e.key === 's' || e.key === 'p' || e.key === 'S' || e.key === 'P')) {
                            e.preventDefault();
                        }
                    });
                ");

                videoPlayer.CoreWebView2.NavigationCompleted += (sender, args) =>
                {
                    // The event fires for failed navigations too, so the overlay hides once the
                    // first attempt ends.
                    LoadingOverlay.Visibility = Visibility.Collapsed;
                };

                videoPlayer.CoreWebView2.NewWindowRequested += (sender, e) =>
                {
                    // Handling the request stops WebView2 from opening its own pop-up. Portal
                    // links load in this view, http, https or mailto links go to the system
                    // handler, and other schemes are dropped.
                    e.Handled = true;
                    if (e.Uri.Contains("learning-portal.example"))
                    {
                        videoPlayer.CoreWebView2.Navigate(e.Uri);
                    }
                    else if (Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri external) &&
                             (external.Scheme == Uri.UriSchemeHttp || external.Scheme == Uri.UriSchemeHttps || external.Scheme == Uri.UriSchemeMailto))
                    {
                        Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
                    }
                };

                // 💡 فتح الرابط المأخوذ من التطبيق الرئيسي (سواء كان دخول عادي أو نظام مشروط للفيديو)
                videoPlayer.CoreWebView2.Navigate(_targetUrl);
            }
            catch (Exception ex)
            {
                // The window stays open after this message is shown.
                MessageBox.Show($"خطأ في تهيئة المتصفح: {ex.Message}");
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle only exists from this point on, which is why the affinity is applied here
            // rather than in the constructor.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowDisplayAffinity(hwnd, WDA_EXCLUDEFROMCAPTURE);
        }

        private void LoadingOverlay_Loaded(object sender, RoutedEventArgs e)
        {
            // If the resource is missing, TryFindResource returns null and the spin animation is
            // skipped.
            var storyboard = (System.Windows.Media.Animation.Storyboard)TryFindResource("SpinStoryboard");
            storyboard?.Begin();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) { this.DragMove(); }
        }

        /// <summary>
        /// This ends the whole application, not just this window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) { Application.Current.Shutdown(); }
        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal) { this.WindowState = WindowState.Maximized; } else { this.WindowState = WindowState.Normal; }
        }
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.WindowState = WindowState.Minimized; }
    }
}
