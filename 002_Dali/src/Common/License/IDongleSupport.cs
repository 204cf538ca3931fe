/*
 * Declares dongle licensing: initialise, re-evaluate, a display title, license info and a licensed
 * object count.
 */
namespace Dali.Common.License
{
  using NLog;
  using Lorsalix.App.Common;

  public interface IDongleSupport
  {
    void DongleInitialise();

    void ReEvaluate();

    string DisplayTitle();

    LicenseInfo CheckLicenseInfoByDongle();

    int LicensedObjectNo { get; }
  }
}
