/*
 * Opens the import-users dialog with a server typed in before it is shown. Each test then changes
 * the filter, the group or the checkboxes and compares the listed accounts and the status message
 * with what the directory holds. The last test calls ActiveDirectoryHelper directly. Expected
 * failures come from the helper itself or from an address where nothing answers, so their text is
 * matched by prefix or taken from the helper.
 */
using System.Linq;
using System.Windows.Forms;
using AdminCustomInstall.DirectoryServices;
using AdminCustomInstall.Forms;
using Xunit;

namespace AdminCustomInstall.Tests
{
    /// <summary>
    /// The import-users dialog and its helper against the directory stand-in (slapd) that test.sh
    /// starts.
    /// </summary>
    public class DirectoryTests
    {
        private const string Server = "127.0.0.1";
        /// <summary>
        /// Nothing is expected to answer on this port, so lookups there fail.
        /// </summary>
        private const string Silent = "127.0.0.1:3999";

        private static FrmImportUsersFromActiveDirectory OpenDialog(string server = "")
        {
            var dialog = new FrmImportUsersFromActiveDirectory();
            // Set before Show, since the first test shows that opening the dialog already looks up
            // groups on this server.
            Ui.Find<TextBox>(dialog, "textBoxADEndpoint").Text = server;
            dialog.Show();
            Application.DoEvents();
            return dialog;
        }

        private static string[] Listed(Form dialog)
        {
            var list = Ui.Find<CheckedListBox>(dialog, "checkedListBoxImportUsers");
            return list.Items.Cast<object>().Select(list.GetItemText).ToArray();
        }

        private static string[] AccountNames(Form dialog) =>
            Listed(dialog).Select(entry => entry.Split(new[] { "SamAccountName=" }, 2, System.StringSplitOptions.None)[1].Substring(0, 6)).ToArray();

        [Fact]
        public void TheDialogOpensWithoutAServerAndShowsTheFailure()
        {
            using var dialog = OpenDialog();

            // The helper, called with the same empty server, gives the exact text the dialog must
            // show.
            ActiveDirectoryHelper.GetAdGroups("", "", out string failure);
            Assert.NotEmpty(failure);
            Assert.Equal(failure, Ui.Message(dialog));
            Assert.Empty(Ui.Find<ComboBox>(dialog, "comboBoxGroups").Items);
            Assert.True(Ui.Find<Button>(dialog, "buttonPreviewUsers").Enabled);
        }

        [Fact]
        public void LoadListsTheGroupsAndSelectsAdministrators()
        {
            using var dialog = OpenDialog(Server);

            var groups = Ui.Find<ComboBox>(dialog, "comboBoxGroups");
            // The helper finds four groups in the same order, so the dialog leaves out Domain
            // Users.
            Assert.Equal(new object[] { "Backup Operators", "Administrators", "Sales" }, groups.Items.Cast<object>());
            Assert.Equal("Administrators", groups.SelectedItem);
            Assert.Equal(new[] { "asmith" }, AccountNames(dialog));

            // Changing the selection alone re-lists the members.
            groups.SelectedItem = "Sales";
            Assert.Equal(new[] { "cjones" }, AccountNames(dialog));
        }

