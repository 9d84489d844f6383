/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Windows.Forms;

namespace AdminCustomInstall
{
    internal class FrmAzurePCOSummary
    {
        public FrmAzurePCOSummary()
        {
        }
    }
}
