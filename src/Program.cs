/*
 * Opens the installer window normally. With a first argument of -uninstall it instead runs the
 * uninstall flow directly with no window, blocking Main until it finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrataLix.Helpers;

namespace DrataLix
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length > 0 && args[0] == "-uninstall")
            {
                // Wait keeps Main from returning before the asynchronous uninstall completes.
                Task.Run(async () =>
                {
                    await HandleUninstall();
                }).Wait();
            }
            else
            {
                Application.Run(new Install());
            }
        }

        private static async Task HandleUninstall()
        {
            await UninstallHelper.UninstallAsync(true);
        }
    }
}
