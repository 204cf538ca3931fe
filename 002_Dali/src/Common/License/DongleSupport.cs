namespace Dali.Common.License
{
  using Dongle;
  using Lorsalix.App.Common;

  /// <summary>
  /// The licence held by the dongle, asked through the dongle's driver. DongleInitialise finds the
  /// dongle, DoChallenge checks that it answers, DonglePrimeRuntime reads the number of controllers
  /// it allows into m_DongleNetwork. Until all three pass, the licence is not in force and
  /// m_DongleNetwork is 0.
  /// </summary>
  public class DongleSupport : IDongleSupport
  {
    /// <summary>
    /// The dongle's memory cell holding the number of controllers allowed.
    /// </summary>
    private const int NetworkCell = 0;

    private const string Title = "DALIBuildings";

    private const string UnlicensedTitle = "DALIBuildings - License dongle not found or invalid.";

    /// <summary>
    /// The number of controllers the dongle allows.
    /// </summary>
    public uint m_DongleNetwork;

    private int _Unit;

    private LicenseInfo _LicenseInfo = LicenseInfo.noKeyFind;

    public int LicensedObjectNo
    {
      get { return (int)m_DongleNetwork; }
    }

    public void DongleInitialise()
    {
      m_DongleNetwork = 0;
      _LicenseInfo = ToLicenseInfo(DongleDriver.FindFirstUnit(out _Unit));
      if (_LicenseInfo == LicenseInfo.NoError)
      {
        // Found, but not in force before the challenge.
        _LicenseInfo = LicenseInfo.unauthorised;
      }
    }

    public void DoChallenge()
    {
      if (_LicenseInfo != LicenseInfo.unauthorised)
      {
        return;
      }

      uint response;
      _LicenseInfo = ToLicenseInfo(DongleDriver.Query(_Unit, (uint)System.Environment.TickCount, out response));
    }

    public void DonglePrimeRuntime()
    {
      if (_LicenseInfo != LicenseInfo.NoError)
      {
        return;
      }

      uint network;
      _LicenseInfo = ToLicenseInfo(DongleDriver.Read(_Unit, NetworkCell, out network));
      m_DongleNetwork = _LicenseInfo == LicenseInfo.NoError ? network : 0;
    }

    /// <summary>
    /// Looks for the dongle again, as it may have been removed or plugged in.
    /// </summary>
    public void ReEvaluate()
    {
      DongleInitialise();
      DoChallenge();
      DonglePrimeRuntime();
    }

    public string DisplayTitle()
    {
      return _LicenseInfo == LicenseInfo.NoError ? Title : UnlicensedTitle;
    }

    public LicenseInfo CheckLicenseInfoByDongle()
    {
      return _LicenseInfo;
    }

    private static LicenseInfo ToLicenseInfo(DongleStatus status)
    {
      switch (status)
      {
        case DongleStatus.Success:
          return LicenseInfo.NoError;
        case DongleStatus.Timeout:
          return LicenseInfo.dev_key_code_timeout;
        default:
          return LicenseInfo.noKeyFind;
      }
    }
  }
}
