/*
 * Checks that the schedule manager, composed through MEF and opened the way the main toolbar opens
 * it, lists a schedule due tomorrow by default and switches to a failed, overdue schedule once the
 * "Failed Schedules" view option is chosen. The test saves two schedules and builds a container
 * with the view model, DaliCommService and a do-nothing view. It wires ProgramFactory with a
 * command that records whatever is shown. The shared DaliCommServiceHelper default is swapped for
 * the container's and restored in the finally block, so later tests in the Database collection get
 * the earlier service back.
 */
namespace DaliBuilding.Tests.Applications
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Waf.Applications;
    using Dali.Common;
    using Dali.Data;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using Xunit;

    [Collection("Database")]
    public class ScheduleManagerViewModelTests
    {
        /// <summary>
        /// Windowless view whose ShowDialog and Hide do nothing, so the view model can run without
        /// any UI.
        /// </summary>
        private class ScheduleManagerView : IScheduleManagerView
        {
            public object DataContext { get; set; }

            public void ShowDialog(object owner) { }

            public void Hide() { }
        }

        [Fact]
        public void UpcomingSchedulesAreListedFirstAndFailedOnesOnRequest()
        {
            var due = NewSchedule("SMV01", DateTime.Now.AddDays(1), false);
            var failed = NewSchedule("SMV02", DateTime.Now.AddDays(-1), true);
            var container = new CompositionContainer(new TypeCatalog(typeof(ScheduleManagerViewModel), typeof(DaliCommService)));
            container.ComposeExportedValue<IScheduleManagerView>(new ScheduleManagerView());
            object shown = null;
            // Every view model the program factory shows lands in shown, which lets the test check
            // that Activate displayed this one.
            ProgramFactory.Initialise(container, new DelegateCommand(p => shown = p));
            // Kept so the finally block can put the process-wide service back; otherwise later
            // tests would talk through this test's container.
            var previous = DaliCommServiceHelper.DefaultService;
            DaliCommServiceHelper.Initialise(container);
            try
            {
                // As the main toolbar's command opens it (MainViewModel.ViewScheduleManager).
                var viewModel = ViewModelFactory.DefaultFactory.Get<ScheduleManagerViewModel>();
                viewModel.RefreshScheduleList();
                viewModel.Activate();

                Assert.Same(viewModel, shown);
                var listed = viewModel.Schedules.Select(s => s.ScheduleId).ToList();
                Assert.Contains(due.ScheduleId, listed);
                Assert.DoesNotContain(failed.ScheduleId, listed);

                // Only the option's value is set here, so the next read of Schedules must already
                // be filtered with no further refresh call.
                viewModel.SelectedViewOption = viewModel.ViewOptions.Single(o => o.Key == "Failed Schedules").Value;

                listed = viewModel.Schedules.Select(s => s.ScheduleId).ToList();
                Assert.Contains(failed.ScheduleId, listed);
                Assert.DoesNotContain(due.ScheduleId, listed);
            }
            finally
            {
                DaliCommServiceHelper.Initialise(previous);
            }
        }

        /// <summary>
        /// Saves an enabled schedule whose name, code and description are all the given code,
        /// starting on the trigger time's date.
        /// </summary>
        private static Schedule NewSchedule(string code, DateTime triggerTime, bool failed)
        {
            var schedule = new Schedule
            {
                SchName = code, SchDescription = string.Empty, SchList = string.Empty, SchType = 1, TriggerTime = triggerTime,
                Id = 1, Code = code, Description = code, Enabled = true, StartDate = triggerTime.Date, Duration = 1, Data = string.Empty, Failed = failed,
            };
            schedule.Save();
            return schedule;
        }
    }
}
