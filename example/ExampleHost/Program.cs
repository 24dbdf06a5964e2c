/*
 * Drives the Box share destination from the command line. With "account" it opens the account
 * window with no owner window; with any other single argument it uploads that file and prints the
 * result, message and clipboard text. The work runs inside the WPF application's Startup handler.
 * Because the shutdown mode is explicit, the handler's own Shutdown call is what lets app.Run
 * return.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Box;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace ExampleHost
{
    /// <summary>
    /// Plays the host: "ExampleHost &lt;file&gt;" shares the file, "ExampleHost account" shows the account.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: ExampleHost <file> | ExampleHost account");
                return;
            }

            var output = new BoxOutput("Example Host");
            // The application's dispatcher brings each await back to this thread, where the plug-in's windows live.
            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += async (_, _) =>
            {
                if (args[0] == "account")
                {
                    output.ShowAccount(IntPtr.Zero);
                }
                else
                {
                    // The plug-in gets the absolute path, but the share name is the bare file name
                    // without folder or extension; for example, "clips/demo.mp4" is shared as
                    // "demo".
                    var file = new FileMetadata { FilePath = Path.GetFullPath(args[0]) };
                    var result = await output.OutputAsync(file, Path.GetFileNameWithoutExtension(args[0]), new ConsoleListener(),
                        IntPtr.Zero, CancellationToken.None);
                    Console.WriteLine("{0}: {1}\n{2}", result.Result, result.Message, result.ClipboardData);
                }

                app.Shutdown();
            };
            app.Run();
        }

        private sealed class ConsoleListener : IOutputListener
        {
            /// <summary>
            /// Only the percentage is printed; the stage number is not shown.
            /// </summary>
            public void ReportOutputProgress(int percentComplete, int stage)
            {
                Console.WriteLine("{0}%", percentComplete);
            }
        }
    }
}
