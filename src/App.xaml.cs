using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Windows;

namespace EvleVex
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            string defaultUrl = "https://learning-portal.example/login?dev=YOUR_DEV_PASS";

            // 💡 التقاط الرابط العميق في حالة فتح البرنامج من المتصفح مباشرة
            if (e.Args.Length > 0 && e.Args[0].StartsWith("upscale://"))
            {
                string rawData = e.Args[0].Replace("upscale://", "").Trim('/');
                // A limit of 2 keeps any later '~' inside the playback info, so "a~b~c" gives "a"
                // and "b~c".
                string[] parts = rawData.Split(new[] { '~' }, 2);

                // Without a '~' the login address set above stays in use.
                if (parts.Length == 2)
                {
                    string otp = parts[0];
                    string playbackInfo = parts[1];
                    defaultUrl = $"https://learning-portal.example/video-player?otp={otp}&playbackInfo={playbackInfo}";
                }
            }

            // 💡 فتح النافذة السوداء مع تمرير الرابط مباشرة
            MainWindow mainWindow = new MainWindow(defaultUrl);
            mainWindow.Show();
        }
    }
}
