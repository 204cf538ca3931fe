// Stand-in for the maker's application library (Lorsalix.App): devices made with factory settings.
namespace Lorsalix.App.Data.FactorySettings
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The target type a blueprint gives a sensor's targets, numbered as DaliTargetType: an
    /// ignored target holds no address, an action target addresses any device.
    /// </summary>
    public enum Targets
    {
        IGNORED = 0,
        ACTION_TARGET = 1
    }

    /// <summary>An object made from a blueprint.</summary>
    public interface IFactorySettingsItem
    {
    }

    /// <summary>Makes a device of one type and GTIN with its factory settings.</summary>
    public interface IFactorySettingsBlueprint
    {
        string DeviceType { get; }

        int gtin { get; }

        int BlueprintVersion { get; }

        bool IsCompatible(string firmwareNo);

        IFactorySettingsItem CreateNew();
    }

    /// <summary>
    /// Keeps the registered blueprints and creates an item from the one that matches a device
    /// type, GTIN and firmware.
    /// </summary>
    public class FactorySettingsProductionService
    {
        private static readonly FactorySettingsProductionService _DefaultService = new FactorySettingsProductionService();

        private readonly List<IFactorySettingsBlueprint> _Blueprints = new List<IFactorySettingsBlueprint>();

        public static FactorySettingsProductionService DefaultService
        {
            get { return _DefaultService; }
        }

        public void RegisterBlueprint(IFactorySettingsBlueprint blueprint)
        {
            lock (_Blueprints)
            {
                _Blueprints.Add(blueprint);
            }
        }

        /// <summary>
        /// Creates the item of the newest blueprint of that type and GTIN that is compatible with
        /// the firmware; with <paramref name="useNewestWhenNoneCompatible"/>, the newest blueprint
        /// of that type and GTIN serves when none is. Null when no blueprint serves.
        /// </summary>
        public IFactorySettingsItem Create(string deviceType, int gtin, string firmwareNo, bool useNewestWhenNoneCompatible)
        {
            List<IFactorySettingsBlueprint> candidates;
            lock (_Blueprints)
            {
                candidates = _Blueprints.Where(b => b.DeviceType == deviceType && b.gtin == gtin)
                    .OrderByDescending(b => b.BlueprintVersion).ToList();
            }

            IFactorySettingsBlueprint blueprint = candidates.FirstOrDefault(b => b.IsCompatible(firmwareNo));
            if (blueprint == null && useNewestWhenNoneCompatible)
            {
                blueprint = candidates.FirstOrDefault();
            }

            return blueprint == null ? null : blueprint.CreateNew();
        }
    }
}
