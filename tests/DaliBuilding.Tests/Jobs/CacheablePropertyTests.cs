/*
 * Checks that a CacheableProperty stays expired until its update delegate runs once without
 * throwing, and that Update contains a throwing delegate rather than letting it escape.
 */
namespace DaliBuilding.Tests.Jobs
{
    using System;
    using Dali.Jobs.Cache;
    using Xunit;

    public class CacheablePropertyTests
    {
        [Fact]
        public void IsExpiredUntilAnUpdateSucceeds()
        {
            int calls = 0;
            var property = new CacheableProperty(60, () => calls++);
            Assert.True(property.IsExpired);

            property.Update();

            Assert.Equal(1, calls);
            Assert.False(property.IsExpired);
        }

        [Fact]
        public void FailedUpdateLeavesThePropertyExpired()
        {
            var property = new CacheableProperty(60, () => { throw new InvalidOperationException(); });

            // The delegate throws; the test fails here unless Update handles the exception itself.
            property.Update();

            Assert.True(property.IsExpired);
        }
    }
}
