/*
 * Checks ActionCollection's value lists. ManageActionValues gives each action type its option
 * list, default value and indirect flag. GenerateActionValuesByController builds the sequence-step
 * options from a sequence saved for controller 107 in the shared database.
 */
namespace DaliBuilding.Tests.Common
{
    using System.Collections.Generic;
    using System.Linq;
    using Dali.Common;
    using Dali.Data;
    using Lorsalix.App.Common;
    using Xunit;

    [Collection("Database")]
    public class ActionCollectionTests
    {
        [Fact]
        public void ActionTypesGiveTheirOptionsAndDefaults()
        {
            IList<KeyValuePair<string, int>> options;
            int defaultValue;
            bool indirect;

            // Level has no option list and a default of 100, and is not indirect.
            ActionCollection.ManageActionValues((int)InputProfileActionType.Level, out options, out defaultValue, out indirect);
            Assert.Null(options);
            Assert.Equal(100, defaultValue);
            Assert.False(indirect);

            ActionCollection.ManageActionValues((int)InputProfileActionType.Emergency, out options, out defaultValue, out indirect);
            // Emergency hands back the shared EmergencyActionValueList instance itself, and the
            // default is one of its values.
            Assert.Same(ActionCollection.EmergencyActionValueList, options);
            Assert.Contains(options, o => o.Value == defaultValue);
            Assert.True(indirect);

            ActionCollection.ManageActionValues((int)InputProfileActionType.Empty, out options, out defaultValue, out indirect);
            Assert.Contains(options, o => o.Value == defaultValue);
        }

        [Fact]
        public void SequenceStepsAreOfferedPerControllerSequence()
        {
            // A sequence saved for site 1, controller 107 gives the lookup below something to
            // list.
            Sequence.CreateNew(1, 107, 1).Save();

            IList<KeyValuePair<string, int>> startSequence, guardOverride;
            ActionCollection.GenerateActionValuesByController(1, 107, out startSequence, out guardOverride);

            // The 256 options cover 32 sequences times 8 steps. Value 64 = 2 × 32 + 0 gives
            // "SEQ01: Step 03 ", and value 4 = 0 × 32 + 4 gives "SEQ05: Step 01 ". Each key ends
            // with a trailing space.
            Assert.Equal(256, startSequence.Count);
            Assert.Equal("SEQ01: Step 03 ", startSequence.Single(o => o.Value == 2 * 32).Key);
            Assert.Equal("SEQ05: Step 01 ", startSequence.Single(o => o.Value == 4).Key);
            Assert.Equal(33, guardOverride.Count);
        }
    }
}
