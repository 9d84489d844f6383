/*
 * Tests for the wizard's key vault page. Each test opens the wizard through the database page
 * helper and clicks Next to reach this page, then drives its controls and reads the page's message
 * text. The tests cover Azure detection, the vault address checks, the rules for finishing, and
 * the help-link buttons.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AdminCustomInstall.Tests
{
    /// <summary>
    /// The wizard's key vault page, reached through the database page.
    /// </summary>
    public class KeyVaultPageTests
    {
        /// <summary>
        /// Moves from the database page to this page, checks the window title, and returns the page
        /// form found by name.
        /// </summary>
        private static Form OpenKeyVaultPage(FrmMain main)
        {
            ((Button)main.NavigateNext).PerformClick();
            Assert.Equal("Azure Key Vault", main.Text);
            return Ui.Find<Form>(main, "FrmWizardPageKeyVault");
        }

        private static void Click(Control control)
        {
            // Calls the protected OnClick through reflection, because CheckBox has no
            // PerformClick. The check box toggles and its click handlers run as they would for a
            // user click.
            control.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ThePageSaysWhetherTheInstallIsInAzure()
        {
            // With no override, the environment is detected as Azure.
            using (var main = DatabasePageTests.OpenWizard())
                Assert.EndsWith("We are detecting that you are  in an Azure environment. ", Ui.Message(OpenKeyVaultPage(main)));

            // Pointing the metadata address at a local port with no service makes detection report
            // that the install is not in Azure.
            using (new AzureTests.EnvironmentVariable("AZURE_METADATA_URL", "http://127.0.0.1:9"))
            using (var main = DatabasePageTests.OpenWizard())
                Assert.EndsWith("We are detecting that you are NOT in an Azure environment. ", Ui.Message(OpenKeyVaultPage(main)));
        }

        [Fact]
        public void UseKeyVaultEnablesTheAddressesAndTestsThem()
        {
            using var main = DatabasePageTests.OpenWizard();
            Form page = OpenKeyVaultPage(main);
            var mfa = Ui.Find<TextBox>(page, "textBoxMfaKeyVaultUri");
            var api = Ui.Find<TextBox>(page, "textBoxApiKeyVaultUri");
            Click(Ui.Find<CheckBox>(page, "checkBoxUseAzureKeyVault"));
            Assert.True(new Control[] { mfa, api, Ui.Find<Button>(page, "buttonTestMfaKeyVault"), Ui.Find<Button>(page, "buttonTestApiKeyVault") }.All(c => c.Enabled));

            // Changing the text runs the check without a button click.
            mfa.Text = "https://mfa-kv.vault.azure.net/";
            Assert.Equal("Connection to the MFA key vault is good", Ui.Message(page));
            mfa.Text = "mfa-kv";
            // An address with no scheme fails to parse, and the parser's message is shown as it
            // is.
            Assert.Equal("Invalid URI: The format of the URI could not be determined.", Ui.Message(page));
            Ui.Find<Button>(page, "buttonTestMfaKeyVault").PerformClick();
            Assert.Equal("Invalid URI: The format of the URI could not be determined.", Ui.Message(page));
            mfa.Text = "https://mfa-kv.vault.usgovcloudapi.net/";
            Ui.Find<Button>(page, "buttonTestMfaKeyVault").PerformClick();
            Assert.Equal("Connection to the MFA key vault is good", Ui.Message(page));
            api.Text = "https://api-kv.example.com/";
            Ui.Find<Button>(page, "buttonTestApiKeyVault").PerformClick();
            // A host outside the known vault domains fails before any connection attempt.
            Assert.StartsWith("Azure authority host is not set.", Ui.Message(page));
            api.Text = "https://api-kv.vault.azure.net/";
            Ui.Find<Button>(page, "buttonTestApiKeyVault").PerformClick();
            Assert.Equal("Connection to the API key vault is good", Ui.Message(page));
        }

        [Fact]
        public void FinishNeedsBothAddressesWhenTheVaultIsUsed()
        {
            using var main = DatabasePageTests.OpenWizard();
            Form page = OpenKeyVaultPage(main);
            Click(Ui.Find<CheckBox>(page, "checkBoxUseAzureKeyVault"));
            Ui.Find<TextBox>(page, "textBoxMfaKeyVaultUri").Text = "https://mfa-kv.vault.azure.net/";
            ((Button)main.NavigateFinish).PerformClick();
            Assert.Equal("Please enter Api Server Key Vault Uri.", Ui.Message(page));
            // A failed finish leaves the wizard without settings.
            Assert.Null(main.Settings);

            Ui.Find<TextBox>(page, "textBoxApiKeyVaultUri").Text = "https://api-kv.vault.azure.net/";
            ((Button)main.NavigateFinish).PerformClick();
            Assert.Equal((true, "https://mfa-kv.vault.azure.net/", "https://api-kv.vault.azure.net/"),
                (main.Settings.UseKeyVault, main.Settings.MfaKeyVaultUri, main.Settings.ApiKeyVaultUri));

            // With the vault box left unchecked, finishing needs no addresses.
            using var withoutVault = DatabasePageTests.OpenWizard();
            OpenKeyVaultPage(withoutVault);
            ((Button)withoutVault.NavigateFinish).PerformClick();
            Assert.False(withoutVault.Settings.UseKeyVault);
        }

        [Fact]
        public void HelpLinksAreCopiedOrOpened()
        {
            using var main = DatabasePageTests.OpenWizard();
            Form page = OpenKeyVaultPage(main);
            // Each suffix names a matching link and copy button.
            foreach (string suffix in new[] { "", "OnPrem1", "OnPrem2" })
            {
                var link = Ui.Find<LinkLabel>(page, "linkLabelKeyVaultHelpLink" + suffix);
                Clipboard.Clear();
                Ui.Find<Button>(page, "buttonCopyKeyVaultHelpLink" + suffix).PerformClick();
                // The copy button puts the link's own text on the clipboard.
                Assert.Equal(link.Text, Clipboard.GetText());
                Assert.Equal("Link has been copied to the clipboard.", Ui.Message(page));

                // Mono 6.8 finds xdg-open for an address but never runs it, so here the page
                // reports the error for the link's own address.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                Assert.StartsWith($"Error opening web page: {link.Text}. ", Ui.Message(page));
            }

            var textBox = new TextBox();
            // An executable path is started directly, and the result is reported in the given text
            // box.
            Assert.True(Util.OpenBrowserWindow("/bin/true", textBox));
            Assert.Equal("Web page: /bin/true opened in your browser. ", textBox.Text);
        }
    }
}
