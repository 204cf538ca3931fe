/*
 * Saves source rows on one controller and matching empty rows on another, copies each across with
 * DataCopierService.DefaultService and saves again. It then reads the rows back to check that the
 * copied values landed while each destination kept its own row key. The constructor calls
 * ProgramMaps.Ensure and then DataCopierService.Initialise for each test. The last test copies a
 * sensor profile in memory only and checks that its nested switch profile is copied into the
 * destination's existing object rather than replacing it.
 */
namespace DaliBuilding.Tests.Common
{
    using System;
    using Dali.Common;
    using Dali.Data;
    using DaliBuilding.Tests.Support;
    using Xunit;

    /// <summary>
    /// Copy and paste through DataCopierService with the program's own maps (ObjectMapping), as
    /// the desktop program sets them up at start-up. Controllers 1801 to 1804.
    /// </summary>
    [Collection("Database")]
    public class DataCopierTests
    {
        public DataCopierTests()
        {
            ProgramMaps.Ensure();
            DataCopierService.Initialise();
        }

        [Fact]
        public void StoredTimerHolidayAndSequenceAreCopiedOntoAnotherControllersOwnRows()
        {
            new Timer { SiteId = 1, ControllerId = 1801, Id = 4, Code = "TIM004", Description = "source timer", Enabled = true, StartDate = new DateTime(2026, 3, 1), Duration = 2, Mask = 0x7F, Style = 1, StartTime = 3600, EndTime = 7200, Interval = 60 }.Save();
            // CreateNew makes the destination with the same Id on controller 1802; saving it first
            // gives it a row key of its own to compare against after the copy.
            Timer.CreateNew(1, 1802, 4).Save();
            new Holiday { SiteId = 1, ControllerId = 1801, Id = 3, Code = "HOL03", Description = "source holiday", Enabled = true, StartDate = new DateTime(2026, 12, 24), Duration = 3 }.Save();
            Holiday.CreateNew(1, 1802, 3).Save();
            new Sequence { SiteId = 1, ControllerId = 1801, Id = 6, Code = "SEQ006", Description = "source sequence", Enabled = true, Steps = "0102030405" }.Save();
            Sequence.CreateNew(1, 1802, 6).Save();

            var timer = Timer.FindByID(1802, 4);
            var holiday = Holiday.FindById(1802, 3);
            var sequence = Sequence.FindByID(1802, 6);
            // Row keys captured before copying, so the asserts below can show each destination
            // kept its own identity.
            int timerId = timer.TimerId, holidayId = holiday.HolidayId, sequenceId = sequence.SequenceId;
            DataCopierService.DefaultService.Copy(Timer.FindByID(1801, 4), timer);
            DataCopierService.DefaultService.Copy(Holiday.FindById(1801, 3), holiday);
            DataCopierService.DefaultService.Copy(Sequence.FindByID(1801, 6), sequence);
            // The copied objects are saved explicitly before the rows are read back below.
            timer.Save();
            holiday.Save();
            sequence.Save();

            timer = Timer.FindByID(1802, 4);
            Assert.Equal(timerId, timer.TimerId);
            // The expected Mask is cast to short to match the property's type; a boxed int would
            // not compare equal to it.
            Assert.Equal(new object[] { "source timer", (short)0x7F, 3600, 7200, 60, new DateTime(2026, 3, 1) },
                         new object[] { timer.Description, timer.Mask, timer.StartTime, timer.EndTime, timer.Interval, timer.StartDate });
            holiday = Holiday.FindById(1802, 3);
            Assert.Equal(holidayId, holiday.HolidayId);
            Assert.Equal(new object[] { "source holiday", new DateTime(2026, 12, 24), 3 }, new object[] { holiday.Description, holiday.StartDate, holiday.Duration });
            sequence = Sequence.FindByID(1802, 6);
            Assert.Equal(sequenceId, sequence.SequenceId);
            Assert.Equal(new object[] { "source sequence", "0102030405" }, new object[] { sequence.Description, sequence.Steps });
        }

        [Fact]
        public void ControllerPasteCopiesTheSourcesStoredProfiles()
        {
            new Profile { SiteId = 1, ControllerId = 1803, Description = "weekday", Enabled = true, TimerId = 4 }.Save();

            // As ControllerListViewModel.PasteController copies each of the source's profiles.
            foreach (var srcProfile in new ControllerInfo { SiteId = 1, ControllerId = 1803 }.Profiles)
            {
                // Each profile starts new and takes the source's fields. Site and controller are
                // set after the copy so the destination's values replace the copied ones.
                var profile = new Profile();
                DataCopierService.DefaultService.Copy(srcProfile, profile);
                profile.SiteId = 1;
                profile.ControllerId = 1804;
                profile.Save();
            }

            var pasted = new ControllerInfo { SiteId = 1, ControllerId = 1804 }.Profiles[0];
            Assert.Equal(new object[] { "weekday", true, 4 }, new object[] { pasted.Description, pasted.Enabled, pasted.TimerId });
            // The pasted profile has a key of its own, so the paste added a row instead of reusing
            // the source's.
            Assert.NotEqual(Profile.FindByControllerId(1, 1803)[0].ProfileId, pasted.ProfileId);
        }

        [Fact]
        public void SensorProfileCopyCarriesItsSwitchProfileIntoTheDestinationsOwn()
        {
            // Built in memory without saving; the two switch profiles have different ids so the
            // test can tell which ones the copy left alone.
            var source = new ECDSensorProfile { SwitchProfile = new ECDSwitchProfile { SwitchProfileId = 180101, SwitchId = 180101, FunctionType = 3, LEDBrightness = 2, SequenceOverrideTime = 40 } };
            var destinationSwitchProfile = new ECDSwitchProfile { SwitchProfileId = 180102, SwitchId = 180102, FunctionType = 1 };
            var destination = new ECDSensorProfile { SwitchProfile = destinationSwitchProfile };

            DataCopierService.DefaultService.Copy(source, destination);

            // The same reference shows the destination's nested object is kept and filled in. Its
            // ids stay as they were, while function type, brightness and override time come from
            // the source.
            Assert.Same(destinationSwitchProfile, destination.SwitchProfile);
            Assert.Equal(new[] { 3, 2, 40 }, new[] { destinationSwitchProfile.FunctionType, destinationSwitchProfile.LEDBrightness, destinationSwitchProfile.SequenceOverrideTime });
            Assert.Equal(new[] { 180102, 180102 }, new[] { destinationSwitchProfile.SwitchProfileId, destinationSwitchProfile.SwitchId });
        }
    }
}
