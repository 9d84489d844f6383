using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AdminCustomInstall.Azure;
using AdminCustomInstall.SystemInstaller;
using AdminCustomInstall.Wizard;
using AdminCustomInstall.WizardPages;
using DalvoNo;

namespace AdminCustomInstall
{
    /// <summary>
    /// The wizard host: shows its pages one at a time in one window and, on Finish, collects
    /// their settings.
    /// </summary>
    public class FrmMain : Form, IWizardDialog
    {
        /// <summary>
        /// Unknown when neither Azure lookup in DetectInstallEnvironment returns a value.
        /// </summary>
        public enum InstallEnvironment
        {
            Unknown,
            Azure,
            AzureMarketPlace
        }

        private readonly Button _buttonPrevious = new() { Name = "buttonPrevious", Text = "< Previous" };
        private readonly Button _buttonNext = new() { Name = "buttonNext", Text = "Next >" };
        private readonly Button _buttonFinish = new() { Name = "buttonFinish", Text = "Finish" };
        private readonly Button _buttonCancel = new() { Name = "buttonCancel", Text = "Cancel" };
        private readonly FrmWizardCreateDatabase _pageDatabase;
        private readonly FrmWizardPageKeyVault _pageKeyVault;
        private readonly FrmWizardPageTemplate[] _pages;
        private readonly AzureInfrastructureAsCodeSettings _azureConfigSettings;
        private int _currentPage;

        /// <summary>
        /// The product's installation folder, set by the custom action.
        /// </summary>
        public string RootPath { get; set; }

        public InstallEnvironment InstallationEnvironment { get; }

        /// <summary>
        /// The pages' settings, filled when the user clicks Finish.
        /// </summary>
        public InstallationSettings Settings { get; private set; }

        public FrmMain(string[] args)
        {
            // Detected first, because both pages are given the environment as they are built.
            InstallationEnvironment = DetectInstallEnvironment();
            // The flags are previous, next and finish. This first page can only go forward, and
            // the Key Vault page below can only go back or finish.
            _pageDatabase = new FrmWizardCreateDatabase("SQL Server Database", false, true, false) { InstallationEnvironment = InstallationEnvironment };
            _pageKeyVault = new FrmWizardPageKeyVault("Azure Key Vault", true, false, true) { InstallationEnvironment = InstallationEnvironment };
            // The array order is the navigation order; ShowPage and the Next and Previous handlers
            // index into it.
            _pages = new FrmWizardPageTemplate[] { _pageDatabase, _pageKeyVault };

            // Given the Azure config folder and the Azure distribution folder, this is an Azure
            // infrastructure-as-code install when their settings load, else a plain one.
            if (args is { Length: 2 } && Directory.Exists(args[0]) && Directory.Exists(args[1]))
            {
                // Full paths pin the folders to the working directory as it is now, so a later
                // change of directory does not move them.
                var azureSettings = new AzureInfrastructureAsCodeSettings(Path.GetFullPath(args[0]), Path.GetFullPath(args[1]));
                if (azureSettings.LoadSettingsFromJson())
                {
                    _azureConfigSettings = azureSettings;
                    _pageDatabase.AzureInfrastructureAsCodeConfigSettings = azureSettings;
                }
                else
                {
                    // On failure the install goes on as a plain one: the settings stay null, so
                    // Finish reports no Azure install.
                    MessageBox.Show(azureSettings.ErrorMessage, "Azure Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            var pagePanel = new Panel { Dock = DockStyle.Fill };
            foreach (FrmWizardPageTemplate page in _pages)
            {
                // A Form must stop being top-level before it can be added as a child control;
                // WinForms throws otherwise.
                page.TopLevel = false;
                page.FormBorderStyle = FormBorderStyle.None;
                page.Dock = DockStyle.Fill;
                pagePanel.Controls.Add(page);
            }
            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            // Right-to-left flow puts the first control rightmost, so the row reads Previous,
            // Next, Finish, Cancel.
            buttonPanel.Controls.AddRange(new Control[] { _buttonCancel, _buttonFinish, _buttonNext, _buttonPrevious });
            Controls.Add(pagePanel);
            Controls.Add(buttonPanel);
            ClientSize = new Size(780, 520);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            // Going back asks the page nothing. Neither this nor Next checks bounds: the pages'
            // flags must keep the index inside _pages.
            _buttonPrevious.Click += (sender, e) => ShowPage(_currentPage - 1);
            _buttonNext.Click += (sender, e) =>
            {
                if (AllowKillFocus())
                    ShowPage(_currentPage + 1);
            };
            _buttonFinish.Click += (sender, e) => Finish();
            _buttonCancel.Click += (sender, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            // Mono's modal loop disables every other open form, these embedded pages too.
            Shown += (sender, e) => System.Array.ForEach(_pages, page => page.Enabled = true);
            // The current index is already 0 here, so ShowPage first hides the same page it then
            // shows.
            ShowPage(0);
        }

        public Control NavigatePrevious => _buttonPrevious;
        public Control NavigateNext => _buttonNext;
        public Control NavigateFinish => _buttonFinish;
        public Control NavigateCancel => _buttonCancel;

        public bool AllowKillFocus()
        {
            return _pages[_currentPage].AllowKillFocus();
        }

        private static InstallEnvironment DetectInstallEnvironment()
        {
            if (AzureMarketPlace.GetAzureMarketPlaceConfigInfo() != null)
                return InstallEnvironment.AzureMarketPlace;
            // A marketplace configuration wins over plain Azure metadata, because it is checked
            // first.
            return AzureMetadataService.GetAzureEnvironmentInfo() != null ? InstallEnvironment.Azure : InstallEnvironment.Unknown;
        }

        private void ShowPage(int index)
        {
            _pages[_currentPage].Hide();
            _currentPage = index;
            FrmWizardPageTemplate page = _pages[index];
            Text = page.Text;
            _buttonPrevious.Enabled = page.Previous;
            _buttonNext.Enabled = page.Next;
            _buttonFinish.Enabled = page.Finish;
            page.Show();
        }

        private void Finish()
        {
            // Only the shown page is asked; the database page was asked when Next left it.
            if (!AllowKillFocus())
                return;

            // A new object on each Finish. The Azure fields are set before the pages fill in
            // theirs.
            Settings = new InstallationSettings
            {
                IsThisAzurePCOInstall = _azureConfigSettings != null,
                AzureInfrastructureAsCodeConfigSettings = _azureConfigSettings
            };
            _pageDatabase.GetSettings(Settings);
            _pageKeyVault.GetSettings(Settings);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
