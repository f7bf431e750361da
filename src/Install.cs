/*
 * Drives the installer window. On load it reads the registry to choose between install mode and
 * repair/uninstall mode, and every action ends by refreshing that mode. Installing downloads the
 * executable, records the registry and PATH changes, registers the uninstall entry and copies the
 * installer to AppData, in that order, and each step runs only if the one before succeeded. The
 * second button exits when nothing is installed and uninstalls otherwise.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrataLix.Helpers;

namespace DrataLix
{
    public partial class Install : Form
    {
        /// <summary>
        /// Mirrors the registry check and selects the labels and actions of both buttons; it is
        /// refreshed after every install and uninstall.
        /// </summary>
        public bool isInstalled;

        public Install()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The mode must be read before UpdateUIElements runs, because that method picks the labels
        /// and the location text from it.
        /// </summary>
        private async void Main_Load(object sender, EventArgs e)
        {
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.Fixed3D;

            installLocationTextbox.Text = InstallationHelper.GetDefaultInstallLocation();

            isInstalled = InstallationHelper.CheckInstallationStatus();

            await UpdateUIElements();
        }

        private async void exitButton_Click(object sender, EventArgs e)
        {
            if (!isInstalled)
            {
                Application.Exit();
                return;
            }

            // The install button stays disabled during uninstall and is re-enabled afterwards
            // whether or not the uninstall succeeded.
            installButton.Enabled = false;
            installProgressBar.Value = 0;

            bool uninstallStatus = await UninstallHelper.UninstallAsync();

            if (uninstallStatus)
            {
                isInstalled = InstallationHelper.CheckInstallationStatus();
                await UpdateUIElements();

                installProgressBar.Value = 100;

                MessageBox.Show("Successfully uninstalled!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            installButton.Enabled = true;
        }

        private async void installButton_Click(object sender, EventArgs e)
        {
            installButton.Enabled = false;

            var fileUrl = Constants.DOWNLOAD_URL;
            var installationFolder = installLocationTextbox.Text;

            var installationStatus = await PerformInstallationAsync(fileUrl, installationFolder);

            // PerformInstallationAsync shows its own error message before returning false, so only
            // success is reported here.
            if (installationStatus)
            {
                MessageBox.Show("Installation completed!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            installButton.Enabled = true;
        }

        private void browseInstallLocationButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = InstallationHelper.GetDefaultInstallLocation();

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    installLocationTextbox.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The default location is accepted even before it exists, since GetFinalDestinationPath
        /// creates missing folders; any other text must name an existing directory.
        /// </summary>
        private void installLocationTextbox_TextChanged(object sender, EventArgs e)
        {
            string installationPath = installLocationTextbox.Text;
            var validStatus = Directory.Exists(installationPath) || installationPath == InstallationHelper.GetDefaultInstallLocation();

            installButton.Enabled = validStatus;
        }

        private async Task UpdateLatestVersionLabelAsync()
        {
            Version latestVersion = await InstallationHelper.GetLatestVersion();

            // On failure GetLatestVersion returns 0.0.0 rather than null, so this check passes and
            // 0.0.0 is shown.
            if (latestVersion != null && latestVersion.ToString() != "")
            {
                var modeString = isInstalled ? "Repair/update" : "Install";
                installGroupBox.Text = $"{modeString} (Latest version: {latestVersion})";
            }
        }

        private async Task<bool> PerformInstallationAsync(string url, string destinationFolder)
        {
            var finalDestinationPath = InstallationHelper.GetFinalDestinationPath(destinationFolder);

            if (finalDestinationPath == null)
            {
                return false;
            }

            // A Progress created here posts its callbacks to the UI thread's context, so the
            // download's percentage updates can set the bar directly.
            IProgress<int> progress = new Progress<int>(percentage =>
            {
                installProgressBar.Value = percentage;
            });

            try
            {
                if (await DownloadHelper.DownloadFileAsync(url, finalDestinationPath, progress))
                {
                    // Both registration steps run before either result is checked, so a failure in
                    // one does not stop the other.
                    var registryKeyCreated = InstallationHelper.CreateInstallationRegistryKeys(finalDestinationPath, destinationFolder);
                    var uninstallKeyCreated = await UninstallHelper.CreateUninstallerAsync();

                    if (registryKeyCreated && uninstallKeyCreated)
                    {
                        var cloneAppDataStatus = InstallationHelper.CloneToAppData();

                        if (cloneAppDataStatus)
                        {
                            isInstalled = InstallationHelper.CheckInstallationStatus();
                            await UpdateUIElements();

                            return true;
                        }
                        else
                        {
                            MessageBox.Show("Failed to clone installer to appdata.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                    else
                    {
                        MessageBox.Show("Failed to create the installation registry key(s).", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Something went wrong during the download. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        private async Task UpdateUIElements()
        {
            if (isInstalled)
            {
                installButton.Text = "Repair";
                exitButton.Text = "Uninstall";
                // The default location is used only when the registry value is null.
                installLocationTextbox.Text = InstallationHelper.GetInstallationDirectoryFromRegistery() ?? InstallationHelper.GetDefaultInstallLocation();
                installLocationTextbox.Enabled = false;
                browseInstallLocationButton.Enabled = false;
            }
            else
            {
                installButton.Text = "Install";
                exitButton.Text = "Exit";
                installLocationTextbox.Text = InstallationHelper.GetDefaultInstallLocation();
                installLocationTextbox.Enabled = true;
                browseInstallLocationButton.Enabled = true;
            }

            await UpdateLatestVersionLabelAsync();
            // Setting the text box above fires TextChanged, but this line then enables the install
            // button regardless of that check.
            installButton.Enabled = true;
        }
    }
}
