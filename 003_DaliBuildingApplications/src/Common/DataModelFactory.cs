/*
 * Wraps a data object in a DataModel and, for switch and sensor data, registers their nested
 * sub-objects as monitored children of that model. CreateNew builds the model and then calls
 * ApplyMonitoring, which chooses a path from the static type T and not from the runtime type of
 * the data. MonitorSensor walks the sensor's profiles and then hands the sensor's Switch to
 * MonitorSwitch, so a sensor's embedded switch is monitored under the same parent. What
 * MonitorChild does with each child is left to DataModel.
 */
using System;
using Dali.Common;
using Dali.Data;
using System.ComponentModel;


namespace DaliBuilding.Applications.Common
{
    public class DataModelFactory<T> where T : INotifyPropertyChanged, IData, new()
    {
        /// <summary>
        /// Create a new DataModel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataModel<T> CreateNew(T data)
        {
            DataModel<T> m = new DataModel<T>(data);
            ApplyMonitoring(m);

            return m;
        }

        protected static void ApplyMonitoring(DataModel<T> dataModel)
        {
            // monitor additional sub data / integral data must be done manually
            Type t = typeof(T);
            // Types are compared exactly, so a T derived from ECDSwitch or ECDSensor gets no child
            // monitoring, and any other T comes back with none.
            if (t == typeof(ECDSwitch))
            {
                // monitor switch
                MonitorSwitch(dataModel, dataModel.Data as ECDSwitch);
            }
            else if (t == typeof(ECDSensor))
            {
                // monitor sensor
                MonitorSensor(dataModel, dataModel.Data as ECDSensor);
            }
        }

        /// <summary>
        /// Set monitoring on ECDSwitch
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="ecdSwitch"></param>
        protected static void MonitorSwitch(DataModel<T> parent, ECDSwitch ecdSwitch)
        {
            // A null switch, such as a sensor whose Switch is null, is skipped without error.
            if (ecdSwitch != null)
            {
                var profiles = ecdSwitch.Profiles;
                foreach (ECDSwitchProfile p in profiles)
                {
                    parent.MonitorChild(p);
                    // Each profile is registered together with its Sequence, its targets and its
                    // actions, all against the same parent model.
                    parent.MonitorChild(p.Sequence);

                    foreach (var target in p.Targets)
                    {
                        parent.MonitorChild(target);
                    }

                    foreach (var action in p.Actions)
                    {
                        parent.MonitorChild(action);
                    }
                }

                var seq = ecdSwitch.UserSequences;
                foreach (var s in seq)
                {
                    parent.MonitorChild(s);
                }

                var timing = ecdSwitch.Timing;
                if (timing != null)
                {
                    parent.MonitorChild(timing);
                }
            }
        }

        /// <summary>
        /// Set monitoring on ECDSensor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="ecdSensor"></param>
        protected static void MonitorSensor(DataModel<T> parent, ECDSensor ecdSensor)
        {
            if (ecdSensor != null)
            {
                var profiles = ecdSensor.Profiles;
                foreach (ECDSensorProfile p in profiles)
                {
                    // PESettings is optional per profile and, when present, is registered before
                    // the profile itself.
                    if (p.PESettings != null)
                    {
                        parent.MonitorChild(p.PESettings);
                    }
                    parent.MonitorChild(p);

                    foreach (var target in p.Targets)
                    {
                        parent.MonitorChild(target);
                    }
                }

                // Reusing MonitorSwitch registers the sensor's switch profiles, user sequences and
                // timing under the sensor's own model.
                MonitorSwitch(parent, ecdSensor.Switch);
            }
        }
    }
}
