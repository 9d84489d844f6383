/*
 * Tests the wizard by showing a real FrmMain, clicking its navigation buttons and checking which
 * page and message it shows. Test parallelization is switched off for the whole assembly, so no
 * two tests drive windows at once.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdminCustomInstall.Tests
{
    public class WizardTests
    {
        [Fact]
        public void WizardStartsOnTheDatabasePageAndCancelCloses()
        {
            using var main = new FrmMain(null);
            main.Show();
            // Processes pending window messages so the shown form finishes loading before its
            // controls are checked.
            Application.DoEvents();
            Assert.NotNull(main.Controls.Find("textBoxNewDatabaseName", true)[0]);
            Assert.True(main.NavigateNext.Enabled);
            Assert.False(main.NavigatePrevious.Enabled);
            ((Button)main.NavigateCancel).PerformClick();
            Assert.Equal(DialogResult.Cancel, main.DialogResult);
            Assert.False(main.Visible);
        }

        [Fact]
        public void NextWithTheServerEmptiedStaysOnThePage()
        {
            using var main = new FrmMain(null);
            main.Show();
            Application.DoEvents();
            main.Controls.Find("comboBoxSqlServer", true)[0].Text = "";

            ((Button)main.NavigateNext).PerformClick();

            // The message text shows that validation stopped the move to the next page.
            Assert.Equal("Please enter a SQL Server..", main.Controls.Find("textBoxMsg", true)[0].Text);
            Assert.True(main.Controls.Find("textBoxNewDatabaseName", true)[0].Visible);
            main.Close();
        }
    }
}
