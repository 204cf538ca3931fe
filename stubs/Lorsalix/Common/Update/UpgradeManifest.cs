// Stand-in for the maker's application library (Lorsalix.App): the upgrade steps between database versions
// (read from XML): each step's scripts take a database from one version to the next.
namespace Lorsalix.App.Common.Update
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    [XmlRoot("UpgradeManifest")]
    public class UpgradeManifest
    {
        public UpgradeManifest()
        {
            Steps = new List<UpgradeStep>();
        }

        [XmlAttribute]
        public string LatestVersion { get; set; }

        [XmlElement("Upgrade")]
        public List<UpgradeStep> Steps { get; set; }

        [XmlIgnore]
        public IManifestResourceProvider ResourceProvider { get; set; }

        public string GetLatestVersion()
        {
            return LatestVersion;
        }

        /// <summary>
        /// True when steps lead from fromVersion to toVersion (two different versions); warning joins the
        /// warnings of those steps, or is empty.
        /// </summary>
        public bool CheckIsUpgradeAvailable(string fromVersion, string toVersion, out string warning)
        {
            var steps = FindUpgradePath(fromVersion, toVersion);
            warning = steps == null ? string.Empty
                : string.Join(Environment.NewLine, steps.Where(step => !string.IsNullOrEmpty(step.Warning)).Select(step => step.Warning));
            return steps != null && steps.Count > 0;
        }

        /// <summary>The steps from fromVersion to toVersion in order (none when they are equal), or null when no steps lead there.</summary>
        public IList<UpgradeStep> FindUpgradePath(string fromVersion, string toVersion)
        {
            var path = new List<UpgradeStep>();
            string version = fromVersion;
            while (!string.Equals(version, toVersion, StringComparison.OrdinalIgnoreCase))
            {
                var step = Steps.FirstOrDefault(s => string.Equals(s.From, version, StringComparison.OrdinalIgnoreCase));
                if (step == null || path.Contains(step))
                {
                    return null;
                }
                path.Add(step);
                version = step.To;
            }
            return path;
        }
    }

    public class UpgradeStep
    {
        public UpgradeStep()
        {
            Scripts = new List<string>();
        }

        [XmlAttribute]
        public string From { get; set; }

        [XmlAttribute]
        public string To { get; set; }

        /// <summary>Shown before the upgrade runs, e.g. what it removes.</summary>
        [XmlAttribute]
        public string Warning { get; set; }

        [XmlElement("Script")]
        public List<string> Scripts { get; set; }
    }
}
