// Example: another program opening the import-users dialog. Type the directory server
// (127.0.0.1 for the stand-in), pick a filter, and Preview Users. When the dialog closes, the
// program prints the username of each user the dialog kept, one a line (after Save, the
// checked users).
using System;
using System.Data;
using System.Windows.Forms;
using AdminCustomInstall.Forms;

namespace ImportUsers
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new ImportUsersDialog());
        }
    }

    internal class ImportUsersDialog : FrmImportUsersFromActiveDirectory
    {
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (DataRow row in Dt.Rows)
                Console.WriteLine(row["username"]);
            base.OnFormClosed(e);
        }
    }
}
