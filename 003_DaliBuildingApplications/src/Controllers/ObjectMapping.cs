using AutoMapper;
using Dali.Data;

namespace DaliBuilding.Applications.Controllers
{
    /// <summary>
    /// The AutoMapper maps the program copies its data objects with (DataCopierService and the
    /// importers call Mapper.Map). ApplicationController sets them up at start-up.
    /// </summary>
    public static class ObjectMapping
    {
        public static void Create()
        {
            Mapper.Initialize(cfg =>
            {
                //map controller
                cfg.CreateMap<ControllerInfo, ControllerInfo>();
                // Holiday is mapped again further down with ControllerInfo ignored. Both calls
                // configure the same type pair.
                cfg.CreateMap<Holiday, Holiday>();
                //map devices and different actions
                cfg.CreateMap<CommandStep, CommandStep>();
                cfg.CreateMap<Group, Group>();
                cfg.CreateMap<PointDeviceTemplate, PointDevice>();
                cfg.CreateMap<TimerTemplate, Timer>();
                // The back-reference to the owning controller is not copied, so a mapped copy does not
                // carry the source's ControllerInfo.
                cfg.CreateMap<Input, Input>()
                    .ForMember(inp => inp.ControllerInfo, opt => opt.Ignore());
                cfg.CreateMap<InputProfile, InputProfile>()
                    .ForMember(obj => obj.Input, opt => opt.Ignore());
                cfg.CreateMap<Output, Output>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                cfg.CreateMap<Dali.Data.Device, Dali.Data.Device>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                // Live data state and the controller link are excluded. Only the configuration of a
                // point is copied.
                cfg.CreateMap<Point, Point>()
                    .ForMember(obj => obj.CurrentDataState, opt => opt.Ignore())
                    .ForMember(obj => obj.CurrentInvalidDataState, opt => opt.Ignore())
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                cfg.CreateMap<Holiday, Holiday>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                // The steps are copied as stored (Steps, Actions), not through their decoded views.
                cfg.CreateMap<Sequence, Sequence>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore())
                    .ForMember(obj => obj.CommandSteps, opt => opt.Ignore());
                cfg.CreateMap<NetworkValue, NetworkValue>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                cfg.CreateMap<ActionList, ActionList>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore())
                    .ForMember(obj => obj.Steps, opt => opt.Ignore());
                cfg.CreateMap<Timer, Timer>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                // A group's action at a timer: the group and timer links are not copied. Action has no
                // setter and is built from Mask only once, so its value is copied after the map.
                cfg.CreateMap<GroupTimer, GroupTimer>()
                    .ForMember(obj => obj.Group, opt => opt.Ignore())
                    .ForMember(obj => obj.Timer, opt => opt.Ignore())
                    .ForMember(obj => obj.TimerInstance, opt => opt.Ignore())
                    .AfterMap((src, dest) => dest.Action.Param = src.Action.Param);
                cfg.CreateMap<CustomZone, CustomZone>();
                cfg.CreateMap<PointDevice, PointDevice>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                cfg.CreateMap<Dali.Data.Profile, Dali.Data.Profile>()
                    .ForMember(obj => obj.ControllerInfo, opt => opt.Ignore());
                //brand new tables
                cfg.CreateMap<ECDSwitch, ECDSwitch>();
                // Parent links in both directions are ignored on these ECD switch types, so copying
                // one object does not pull its related objects along. A profile keeps its own keys
                // while mapped: the FunctionType setter reads the profile's actions by its id, and
                // Sequence reads its sequence by ProfileSequenceId; the sequence's values go into
                // the profile's own sequence, which keeps its key and row version.
                cfg.CreateMap<ECDSwitchProfile, ECDSwitchProfile>()
                    .ForMember(obj => obj.SwitchProfileId, opt => opt.Ignore())
                    .ForMember(obj => obj.ProfileSequenceId, opt => opt.Ignore())
                    .ForMember(obj => obj.Sequence, opt => opt.UseDestinationValue())
                    .ForMember(obj => obj.ECDSequence, opt => opt.Ignore())
                    .ForMember(obj => obj.ECDSwitch, opt => opt.Ignore());
                cfg.CreateMap<ECDSequence, ECDSequence>()
                    .ForMember(obj => obj.SequenceId, opt => opt.Ignore())
                    .ForMember(obj => obj.Timestamp, opt => opt.Ignore());
                cfg.CreateMap<ECDSwitchProfileAction, ECDSwitchProfileAction>()
                    .ForMember(c => c.ECDSwitchProfile, opt => opt.Ignore());
                cfg.CreateMap<ECDSwitchProfileTarget, ECDSwitchProfileTarget>()
                    .ForMember(c => c.ECDSwitchProfile, opt => opt.Ignore());
                cfg.CreateMap<ECDSwitchTiming, ECDSwitchTiming>()
                    .ForMember(obj => obj.ECDSwitch, opt => opt.Ignore());
                cfg.CreateMap<ECDSensor, ECDSensor>();
                // A sensor profile's switch profile and PE settings are its children: DataCopier
                // copies them into the destination's own, as it does a switch profile's actions.
                cfg.CreateMap<ECDSensorProfile, ECDSensorProfile>()
                    .ForMember(obj => obj.ECDSensor, opt => opt.Ignore())
                    .ForMember(obj => obj.SwitchProfile, opt => opt.Ignore())
                    .ForMember(obj => obj.PESettings, opt => opt.Ignore());
                cfg.CreateMap<ECDSensorProfilePE, ECDSensorProfilePE>()
                    .ForMember(obj => obj.ECDSensorProfile, opt => opt.Ignore());
                cfg.CreateMap<ArcPowerLevel, ArcPowerLevel>();

                cfg.CreateMap<Dali.LineControllerPrime.BMBallast, Dali.LineControllerPrime.BMBallast>();
            });
        }
    }
}
