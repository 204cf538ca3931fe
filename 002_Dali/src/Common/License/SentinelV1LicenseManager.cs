namespace Dali.Common.License
{
  using Dali.Common.License.DataProxy;
  using Lorsalix.App.Common;

  /// <summary>
  /// The licence of the dongle: its state and name from the dongle, its capacity the number of
  /// controllers the dongle allows, checked against the online controllers of the proxy. Every
  /// check fails unless the dongle's licence is in force.
  /// </summary>
  public class SentinelV1LicenseManager : ILicenseManager
  {
    public DongleSupport LicenseDongle { get; set; }

    public ControllerProxy ControllerDataProxy { get; set; }

    public void ReEvaluate()
    {
      LicenseDongle.ReEvaluate();
    }

    public string RetrieveLicenseName()
    {
      return LicenseDongle.DisplayTitle();
    }

    public LicenseInfo RetrieveLicenseInfo()
    {
      LicenseInfo info = LicenseDongle.CheckLicenseInfoByDongle();
      return info == LicenseInfo.NoError ? LicenseInfo.licenced : info;
    }

    public bool CheckLicense()
    {
      return RetrieveLicenseInfo() == LicenseInfo.licenced
        && ControllerDataProxy.CurrentOnlineControllerCount <= GetMaximumCapacity();
    }

    /// <summary>
    /// The controller is licensed when the strict filter keeps it.
    /// </summary>
    public bool CheckLicense(int controllerId)
    {
      return RetrieveLicenseInfo() == LicenseInfo.licenced
        && ControllerDataProxy.FindByControllerId(controllerId, true) != null;
    }

    public int GetMaximumCapacity()
    {
      return LicenseDongle.LicensedObjectNo;
    }

    public bool IsFullCapacity()
    {
      return ControllerDataProxy.CurrentOnlineControllerCount >= GetMaximumCapacity();
    }
  }
}
