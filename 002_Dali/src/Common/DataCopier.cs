namespace Dali.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data.Linq.Mapping;
  using System.Linq;
  using System.Reflection;

  using AutoMapper;

  using Dali.Data;

  /// <summary>
  /// Copies the values of one data object onto another of its type with the AutoMapper maps the
  /// program sets up. The destination keeps its own identity: its primary key and database
  /// generated columns (identity, row version), and the key columns of each association its map
  /// ignores (for example SiteId and ControllerId behind an ignored ControllerInfo), so a copy
  /// saved afterwards updates the destination's own row, or inserts a new one.
  /// </summary>
  public class DataCopier : IDataCopier
  {
    public void Copy<T>(T source, T destination) where T : IData
    {
      Map(source, destination);

      // A profile's children are not columns of it; they are copied after the profile itself, as
      // are a switch's timing, user sequences and profiles and a sensor's profiles, each into the
      // destination's own.
      if (source is ECDSwitchProfile)
      {
        CopySwitchProfileChildren(source as ECDSwitchProfile, destination as ECDSwitchProfile);
      }
      else if (source is ECDSensorProfile)
      {
        CopySensorProfileChildren(source as ECDSensorProfile, destination as ECDSensorProfile);
      }
      else if (source is ECDSwitch srcSwitch && destination is ECDSwitch destSwitch)
      {
        Map(srcSwitch.Timing, destSwitch.Timing);
        for (int i = 0; i < srcSwitch.UserSequences.Count && i < destSwitch.UserSequences.Count; i++)
        {
          Map(srcSwitch.UserSequences[i], destSwitch.UserSequences[i]);
        }
        for (int i = 0; i < srcSwitch.Profiles.Count && i < destSwitch.Profiles.Count; i++)
        {
          Copy(srcSwitch.Profiles[i], destSwitch.Profiles[i]);
        }
      }
      else if (source is ECDSensor srcSensor && destination is ECDSensor destSensor)
      {
        for (int i = 0; i < srcSensor.Profiles.Count && i < destSensor.Profiles.Count; i++)
        {
          Copy(srcSensor.Profiles[i], destSensor.Profiles[i]);
        }
      }
    }

    /// <summary>
    /// Mapper.Map of source onto destination, with the destination's identity written back.
    /// </summary>
    protected void Map<T>(T source, T destination)
    {
      IList<PropertyInfo> identity = IdentityMembers(destination.GetType(), Mapper.Configuration.FindTypeMapFor<T, T>());
      object[] kept = identity.Select(p => p.GetValue(destination, null)).ToArray();

      Mapper.Map(source, destination);

      for (int i = 0; i < identity.Count; i++)
      {
        identity[i].SetValue(destination, kept[i], null);
      }
    }

    protected virtual void CopySwitchProfileChildren(ECDSwitchProfile src, ECDSwitchProfile dest)
    {
    }

    protected virtual void CopySensorProfileChildren(ECDSensorProfile src, ECDSensorProfile dest)
    {
    }

    private static IList<PropertyInfo> IdentityMembers(Type type, TypeMap map)
    {
      PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

      var names = new HashSet<string>(properties
        .Where(p => p.GetCustomAttribute<ColumnAttribute>() is ColumnAttribute c && (c.IsPrimaryKey || c.IsDbGenerated))
        .Select(p => p.Name));

      if (map != null)
      {
        foreach (PropertyMap ignored in map.PropertyMaps.Where(pm => pm.Ignored))
        {
          var association = properties.Where(p => p.Name == ignored.DestinationName)
            .Select(p => p.GetCustomAttribute<AssociationAttribute>()).FirstOrDefault();
          if (association != null && association.IsForeignKey)
          {
            names.UnionWith(association.ThisKey.Split(',').Select(k => k.Trim()));
          }
        }
      }

      return properties.Where(p => names.Contains(p.Name) && p.CanRead && p.CanWrite).ToList();
    }
  }
}
