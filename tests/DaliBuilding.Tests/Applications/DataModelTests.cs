/*
 * Tests for change tracking in DataModel<T> and OnTheFlyCollection<T>. Edits made straight on the
 * wrapped object set IsDirty and raise PropertyChanged. CancelEdit writes the original values back
 * into that same instance, tracking can be suspended or widened to monitored children, and the
 * collection sorts its changes into added, deleted and modified lists until Reset takes the
 * current state as its new starting point. The second class saves to the database and checks which
 * values CancelEdit brings back after a Save.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.Linq;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Tests.Support;
    using Xunit;

    public class DataModelTests
    {
        public DataModelTests()
        {
            // xUnit builds a new instance for each test, so this call runs before any model in
            // every test is built.
            ProgramMaps.Ensure();
        }

        [Fact]
        public void EditMarksTheModelDirtyAndCancelRestoresTheCopy()
        {
            var group = new Group { Code = "G01", Description = "Foyer", Enabled = true };
            // The model takes the group as it stands here; every later edit is made on the group
            // itself, not through the model.
            var model = new DataModel<Group>(group);
            var changed = new List<string>();
            // Records each property name the model announces, so the test can check that IsDirty
            // is raised as a property change.
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.False(model.IsDirty);

            group.Description = "Lobby";
            group.Enabled = false;

            Assert.True(model.IsDirty);
            Assert.Contains("IsDirty", changed);

            model.CancelEdit();

            Assert.False(model.IsDirty);
            // CancelEdit keeps the same instance as Data and writes the values back into it, while
            // CachedData still reads Foyer.
            Assert.Same(group, model.Data);
            Assert.Equal("Foyer", group.Description);
            Assert.True(group.Enabled);
            Assert.Equal("Foyer", model.CachedData.Description);
        }

        [Fact]
        public void SuspendedTrackingAndMonitoredChildren()
        {
            var group = new Group { Description = "Foyer" };
            var child = new Group { Description = "Stairs" };
            var model = new DataModel<Group>(group);

            // While tracking is suspended, edits to the wrapped object leave IsDirty false.
            model.SuspendTracking();
            group.Description = "Lobby";
            Assert.False(model.IsDirty);
            model.ResumeTracking();

            // Once the child is monitored, a change on the child alone makes the parent model
            // dirty.
            model.MonitorChild(child);
            child.Description = "Lift";
            Assert.True(model.IsDirty);

            model.CancelEdit();
            // After UnmonitorChild, child edits no longer reach IsDirty, so the model stays clean
            // after CancelEdit.
            model.UnmonitorChild(child);
            child.Description = "Ramp";
            Assert.False(model.IsDirty);
        }

        [Fact]
        public void OnTheFlyCollectionTracksAddedDeletedAndModifiedItems()
        {
            var first = new Group { Description = "First" };
            var second = new Group { Description = "Second" };
            // Items passed in count as the list's own: removing one lists it as deleted, and
            // editing one lists it as modified.
            var collection = new OnTheFlyCollection<Group>(new List<Group> { first, second });
            Assert.False(collection.IsDirty);

            var added = new Group { Description = "Added" };
            collection.Objects.Add(added);
            collection.Objects.Remove(first);
            second.Description = "Renamed";

            Assert.True(collection.IsDirty);
            Assert.Equal(new[] { added }, collection.AddedObjects);
            Assert.Equal(new[] { first }, collection.DeletedObjects);
            Assert.Same(second, collection.ModifiedObjects.Single().Data);

            // An item added and removed again leaves no trace; a deleted item added back is no longer deleted.
            collection.Objects.Remove(added);
            collection.Objects.Add(first);
            Assert.Empty(collection.AddedObjects);
            Assert.Empty(collection.DeletedObjects);

            // Reset clears IsDirty and rolls the modified item back, so second reads "Second"
            // again.
            collection.Reset();

            Assert.False(collection.IsDirty);
            Assert.Equal("Second", second.Description);
            Assert.Empty(collection.ModifiedObjects);

            // As the device types screen saves: an item added before Reset is then one of the
            // list's own, so its later edit and removal are tracked.
            collection.Objects.Add(added);
            collection.Reset();
            added.Description = "Edited";
            Assert.Same(added, collection.ModifiedObjects.Single().Data);
            collection.Objects.Remove(added);
            Assert.Equal(new[] { added }, collection.DeletedObjects);
        }
    }

    /// <summary>
    /// xUnit does not run classes of one collection in parallel, which keeps these tests from
    /// racing on the shared database.
    /// </summary>
    [Collection("Database")]
    public class DataModelSaveTests
    {
        public DataModelSaveTests()
        {
            ProgramMaps.Ensure();
        }

        [Fact]
        public void CancelAfterASaveKeepsTheSavedValues()
        {
            var group = new Group { SiteId = 1, ControllerId = 260, Id = 3, Code = "GA03", Description = "Foyer", Enabled = true };
            var model = new DataModel<Group>(group);
            group.Description = "Lobby";
            // Save returns true and clears IsDirty, yet CachedData still holds the value from
            // before the save.
            Assert.True(model.Save());
            Assert.False(model.IsDirty);
            Assert.Equal("Foyer", model.CachedData.Description);

            group.Description = "Stairs";
            model.CancelEdit();

            // Although CachedData read Foyer right after the Save, CancelEdit returns to Lobby,
            // the saved value, which is also the stored one.
            Assert.Equal("Lobby", group.Description);
            Assert.Equal("Lobby", Group.FindByID(260, 3).Description);
        }
    }
}
