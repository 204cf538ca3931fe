/*
 * Dialog view contract that ScheduleManagerViewModel's constructor receives through MEF.
 */
using System.Waf.Applications;

namespace DaliBuilding.Applications.Views
{
    public interface IScheduleManagerView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
}
