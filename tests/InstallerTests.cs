/*
 * Drives the installer's Install form and its helper classes end to end against a local HTTP
 * server from the StubServer fixture, which all tests in the class share. LoadedForm installs a
 * Windows Forms synchronization context and pumps messages, so the form's async continuations run
 * on the test thread. Installs go through the form's private PerformInstallationAsync by
 * reflection. Assertions then check the installed file, the per-user registry keys and the AppData
 * copy, and Dispose removes all of these after each test so the next test starts from the
 * not-installed state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrataLix.Helpers;
using Microsoft.Win32;
using Xunit;

namespace DrataLix.Tests
{
    // Run with HOME set to a fresh folder (see README): Mono keeps HKCU and AppData under it.
    public class InstallerTests : IClassFixture<StubServer>, IDisposable
    {
        /// <summary>
        /// Uninstall must remove this key along with EntryKey. Dispose deletes both so that a
        /// leftover key cannot make a later form open in the Repair state.
        /// </summary>
        private const string AppKey = @"Software\SoldaRexPackageManager";
        private const string EntryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SoldaRexPackageManager";
        /// <summary>
        /// An install is expected to leave a copy of the installer here, and the uninstall entry's
        /// UninstallString and DisplayIcon point at it.
        /// </summary>
        private static readonly string AppDataCopy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SoldaRexPackageManager", "pxpm_installer.exe");

        private readonly StubServer server;
        /// <summary>
        /// A new random folder for each test instance. It is not created here, and
        /// InstallButtonIsEnabledOnlyForAnExistingFolderOrTheDefault relies on it not existing.
        /// </summary>
        private readonly string installFolder = Path.Combine(Path.GetTempPath(), "pxpm-test-" + Guid.NewGuid().ToString("N"));

        public InstallerTests(StubServer server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            // Passing false means a missing key is not an error, since several tests never
            // install.
            Registry.CurrentUser.DeleteSubKeyTree(AppKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(EntryKey, false);
            // Deletes the whole AppData folder that holds the copy, not only the copy itself.
            foreach (var folder in new[] { installFolder, Path.GetDirectoryName(AppDataCopy) })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Polls done every 10 ms and processes pending window messages in between, for up to the
        /// given number of seconds. done is checked once more after the loop, so a condition that
        /// became true on the last pass still succeeds; otherwise the test fails with "timed out"
        /// instead of hanging.
        /// </summary>
        private static void PumpUntil(Func<bool> done, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        // Waits with the message loop running, as the form's own awaits need it.
        private static T Await<T>(Task<T> task)
        {
            PumpUntil(() => task.IsCompleted);
            // A faulted task rethrows here, wrapped in an AggregateException.
            return task.Result;
        }

        /// <summary>
        /// Searches nested controls too. Indexing [0] throws when no control has that name, which
        /// fails the test.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        // Created and shown as Application.Run does, which raises Load (Main_Load); pumped until it has finished.
        private static Install LoadedForm()
        {
            // Without this context, awaits inside the form would not resume on this thread's
            // message loop, which PumpUntil drives.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new Install();
            form.Show();
            // Load counts as finished once the group box text no longer mentions fetching and the
            // install button is enabled.
            PumpUntil(() => !Find<GroupBox>(form, "installGroupBox").Text.Contains("fetching") && Find<Button>(form, "installButton").Enabled);
            return form;
        }

        // What installButton_Click does, without its closing MessageBox.
        private void InstallThroughForm(Install form)
        {
            // The method is private, so it is reached by reflection. Invoke returns an object,
            // which is cast back to Task<bool>.
            var install = typeof(Install).GetMethod("PerformInstallationAsync", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(Await((Task<bool>)install.Invoke(form, new object[] { Constants.DOWNLOAD_URL, installFolder })));
        }

        [Fact]
        public void WindowShowsDefaultLocationAndButtonsForInstallState()
        {
            using (var form = LoadedForm())
            {
                Assert.Equal(InstallationHelper.GetDefaultInstallLocation(), Find<TextBox>(form, "installLocationTextbox").Text);
                Assert.Equal("Install", Find<Button>(form, "installButton").Text);
                Assert.Equal("Exit", Find<Button>(form, "exitButton").Text);

                // In the fresh state, the second button exits, which is checked by the form no
                // longer being visible.
                Find<Button>(form, "exitButton").PerformClick();
                Assert.False(form.Visible);
            }

            // Writing the registry keys directly puts the next form into the installed state
            // without a download.
            InstallationHelper.CreateInstallationRegistryKeys(Path.Combine(installFolder, "pxpm.exe"), installFolder);
            using (var form = LoadedForm())
            {
                Assert.Equal(installFolder, Find<TextBox>(form, "installLocationTextbox").Text);
                Assert.False(Find<TextBox>(form, "installLocationTextbox").Enabled);
                Assert.Equal("Repair", Find<Button>(form, "installButton").Text);
                Assert.Equal("Uninstall", Find<Button>(form, "exitButton").Text);
            }
        }

        [Fact]
        public void InstallButtonIsEnabledOnlyForAnExistingFolderOrTheDefault()
        {
            using (var form = LoadedForm())
            {
                var location = Find<TextBox>(form, "installLocationTextbox");
                var installButton = Find<Button>(form, "installButton");

                // installFolder does not exist yet, so the button is disabled; an existing folder
                // and the default location both enable it.
                location.Text = installFolder;
                Assert.False(installButton.Enabled);

                location.Text = Path.GetTempPath();
                Assert.True(installButton.Enabled);

                location.Text = InstallationHelper.GetDefaultInstallLocation();
                Assert.True(installButton.Enabled);
            }
        }

        [Fact]
        public void LatestVersionComesFromTheServerAndIsZeroWhenItIsUnreachable()
        {
            using (var form = LoadedForm())
            {
                // The version in the title is the content the server returns for the version path.
                Assert.Equal("Install (Latest version: 2.4.1)", Find<GroupBox>(form, "installGroupBox").Text);
            }

            // With the listener stopped the request fails, and GetLatestVersion reports 0.0.0
            // instead of throwing. The finally block restarts the server because later tests share
            // this fixture.
            server.Stop();
            try
            {
                Assert.Equal(new Version(0, 0, 0), Await(InstallationHelper.GetLatestVersion()));
            }
            finally
            {
                server.Start();
            }
        }

        [Fact]
        public void InstallAndRepairLeaveTheFileTheRegistryValuesAndTheAppDataCopy()
        {
            using (var form = LoadedForm())
            {
                // The second pass runs over an existing install, which is the repair path, and
                // must give the same results.
                for (int run = 0; run < 2; run++)
                {
                    InstallThroughForm(form);

                    // The installed file must match the served file byte for byte.
                    Assert.Equal(File.ReadAllBytes(Path.Combine(StubServer.StubsFolder, "downloads", "pxpm.exe")), File.ReadAllBytes(Path.Combine(installFolder, "pxpm.exe")));
                    Assert.Equal((Path.Combine(installFolder, "pxpm.exe"), installFolder), InstallationHelper.GetInstallationPaths());
                    Assert.True(File.Exists(AppDataCopy));
                    Assert.Equal("Repair", Find<Button>(form, "installButton").Text);
                    Assert.False(Find<TextBox>(form, "installLocationTextbox").Enabled);
                    Assert.Equal(100, Find<ProgressBar>(form, "installProgressBar").Value);
                }
            }
        }

        [Fact]
        public void InstallWritesTheUninstallEntry()
        {
            using (var form = LoadedForm())
            {
                InstallThroughForm(form);
            }

            using (var entry = Registry.CurrentUser.OpenSubKey(EntryKey))
            {
                Assert.Equal("SoldaRexPackageManager", entry.GetValue("DisplayName"));
                Assert.Equal($"\"{AppDataCopy}\" -uninstall", entry.GetValue("UninstallString"));
                Assert.Equal(AppDataCopy, entry.GetValue("DisplayIcon"));
                // The local date as eight digits in year, month, day order.
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), entry.GetValue("InstallDate"));
            }
        }

        [Fact]
        public void UninstallRemovesWhatInstallAddedAndKeepsOtherFiles()
        {
            using (var form = LoadedForm())
            {
                InstallThroughForm(form);
            }

            // The uninstall is called on the helper directly, after the form has been disposed.
            Assert.True(Await(UninstallHelper.UninstallAsync()));

            Assert.False(Directory.Exists(installFolder));
            Assert.Null(Registry.CurrentUser.OpenSubKey(AppKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(EntryKey));
            Assert.False(File.Exists(AppDataCopy));

            // Installed into a folder that already holds the user's files.
            Directory.CreateDirectory(installFolder);
            File.WriteAllText(Path.Combine(installFolder, "notes.txt"), "");
            using (var form = LoadedForm())
            {
                InstallThroughForm(form);
            }

            Assert.True(Await(UninstallHelper.UninstallAsync()));
            // The folder survives with only the user's file in it, so uninstall deletes its own
            // files rather than the whole folder.
            Assert.Equal(new[] { Path.Combine(installFolder, "notes.txt") }, Directory.GetFileSystemEntries(installFolder));
        }

        [Fact]
        public void UninstallCommandRemovesTheAppDataCopyThroughCmd()
        {
            using (var form = LoadedForm())
            {
                InstallThroughForm(form);
            }

            // Runs the built installer under mono with -uninstall, the same argument the
            // UninstallString holds. Putting the stubs folder first on PATH means programs the
            // uninstaller starts by name are found there first.
            var start = new ProcessStartInfo("mono", $"\"{typeof(Install).Assembly.Location}\" -uninstall") { UseShellExecute = false };
            start.EnvironmentVariables["PATH"] = StubServer.StubsFolder + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            using (var uninstall = Process.Start(start))
            {
                // A 30-second limit, so a hung uninstall fails the test instead of blocking it.
                Assert.True(uninstall.WaitForExit(30000));
            }

            Assert.False(Directory.Exists(installFolder));
            Assert.Null(Registry.CurrentUser.OpenSubKey(AppKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(EntryKey));
            // The AppData copy may disappear only after the uninstall process has exited, so it is
            // polled for up to 10 seconds.
            PumpUntil(() => !File.Exists(AppDataCopy), 10);
        }

        [Fact]
        public void DownloadOfAMissingFileAndDeletingAMissingAppDataCopyFail()
        {
            // The server answers an unknown path with 404, which the download reports as false.
            // Deleting the copy when nothing was installed also reports false.
            Assert.False(Await(DownloadHelper.DownloadFileAsync(Constants.DOWNLOAD_URL + ".missing", Path.Combine(Path.GetTempPath(), "pxpm-missing.exe"))));
            Assert.False(Await(UninstallHelper.DeleteAppDataCloneAsync()));
        }
    }
}
