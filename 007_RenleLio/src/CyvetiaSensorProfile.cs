/*
 * Holds one sensor profile: integer and float settings written as XML attributes, a nested
 * CyvetiaPEProfile, a list of four actions and a list of four targets. The constructor gives every
 * setting a starting value and fills both lists. The targets are exposed to XML through the
 * SensorTargets array property, which copies them out on read and replaces the list on write.
 */
using System;
using System.Collections.Generic;

using System.Collections;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    public class CyvetiaSensorProfile
    {
        public const int MAX_ACTIONS = 4;
        public const int MAX_TARGETS = 4;
        /// <summary>
        /// List of actions
        /// </summary>
        private ArrayList listActions;
        /// <summary>
        /// List of targets
        /// </summary>
        private ArrayList listSensorTargets;

        [XmlAttribute("AdvFunction")]
        public int advancedFunction;

        /// <summary>
        /// Several fields also have initializers, but the constructor below assigns each of them
        /// again, and its values are the ones a new profile ends up with.
        /// </summary>
        [XmlAttribute("S_OverrideTime")]
        public int sensor_override_time = 1;
        
        [XmlAttribute("S_PowerOnMode")]
        public int sensor_power_on_mode;

        [XmlAttribute("S_IdleOffTime")]
        public int sensor_idle_off_time = 20;
        
        [XmlAttribute("S_OffTime")]
        public int sensor_off_mode = 3;
        
        [XmlAttribute("S_On_Level")]
        public int sensor_on_lvl;
        
        [XmlAttribute("S_OnMode")]
        public int sensor_on_mode;

        [XmlAttribute("S_ListenOffMode")]
        public int sensor_listen_off_mode;

        [XmlAttribute("S_ListenOnMode")]
        public int sensor_listen_on_mode;

        [XmlAttribute("S_TargetLuxHB")]
        public float sensor_target_lux_hb;
        
        [XmlAttribute("S_TargetLuxLB")]
        public int sensor_target_lux_lb;

        [XmlAttribute("S_LUX_Tolerance")]
        public int sensor_lux_tolerance;
        
        [XmlAttribute("S_LightActionTime")]
        public int sensor_light_action_time;
        
        [XmlAttribute("S_LightStepTime")]
        public int sensor_light_step_time;

        [XmlAttribute("S_QueryStatus")]
        public int sensor_query_status;

        [XmlAttribute("S_ComfortLevel")]
        public int sensor_comfort_level;

        [XmlAttribute("S_Mode")]
        public int sensor_mode = 2;

        [XmlAttribute("S_LUX_Range")]
        public int lux_sensor_range;

        [XmlAttribute("S_PIR_Sensitivity")]
        public int sensor_pir_sensitivity = 5;

        [XmlAttribute("S_WARN_MODE")]
        public int sensor_warnmode;

        /// <summary>
        /// Starts as a new instance from the constructor; a document without this element leaves
        /// that default in place.
        /// </summary>
        [XmlElement("S_PE_SETTINGS")]
        public CyvetiaPEProfile PeProfileSettings;

        public CyvetiaSensorProfile()
        {
            this.advancedFunction = 0;
            sensor_override_time = 1;
            sensor_power_on_mode = 0;
            sensor_pir_sensitivity = 5;
            sensor_idle_off_time = 20;
            // Overrides the field initializer of 3, so a freshly constructed profile has
            // sensor_off_mode 16.
            sensor_off_mode = 16;
            sensor_on_mode = 1;
            sensor_on_lvl = 254;
            sensor_listen_off_mode = 5;
            sensor_listen_on_mode = 1;
            sensor_target_lux_hb = 1000.0f;
            sensor_target_lux_lb = 0;
            sensor_lux_tolerance = 0;            
            sensor_light_action_time = 0;
            sensor_light_step_time = 0;
            sensor_query_status = 0;
            sensor_comfort_level = 0;
            sensor_mode = 2;
            lux_sensor_range = 0;
            this.listActions = new ArrayList();
            for (int index = 0; index < MAX_ACTIONS; index++)
            {
                this.listActions.Add(new CyvetiaAction());
            }
            this.listSensorTargets = new ArrayList();
            for (int index = 0; index < MAX_TARGETS; index++)
            {
                // Each target gets its slot index, 0 to 3, when it is created.
                this.listSensorTargets.Add(new CyvetiaTarget(index));
            }
            this.PeProfileSettings = new CyvetiaPEProfile();
        }

        [XmlElement("SensorTargets")]
        public CyvetiaTarget[] SensorTargets
        {
            get
            {
                // Copies the current targets into a new array, so the caller can replace entries
                // without touching the list; the target objects themselves are still shared.
                CyvetiaTarget[] targets = new CyvetiaTarget[this.listSensorTargets.Count];
                this.listSensorTargets.CopyTo(targets);
                return targets;
            }
            set
            {
                // Null is ignored. Any other array, whether empty or longer than MAX_TARGETS,
                // replaces the list with its contents.
                if (null == value)
                    return;
                CyvetiaTarget[] targets = value;
                this.listSensorTargets.Clear();
                foreach (CyvetiaTarget target in targets)
                {
                    this.listSensorTargets.Add(target);
                }
            }
        }
    }
}
