namespace Dali.Data
{
  /// <summary>
  /// How the slave switch of a two-switch device behaves, stored on the first (master) switch as
  /// ECDSwitch.SlaveType. 255 (0xFF) writes nothing to the device (WizardImporter) and is the
  /// master's factory value (ECDSwitchV512Blueprint); 0 is the second switch's value. The code
  /// states no other value, nor how the slave settings editor's own names (NONE turns its
  /// settings off, STANDALONE and ROTARY_CONTROL give the LED and rotary options) relate to the
  /// stored ones: they follow in order, as values of their own.
  /// </summary>
  public enum SwitchSlaveType : short
  {
    Default = 0,
    Dual = 1,
    Long = 2,
    STANDALONE = 3,
    ROTARY_CONTROL = 4,
    NONE = 5,
    NoChange = 255
  }
}
