/*
 * Drives the ballast editor end to end: a MEF container supplies DaliCommService, the sub-editor
 * view models and one view object, and the editor then connects to the StandInController serving
 * 127.0.0.220. A group-addressed indirect command is sent through the advanced-control view model,
 * and the test checks device levels on that controller's line A. Both ProgramFactory and
 * DaliCommServiceHelper are initialised from the same container before the editor is built.
 * Dispose clears the helper again afterwards.
 */
namespace DaliBuilding.Tests.Applications
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Threading;
    using Dali.Common;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The ballast editor's advanced control, with the comms service from its MEF export and a
    /// line controller stand-in (controller 220 on 127.0.0.220).
    /// </summary>
    [Collection("Database")]
    public class BallastEditorViewModelTests : IDisposable
    {
        /// <summary>
        /// A single class implements all five view interfaces, so one instance can be exported
        /// under each contract and every composed view model gets the same view.
        /// </summary>
        private class View : IBallastEditorView, IBallastSettingsEditorView, IBallastSceneEditorView, IECGAdvancedControlView, IArcPowerEditorView
        {
            public object DataContext { get; set; }
            public void ShowDialog(object owner) { }
            public void Hide() { }
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so resetting the helper to null keeps a later
            // test in the "Database" collection from finding this container's comms service.
            DaliCommServiceHelper.Initialise((IDaliCommService)null);
        }

        [Fact]
        public void IndirectCommandForAGroupReachesOnlyThatGroup()
        {
            // Saved first, so that ControllerInfo.FindById(220) below can return it.
            new ControllerInfo { SiteId = 1, ControllerId = 220, IPAddress = "127.0.0.220" }.Save();
            // Groups is a bit mask. 1 << 2 sets only bit 2, the group the editor lists as "Group
            // 3". The other device has only bit 0 set, so it must be left alone.
            var inGroup3 = new DaliDevice(0) { Groups = 1 << 2, Level = 0 };
            var inGroup1 = new DaliDevice(1) { Groups = 1, Level = 0 };
            using (var controller = new StandInController("127.0.0.220", 220, 1, lineA: new[] { inGroup3, inGroup1 }))
            {
                controller.Start();
                var view = new View();
                var container = new CompositionContainer(new TypeCatalog(typeof(DaliCommService), typeof(BallastSettingsEditorViewModel),
                    typeof(BallastSceneEditorViewModel), typeof(ECGAdvancedControlViewModel), typeof(ArcPowerEditorViewModel)));
                container.ComposeExportedValue<IBallastEditorView>(view);
                container.ComposeExportedValue<IBallastSettingsEditorView>(view);
                container.ComposeExportedValue<IBallastSceneEditorView>(view);
                container.ComposeExportedValue<IECGAdvancedControlView>(view);
                container.ComposeExportedValue<IArcPowerEditorView>(view);
                // Both helpers take the same container, so the editor and its sub-view models
                // share one DaliCommService instance.
                ProgramFactory.Initialise(container);
                DaliCommServiceHelper.Initialise(container);
                var editor = new BallastEditorViewModel(view) { ActiveLine = DaliLine.LineA };
                editor.SelectedController = ControllerInfo.FindById(220);
                // The connection is made asynchronously. SpinUntil polls IsConnectedToController
                // for up to 30 seconds and returns false on timeout, which fails the test.
                Assert.True(SpinWait.SpinUntil(editor.IsConnectedToController, 30000));

                // "Group 3" is the option with value 2; command 5 recalls the maximum level.
                editor.TargetId = 2;
                editor.AdvancedControlViewModel.SendIndirectCommandCommand.Execute("5");

                // Only the device whose mask has bit 2 set reaches 254. The device in group 1
                // keeps the level 0 it started with.
                Assert.Equal(254, inGroup3.Level);
                Assert.Equal(0, inGroup1.Level);
            }
        }
    }
}
