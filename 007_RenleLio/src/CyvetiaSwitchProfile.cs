using System;
using System.Collections.Generic;

using System.Collections;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// Settings for one switch profile, with MAX_ACTIONS actions, MAX_TARGETS targets and its own
    /// sequence.
    /// </summary>
    public class CyvetiaSwitchProfile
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
        private ArrayList listSwitchTargets;

        [XmlAttribute("FunctionType")]
        public int functionType;

        [XmlAttribute("LedBrightness")]
        public int ledBrightness;

        [XmlAttribute("LedMode")]
        public int ledMode;

        [XmlAttribute("AdvFunction")]
        public int advancedFunction;

        [XmlAttribute("SeqOverrideTime")]
        public int SeqOverrideTime;

        [XmlAttribute("SeqOverrideMode")]
        public int SeqOverrideMode;

        [XmlAttribute("InvertedSensor")]
        public int InvertedSensor;

        [XmlAttribute("IsPresenceSensor")]
        public bool IsPresenceSensor;

        [XmlAttribute("IsInverted")]
        public bool IsInverted;

        /// <summary>
        /// Never null after construction. A file without ProfileSequence keeps this default.
        /// </summary>
        [XmlElement("ProfileSequence")]
        public CyvetiaUserSequence ProfileSequence;

        public CyvetiaSwitchProfile()
        {
            this.listActions = new ArrayList();
            for (int index = 0; index < MAX_ACTIONS; index++)
            {
                this.listActions.Add(new CyvetiaAction());
            }
            this.listSwitchTargets = new ArrayList();
            for (int index = 0; index < MAX_TARGETS; index++)
            {
                this.listSwitchTargets.Add(new CyvetiaTarget(index));
            }
            this.ProfileSequence = new CyvetiaUserSequence();
        }

        [XmlElement("Actions")]
        public CyvetiaAction[] Actions
        {
            get
            {
                CyvetiaAction[] actions = new CyvetiaAction[this.listActions.Count];
                this.listActions.CopyTo(actions);
                return actions;
            }
            set
            {
                // A null value keeps the current actions. Any other array replaces them whole.
                if (null == value)
                    return;
                this.listActions.Clear();
                this.listActions.AddRange(value);
            }
        }

        [XmlElement("SwitchTargets")]
        public CyvetiaTarget[] SwitchTargets
        {
            get
            {
                CyvetiaTarget[] targets = new CyvetiaTarget[this.listSwitchTargets.Count];
                this.listSwitchTargets.CopyTo(targets);
                return targets;
            }
            set
            {
                // A null value keeps the current targets. Any other array replaces them whole.
                if (null == value)
                    return;
                this.listSwitchTargets.Clear();
                this.listSwitchTargets.AddRange(value);
            }
        }
    }
}
