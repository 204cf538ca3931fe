/*
 * Enumerates device model codes stored in a byte. Multiple and All both equal 255, so they compare
 * equal and a name produced from 255 cannot tell them apart.
 */
namespace Dali.Data
{
  public enum DeviceModel : byte
  {
    Fluorescent = 0,
    Emergency = 1,
    Discharge = 2,
    Halogen = 3,
    Incandescent = 4,
    Converter = 5,
    LED = 6,
    Switching = 7,
    ColorControl = 8,
    Sequencer = 9,
    Optical = 10,
    Switch = 181,
    SensorPIR = 182,
    Sensor = 183,
    SensorPE = 253,
    MSensor = 254,
    Multiple = 255,
    DC200 = 18,
    DC200OSI = 234,
    DC0402 = 235,
    Unknown = 236,
    All = 255
  }
}
