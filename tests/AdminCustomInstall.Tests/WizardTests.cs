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
            Application.DoEvents();
            Assert.NotNull(main.Controls.Find("textBoxNewDatabaseName", true)[0]);
            Assert.True(main.NavigateNext.Enabled);
            Assert.False(main.NavigatePrevious.Enabled);
            ((Button)main.NavigateCancel).PerformClick();
            Assert.Equal(DialogResult.Cancel, main.DialogResult);
            Assert.False(main.Visible);
        }
    }
}
