// Stand-in for the maker's application library (Lorsalix.App.Common.Helpers): the help topics of
// the ECD editors. The ids are those of the program's help context table
// (DaliBuilding.Applications.Common.HelpContextConstant: ECDUserSequence, ECDProfileSequence,
// DeviceECDMultisensor); the maker's topics for the V1 and V2 sensors are not known, so they open
// the sensor settings topic.
namespace Lorsalix.App.Common.Helpers
{
    public enum HelpIdentifier
    {
        UserSeqEditor = 21982,
        ProSeqEditor = 21984,
        SensorSettings = 21887,
        V1SensorSettings = SensorSettings,
        V2SensorSettings = SensorSettings
    }
}
