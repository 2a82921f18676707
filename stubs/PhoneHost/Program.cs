// Stand-in for the phone's part in starting the app (what the phone's app host does when the user
// opens it): on the UI thread it creates the App, raises Launching and navigates the root frame to
// the start page that WMAppManifest.xml (DefaultTask NavigationPage) names; it prints each
// navigation and any unhandled exception that ends the app, and raises Closing when the app ends
// by itself or when the user stops it (Ctrl+C, or standard input closes).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using Nokia.Media.VideoClient;

namespace PhoneHost
{
    internal static class Program
    {
        private static int Main()
        {
            string manifest = Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "WMAppManifest.xml");
            XElement task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
            var startPage = new Uri((string)task.Attribute("NavigationPage"), UriKind.Relative);

            int exitCode = 0;
            var ended = new ManualResetEventSlim();
            var started = new ManualResetEventSlim();
            Dispatcher.AppEnded += error =>
            {
                if (error != null)
                {
                    Console.WriteLine("The app ended with an unhandled exception: {0}: {1}", error.GetType().FullName, error.Message);
                    exitCode = 1;
                }
                else
                {
                    Console.WriteLine("The app ended.");
                }
                ended.Set();
            };
            Console.CancelKeyPress += (sender, e) =>
            {
                // A second Ctrl+C, while Closing runs, stops the host at once.
                if (ended.IsSet) return;
                e.Cancel = true;
                Console.WriteLine("Ctrl+C: the user closes the app.");
                ended.Set();
            };

            // The start-up is the app's own work on its UI thread: what escapes it ends the app.
            Dispatcher ui = Deployment.Current.Dispatcher;
            ui.BeginInvoke(() =>
            {
                try
                {
                    var app = new App();
                    app.RootFrame.Navigated += (sender, e) => Console.WriteLine("Navigated to {0} ({1})", e.Uri, e.NavigationMode);
                    PhoneApplicationService.Current.RaiseLaunching();
                    app.RootFrame.Navigate(startPage);
                }
                finally
                {
                    // Queued behind the first navigation.
                    ui.BeginInvoke(started.Set);
                }
            });

            // Standard input is watched once the start page is shown, so that a closed input
            // does not end the app before it has started.
            WaitHandle.WaitAny(new[] { started.WaitHandle, ended.WaitHandle });
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                if (!ended.IsSet) Console.WriteLine("Standard input closed: the user closes the app.");
                ended.Set();
            }) { IsBackground = true }.Start();

            ended.Wait();
            try
            {
                ui.Invoke(() =>
                {
                    if (PhoneApplicationService.Current == null) return;
                    Console.WriteLine("Closing the app.");
                    PhoneApplicationService.Current.RaiseClosing();
                });
            }
            catch (InvalidOperationException e)
            {
                Exception error = e.InnerException ?? e;
                Console.WriteLine("Closing failed: {0}: {1}", error.GetType().FullName, error.Message);
                exitCode = 1;
            }
            return exitCode;
        }
    }
}
