namespace Dali.Data
{
  /// <summary>
  /// How the slave switch of a two-switch device works, stored on the first (master) switch as
  /// ECDSwitch.SlaveType with the codes the device answers (RenleLio ECG.SLAVE_TYPE: 0 single,
  /// 1 double, 2 rotary, 0xFF disabled; 0xFF is written to no device, WizardImporter). The slave
  /// settings editor names the same codes its own way: NONE (disabled) turns its settings off,
  /// ROTARY_CONTROL gives the rotary options and STANDALONE, a slave working as a second switch of
  /// its own, the LED options.
  /// </summary>
  public enum SwitchSlaveType : short
  {
    Default = 0,
    Dual = 1,
    Long = 2,
    NoChange = 0xFF,

    STANDALONE = Dual,
    ROTARY_CONTROL = Long,
    NONE = NoChange
  }
}
