namespace Dali.Common.License
{
  using Lorsalix.App.Common;

  /// <summary>
  /// Standard DACT License Manager
  /// </summary>
  public interface ILicenseManager
  {
    /// <summary>
    /// Refesh and re-check license information.
    /// </summary>
    void ReEvaluate();

    /// <summary>
    /// Evaluted license name.
    /// </summary>
    /// <returns>Returns a license editio name such as Professional, Home.</returns>
    string RetrieveLicenseName();

    /// <summary>
    /// Get current license information.
    /// </summary>
    /// <returns>Returns a license information instance.</returns>
    LicenseInfo RetrieveLicenseInfo();

    /// <summary>
    /// Validate the license is under restriction of a given capacity.
    /// </summary>
    /// <returns>Returns TRUE if number of controller information host in a valid license is under the restriction.</returns>
    bool CheckLicense();

    /// <summary>
    /// Validate the license for a given controller.
    /// </summary>
    /// <param name="controllerId">Controller ID</param>
    bool CheckLicense(int controllerId);

    /// <summary>
    /// Get the restriction capacity.
    /// </summary>
    /// <returns>Returns the total capacity allowed to host in license version.</returns>
    int GetMaximumCapacity();

    /// <summary>
    /// Check if the restriction is full.
    /// </summary>
    /// <returns>Returns TRUE if the restriction is full.</returns>
    bool IsFullCapacity();
  }
}
