namespace Dali.Common
{
  using Dali.Common.License;

  /// <summary>
  /// A simple object which has ability to work with a standard DACT License Manager by implementing this interface
  /// </summary>
  public interface ILicenseRestrictionSupport
  {
    /// <summary>
    /// License manager used by this object
    /// </summary>
    ILicenseManager LicenseRestriction { get; }

    /// <summary>
    /// Update license manager
    /// </summary>
    /// <param name="licenseRestriction">New license manager object by given line (usually line A)</param>
    void UpdateLicenseRestriction(ILicenseManager licenseRestriction);
  }
}