        [Fact]
        public void PreviewListsTheUsersOfEachFilter()
        {
            using var dialog = OpenDialog();
            Ui.Find<TextBox>(dialog, "textBoxADEndpoint").Text = Server;
            var filter = Ui.Find<ComboBox>(dialog, "comboBoxFilter");

            filter.SelectedItem = "All Domain Users";
            Assert.Equal(new[] { "asmith", "bbrown" }, AccountNames(dialog));
            Assert.Equal("Connection successful. There are 2 users in that domain.", Ui.Message(dialog));
            string alice = Listed(dialog)[0];
            foreach (string part in new[] { "SamAccountName=asmith", "GivenName=Alice", "Email=alice@example.local", "Mobile=+15550100", "SurName=Smith" })
                Assert.Contains(part, alice);
            // Equal length with all five parts present means the entry is just those parts joined,
            // with no separators.
            Assert.Equal(alice.Length, "SamAccountName=asmithGivenName=AliceEmail=alice@example.localMobile=+15550100SurName=Smith".Length);

            filter.SelectedIndex = 0;
            // Index 0 lists every user, including cjones, who is not in Domain Users.
            Assert.Equal(new[] { "asmith", "bbrown", "cjones" }, AccountNames(dialog));

            filter.SelectedItem = "Users In A Group";
            // The group is given by its distinguished name, typed as text, and listed on Preview.
            Ui.Find<ComboBox>(dialog, "comboBoxGroups").Text = "CN=Sales,OU=Groups,DC=example,DC=local";
            Ui.Find<Button>(dialog, "buttonPreviewUsers").PerformClick();
            Assert.Equal(new[] { "cjones" }, AccountNames(dialog));
            Assert.Equal("Connection successful. There are 1 users in that domain.", Ui.Message(dialog));
        }

        [Fact]
        public void ToggleAndSaveKeepOnlyTheCheckedUsers()
        {
            using var dialog = OpenDialog();
            Ui.Find<TextBox>(dialog, "textBoxADEndpoint").Text = Server;
            Ui.Find<ComboBox>(dialog, "comboBoxFilter").SelectedIndex = 0;
            var list = Ui.Find<CheckedListBox>(dialog, "checkedListBoxImportUsers");
            var toggle = Ui.Find<Button>(dialog, "buttonCheckboxListToggle");
            // All users start checked; the toggle unchecks them all and relabels itself, and a
            // second click checks them all again.
            Assert.Equal(3, list.CheckedItems.Count);

            toggle.PerformClick();
            Assert.Equal(0, list.CheckedItems.Count);
            Assert.Equal("check all users", toggle.Text);
            toggle.PerformClick();
            Assert.Equal(3, list.CheckedItems.Count);

            list.SetItemChecked(1, false);
            // Save keeps only checked entries, so bbrown at index 1 is gone.
            Ui.Find<Button>(dialog, "buttonSave").PerformClick();
            Assert.Equal(new[] { "asmith", "cjones" }, AccountNames(dialog));
        }

        [Fact]
        public void ASilentServerGivesTheFailureAndNoUsers()
        {
            using var dialog = OpenDialog();
            Ui.Find<TextBox>(dialog, "textBoxADEndpoint").Text = Silent;
            Ui.Find<Button>(dialog, "buttonPreviewUsers").PerformClick();

            Assert.StartsWith("Connection FAILED. ERROR = ", Ui.Message(dialog));
            Assert.Empty(Listed(dialog));
        }

        [Fact]
        public void TheHelperFindsGroupsAndUsers()
        {
            // With no filter the helper returns all four groups as distinguished names, in this
            // order; an unreachable server gives null and a message.
            Assert.Equal(new[]
            {
                "CN=Backup Operators,OU=Groups,DC=example,DC=local", "CN=Administrators,OU=Groups,DC=example,DC=local",
                "CN=Domain Users,OU=Groups,DC=example,DC=local", "CN=Sales,OU=Groups,DC=example,DC=local"
            }, ActiveDirectoryHelper.GetAdGroups(Server, "", out string message).Cast<string>());
            Assert.Equal(new[] { "CN=Sales,OU=Groups,DC=example,DC=local" },
                ActiveDirectoryHelper.GetAdGroups(Server, "(&(objectCategory=group)(cn=Sales))", out message).Cast<string>());

            Assert.Null(ActiveDirectoryHelper.GetAdGroups(Silent, "", out message));
            Assert.NotEmpty(message);

            var users = ActiveDirectoryHelper.GetAdUsers(Server, "(&(objectCategory=person)(sAMAccountName=cjones))", out message);
            // Properties are keyed by attribute name, and [0] is that attribute's first value.
            Assert.Equal("Carol", users.Cast<System.DirectoryServices.SearchResult>().Single().Properties["givenName"][0]);
            Assert.Equal("Connection successful. There are 1 users in that domain.", message);
        }
    }
}
