namespace DaliBuilding.Tests.Logic
{
    using System.Threading;
    using System.Threading.Tasks;
    using Dali.Logic;
    using global::LineController;
    using Xunit;

    [Collection("Database")]
    public class DiscoveryManagerTests
    {
        /// <summary>
        /// A discovery over an address range (the IP range dialog's) listens until it is told to
        /// stop; disposing the manager while it listens ends it. Controller 221 on 127.0.0.221
        /// answers first, so the listener is known to be running.
        /// </summary>
        [Fact]
        public void DisposedWhileARangedDiscoveryListensItCompletes()
        {
            using (var controller = new StandInController("127.0.0.221", 221, 1))
            {
                controller.Start();
                var manager = new DiscoveryManager();
                var found = new ManualResetEventSlim();
                var completed = new ManualResetEventSlim();
                manager.ControllerDiscovered += info => found.Set();
                manager.DiscoveryCompleted += (success, message) => completed.Set();
                var finding = Task.Run(() => manager.FindByTargetAddress("127.0.0", 221, 222, false));
                Assert.True(found.Wait(30000), "nothing found");

                manager.Dispose();

                Assert.True(completed.Wait(30000), "no DiscoveryCompleted");
                Assert.False(manager.IsBusy);
                finding.Wait();
            }
        }
    }
}
