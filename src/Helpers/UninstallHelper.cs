/*
 * Reverses an installation in a fixed order: it closes running copies of the installed tool,
 * deletes its executable and then-empty folder, strips the folder from the machine PATH, deletes
 * the app's registry keys, and finally removes the installer copy kept in roaming AppData. It also
 * writes the per-user Add/Remove Programs entry, whose uninstall command relaunches that AppData
 * copy with -uninstall. Each step reports failure by a false return or by logging. UninstallAsync
 * stops at the first file or registry step that fails, so no later step runs after it.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DrataLix.Helpers
{
    public static class UninstallHelper
    {
        private const string UninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Serves as the subkey name under Uninstall, as the display name, and as the AppData
        /// folder name.
        /// </summary>
        private const string AppRegistryKey = "SoldaRexPackageManager";

        /// <summary>
        /// Files are removed before registry values because RemoveFilesAsync reads its paths from
        /// the registry key that the next step deletes. The externalUninstall flag only changes how
        /// the AppData copy is removed.
        /// </summary>
        public static async Task<bool> UninstallAsync(bool externalUninstall = false)
        {
            try
            {
                await KillActiveProcessesAsync();

                if (!(await RemoveFilesAsync()))
                {
                    MessageBox.Show("Error while removing files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (!(await UndoInstallationRegistryChangesAsync()))
                {
                    MessageBox.Show("Error while undoing registry changes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                await DeleteAppDataCloneAsync(externalUninstall);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred during uninstallation: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Registers the entry under the current user's Uninstall key. The uninstall command quotes
        /// the AppData installer path and adds -uninstall, which Program.Main recognises. If the
        /// Uninstall key is absent, nothing is written and true is still returned.
        /// </summary>
        public static async Task<bool> CreateUninstallerAsync()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string installPath = Path.Combine(appDataPath, AppRegistryKey, "pxpm_installer.exe");

            try
            {
                await Task.Run(() =>
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallRegistryKey, true))
                    {
                        if (key != null)
                        {
                            using (RegistryKey uninstallKey = key.CreateSubKey(AppRegistryKey))
                            {
                                uninstallKey.SetValue("DisplayName", AppRegistryKey);
                                uninstallKey.SetValue("UninstallString", $"\"{installPath}\" -uninstall");
                                uninstallKey.SetValue("Publisher", "Belnoto");
                                uninstallKey.SetValue("DisplayIcon", installPath);
                                uninstallKey.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                            }
                        }
                    }
                });

                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }

            
        }

        private static async Task KillActiveProcessesAsync()
        {
            try
            {
                Process[] activeProcesses = Process.GetProcessesByName("pxpm");

                foreach (Process process in activeProcesses)
                {
                    // Asks each process to close its main window, then allows up to 3000 ms before
                    // forcing it to end. The blocking wait runs on a pool thread rather than the
                    // calling thread.
                    process.CloseMainWindow();

                    bool exited = await Task.Run(() => process.WaitForExit(3000));

                    if (!exited)
                    {
                        await Task.Run(() => process.Kill());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Deletes the recorded executable and removes the folder only if nothing else remains in
        /// it. A missing folder makes GetFileSystemEntries throw, which is reported as false.
        /// </summary>
        private static async Task<bool> RemoveFilesAsync()
        {
            var (installationPath, directory) = InstallationHelper.GetInstallationPaths();

            try
            {
                await Task.Run(() =>
                {
                    File.Delete(installationPath);

                    if (Directory.GetFileSystemEntries(directory).Length == 0)
                    {
                        Directory.Delete(directory);
                    }
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        private static async Task<bool> UndoInstallationRegistryChangesAsync()
        {
            try
            {
                string installationDirectory = InstallationHelper.GetInstallationDirectoryFromRegistery();
                string machinePathVariable = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) ?? "";

                string[] pathEntries = machinePathVariable.Split(';');

                // Removes every entry equal to the folder, compared exactly: "C:\a;C:\app;C:\b"
                // with folder "C:\app" becomes "C:\a;C:\b".
                if (Array.IndexOf(pathEntries, installationDirectory) >= 0)
                {
                    string newPath = string.Join(";", Array.FindAll(pathEntries, entry => entry != installationDirectory));

                    Environment.SetEnvironmentVariable("PATH", newPath, EnvironmentVariableTarget.Machine);
                }

                await Task.Run(() =>
                {
                    // If this key is already gone, DeleteSubKeyTree throws and the method returns
                    // false.
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\SoldaRexPackageManager");
                });

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallRegistryKey, true))
                {
                    if (key != null)
                    {
                        await Task.Run(() =>
                        {
                            key.DeleteSubKeyTree(AppRegistryKey);
                        });

                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only if the folder existed when it was checked.
        /// </summary>
        public static async Task<bool> DeleteAppDataCloneAsync(bool useExternalCmd = false)
        {
            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string destinationFolder = Path.Combine(appDataPath, AppRegistryKey);

                if (Directory.Exists(destinationFolder))
                {
                    // When uninstalling from the copy stored in this folder, that running
                    // executable cannot delete its own folder. A hidden cmd.exe therefore waits
                    // three seconds and then removes the folder recursively, while the application
                    // exits in the meantime to release its file.
                    if (useExternalCmd)
                    {
                        // Use an external cmd.exe process to delete the directory after a delay
                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = "cmd.exe",
                            Arguments = $"/C timeout /t 3 & rmdir /s /q \"{destinationFolder}\"",
                            WindowStyle = ProcessWindowStyle.Hidden
                        };

                        Process process = new Process
                        {
                            StartInfo = psi
                        };
                        process.Start();

                        Application.Exit();
                    }
                    else
                    {
                        await Task.Run(() =>
                        {
                            Directory.Delete(destinationFolder, true);
                        });
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
    }

}
