using System.Windows.Forms;

namespace AdminCustomInstall.Wizard
{
    /// <summary>
    /// Base form of the wizard pages. The flags say which of the host's navigation buttons are
    /// enabled while the page is shown.
    /// </summary>
    public class FrmWizardPageTemplate : Form
    {
        public FrmWizardPageTemplate()
        {
        }

        public FrmWizardPageTemplate(string title, bool previous, bool next, bool finish)
        {
            Text = title;
            Previous = previous;
            Next = next;
            Finish = finish;
        }

        public bool Previous { get; }
        public bool Next { get; }
        public bool Finish { get; }

        /// <summary>
        /// Asked before the wizard leaves the page; returning false keeps the user here.
        /// </summary>
        public virtual bool AllowKillFocus()
        {
            return true;
        }
    }
}
