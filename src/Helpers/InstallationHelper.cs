/*
 * Holds the install-side steps: choosing and creating the target folder, reading the published
 * version, recording the install in a per-user registry key, adding the folder to the machine
 * PATH, and copying the running installer into the roaming AppData folder. The read methods use
 * the registry key written here to decide whether an installation exists, so
 * CheckInstallationStatus and GetInstallationPaths only see values after
 * CreateInstallationRegistryKeys has run.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DrataLix.Helpers
{
    public static class InstallationHelper
    {
        private const string AppRegistryKey = @"Software\SoldaRexPackageManager";

        public static string GetDefaultInstallLocation()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"SoldaRexPackageManager");
        }

        /// <summary>
        /// Parses the version response body. A failed or non-success request leaves the body empty,
        /// which fails to parse and yields 0.0.0, so this never returns null. For example, a body
        /// of "1.4.2" gives version 1.4.2.
        /// </summary>
        public static async Task<Version> GetLatestVersion()
        {
            var response = await DownloadHelper.GetAsync(Constants.VERSION_URL);

            if (Version.TryParse(response.ResponseBody, out Version version))
            {
                return version;
            }

            return new Version(0, 0, 0);
        }

        /// <summary>
        /// Returns the executable's full path inside the folder, creating the folder first if
        /// needed. If creation fails it shows the error and returns null, which callers treat as a
        /// reason to abort.
        /// </summary>
        public static string GetFinalDestinationPath(string destinationFolder)
        {
            string destinationPath = Path.Combine(destinationFolder, "pxpm.exe");

            if (!Directory.Exists(destinationFolder))
            {
                try
                {
                    Directory.CreateDirectory(destinationFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error creating destination folder. Exception: {ex}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }

            return destinationPath;
        }

        public static bool CreateInstallationRegistryKeys(string installationPath, string installationDirectory)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(AppRegistryKey))
                {
                    key.SetValue("InstallationPath", installationPath);
                    key.SetValue("InstallationDirectory", installationDirectory);

                    // PATH entries are compared by exact string match, so the folder is appended
                    // only when absent: "C:\a;C:\b" plus "C:\app" becomes "C:\a;C:\b;C:\app", and
                    // a second run leaves it unchanged.
                    string originalPath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) ?? "";

                    if (Array.IndexOf(originalPath.Split(';'), installationDirectory) < 0)
                    {
                        Environment.SetEnvironmentVariable("PATH", originalPath + ";" + installationDirectory, EnvironmentVariableTarget.Machine);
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
        /// Yields null when the key exists without this value, and an empty string when the key is
        /// missing or reading fails.
        /// </summary>
        public static string GetInstallationDirectoryFromRegistery()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AppRegistryKey))
                {
                    if (key != null)
                    {
                        return key.GetValue("InstallationDirectory") as string;
                    }
                }
            }
           catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// An installation counts as present exactly when the InstallationPath value is non-empty.
        /// </summary>
        public static bool CheckInstallationStatus()
        {
            var (installationPath, _) = GetInstallationPaths();
            return !string.IsNullOrEmpty(installationPath);
        }

        public static (string installationPath, string installationDirectory) GetInstallationPaths()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AppRegistryKey))
                {
                    if (key != null)
                    {
                        string installationPath = key.GetValue("InstallationPath") as string;
                        string installationDirectory = key.GetValue("InstallationDirectory") as string;

                        return (installationPath, installationDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Any earlier copy folder is deleted recursively and recreated. The running entry assembly
        /// is then copied in under the file name that the uninstall entry's command points to.
        /// </summary>
        public static bool CloneToAppData()
        {
            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string destinationFolder = Path.Combine(appDataPath, "SoldaRexPackageManager");

                if (Directory.Exists(destinationFolder))
                {
                    Directory.Delete(destinationFolder, true);
                }

                Directory.CreateDirectory(destinationFolder);

                var installSourcePath = System.Reflection.Assembly.GetEntryAssembly().Location;
                var installTargetPath = Path.Combine(destinationFolder, "pxpm_installer.exe");

                System.IO.File.Copy(installSourcePath, installTargetPath);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
