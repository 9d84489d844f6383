/*
 * A dialog contract exposing previous, next, finish and cancel controls plus a focus-leave
 * permission query.
 */
using System.Windows.Forms;

namespace DalvoNo
{
    public interface IWizardDialog
    {
        Control NavigatePrevious { get; }
        Control NavigateNext { get; }
        Control NavigateFinish { get; }
        Control NavigateCancel { get; }
        bool AllowKillFocus();
    }
}
