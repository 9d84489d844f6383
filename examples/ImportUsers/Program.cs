// Example: another program opening the import-users dialog. Type the directory server
// (127.0.0.1 for the stand-in), pick a filter, and Preview Users.
using System;
using System.Windows.Forms;
using AdminCustomInstall.Forms;

namespace ImportUsers
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new FrmImportUsersFromActiveDirectory());
        }
    }
}
