/*
 * Builds, once in the static constructor, fixed tables of label and integer-value pairs for input
 * profile actions: the action types themselves and, for each type that has them, the values an
 * action of that type can take. ManageActionValues maps an action type number to one of these
 * shared lists, a default value and an indirect flag. GenerateActionValuesByController builds the
 * start-sequence and guard-override lists for one site and controller from its stored sequences,
 * because those lists depend on stored data rather than on fixed ranges. Every table is a public
 * static field, so each caller gets the same list instances, and a change made through one
 * reference is seen by all.
 */
using System.Collections.Generic;
using Lorsalix.App.Common;
using Dali.Data;

namespace Dali.Common
{
    public static class ActionCollection
    {
        /// <summary>
        /// Display text for each action type, and the source that CompleteActionTypeList is built
        /// from.
        /// </summary>
        public static IDictionary<InputProfileActionType, string> ActionTypeDescriptions;

        /// <summary>
        /// Every action type as its description paired with the enum's integer value, in the
        /// dictionary's enumeration order.
        /// </summary>
        public static IList<KeyValuePair<string, int>> CompleteActionTypeList;
        /// <summary>
        /// Holds only the empty and start-sequence types, and its start-sequence label is upper
        /// case, unlike the text in ActionTypeDescriptions.
        /// </summary>
        public static IList<KeyValuePair<string, int>> LimitedActionTypeList;

        /// <summary>
        /// Single (None) entry with value 255, returned for the Empty action type.
        /// </summary>
        public static IList<KeyValuePair<string, int>> EmptyActionValueList;
        public static IList<KeyValuePair<string, int>> CommandActionValueList;
        public static IList<KeyValuePair<string, int>> MoveStepActionValueList;
        public static IList<KeyValuePair<string, int>> EmergencyActionValueList;
        public static IList<KeyValuePair<string, int>> CommandListActionValueList;
        public static IList<KeyValuePair<string, int>> SetProfileActionValueList;
        public static IList<KeyValuePair<string, int>> InputControlActionValueList;
        public static IList<KeyValuePair<string, int>> GroupSettingsActionValueList;
        public static IList<KeyValuePair<string, int>> ExternalTimerActionValueList;
        public static IList<KeyValuePair<string, int>> EnhancedSwitchActionValueList;
        public static IList<KeyValuePair<string, int>> EnhancedSeqActionValueList;
        public static IList<KeyValuePair<string, int>> EnhancedProfileActionValueList;

        /// <summary>
        /// Runs once, before any static member is first used, so ManageActionValues always finds
        /// the lists filled. If any step throws, including the ActionInfo.GetDefaultList call, the
        /// type fails to initialize and every later use of the class throws too.
        /// </summary>
        static ActionCollection()
        {
            GenerateActionTypes();
            GenerateCommandActionValues();
            GenerateMoveStepActionValues();
            GenerateEmergencyActionValues();
            GenerateCommandListActionValues();
            GenerateSetProfileActionValues();
            GenerateInputControlActionValues();
            GenerateGroupSettingsActionValues();
            GenerateExternalTimerActionValues();
            GenerateEnhancedSwitchActionValues();
            GenerateEnhancedSeqActionValues();
            GenerateEnhancedProfileActionValues();
            EmptyActionValueList = new List<KeyValuePair<string, int>>() { new KeyValuePair<string, int>("(None)", 255) };
        }

        private static void GenerateActionTypes()
        {
            ActionTypeDescriptions = new Dictionary<InputProfileActionType, string>()
            {
                { InputProfileActionType.Empty, "(None)"},
                { InputProfileActionType.Command, "DALI Command"},
                { InputProfileActionType.Level, "DALI Arc Level"},
                { InputProfileActionType.StartSequence, "Start Sequence"},
                { InputProfileActionType.MoveStep, "Move Step"},
                { InputProfileActionType.Emergency, "DALI Emergency"},
                { InputProfileActionType.CommandList, "Command List"},
                { InputProfileActionType.SetProfile, "Set Profile"},
                { InputProfileActionType.InputControl, "Input Control"},
                { InputProfileActionType.GuardOverride, "Guard Override"},
                { InputProfileActionType.GroupSettings, "Group Settings"},
                { InputProfileActionType.ExternalTimer, "External Timer"},
                { InputProfileActionType.EnhancedSwitch, "Enhanced Switch"},
                { InputProfileActionType.EnhancedSequence, "Enhanced Sequence"},
                { InputProfileActionType.EnhancedProfile, "Enhanced Profile"},
                { InputProfileActionType.EnhancedExtended, "Enhanced Extended"},
            };

            CompleteActionTypeList = new List<KeyValuePair<string, int>>();

            foreach (var key in ActionTypeDescriptions.Keys)
            {
                CompleteActionTypeList.Add(new KeyValuePair<string, int>(ActionTypeDescriptions[key], (int)key));
            }

            LimitedActionTypeList = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("(None)", (int)InputProfileActionType.Empty),
                new KeyValuePair<string, int>("START SEQUENCE", (int)InputProfileActionType.StartSequence),
            };
        }

        private static void GenerateCommandActionValues()
        {
            // Takes whatever list ActionInfo.GetDefaultList returns, and builds no entries here.
            CommandActionValueList = ActionInfo.GetDefaultList();
        }

        /// <summary>
        /// Builds 65 entries. Values 0 to 31 step sequences 01 to 32 forward, 32 to 63 step the
        /// same sequences back, and 64 cancels. For example, i = 4 gives SEQUENCE 05 STEP FORWARD
        /// with 4 and SEQUENCE 05 STEP BACK with 36.
        /// </summary>
        private static void GenerateMoveStepActionValues()
        {
            MoveStepActionValueList = new List<KeyValuePair<string, int>>();

            for (int i = 0; i < 32; i++)
            {
                string key = $"SEQUENCE {i + 1:00} STEP FORWARD";
                MoveStepActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"SEQUENCE {i + 1:00} STEP BACK";
                MoveStepActionValueList.Add(new KeyValuePair<string, int>(key, i + 32));
            }

            MoveStepActionValueList.Add(new KeyValuePair<string, int>("CANCEL SEQUENCE", 64));
        }

        private static void GenerateEmergencyActionValues()
        {
            // Four fixed codes that are not contiguous. The first, 227, is the default that
            // ManageActionValues returns for this type.
            EmergencyActionValueList = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Start Function Test", 227),
                new KeyValuePair<string, int>("Start Duration Test", 228),
                new KeyValuePair<string, int>("Stop Test", 229),
                new KeyValuePair<string, int>("Start Identification", 240),
            };
        }

        /// <summary>
        /// A start value equals its list number, 1 to 20, and a stop value adds 128, so STOP LIST
        /// 07 is 135 and values 129 to 148 are stops. 128 on its own stops all lists, and values 21
        /// to 127 have no entry.
        /// </summary>
        private static void GenerateCommandListActionValues()
        {
            CommandListActionValueList = new List<KeyValuePair<string, int>>();

            for (int i = 1; i <= 20; i++)
            {
                string key = $"START LIST {i:00}";
                CommandListActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            CommandListActionValueList.Add(new KeyValuePair<string, int>("STOP ALL LISTS", 128));

            for (int i = 1; i <= 20; i++)
            {
                string key = $"STOP LIST {i:00}";
                CommandListActionValueList.Add(new KeyValuePair<string, int>(key, i + 128));
            }
        }

        private static void GenerateSetProfileActionValues()
        {
            SetProfileActionValueList = new List<KeyValuePair<string, int>>();

            // Value 0 is the default profile and 1 to 4 are the numbered ones. The default in
            // ManageActionValues is 1, not 0.
            SetProfileActionValueList.Add(new KeyValuePair<string, int>("DEFAULT PROFILE", 0));
            for (int i = 1; i <= 4; i++)
            {
                string key = $"PROFILE {i}";
                SetProfileActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }
        }

        /// <summary>
        /// Five blocks of 32 starting at values 0, 64, 128, 192 and 224, 160 entries in all. Values
        /// 32 to 63, 96 to 127 and 160 to 191 have no entry. Input labels start at 00 while network
        /// variable labels start at 01, so 70 reads Enable NetworkVariable:07 and 200 reads Disable
        /// NetworkVariable:09.
        /// </summary>
        private static void GenerateInputControlActionValues()
        {
            InputControlActionValueList = new List<KeyValuePair<string, int>>();

            for (int i = 0; i < 32; i++)
            {
                string key = $"Enable Input:{i:00}";
                InputControlActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 64; i < 96; i++)
            {
                string key = $"Enable NetworkVariable:{i - 63:00}";
                InputControlActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 128; i < 160; i++)
            {
                string key = $"Disable Input:{i - 128:00}";
                InputControlActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 192; i < 224; i++)
            {
                string key = $"Disable NetworkVariable:{i - 191:00}";
                InputControlActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 224; i < 256; i++)
            {
                string key = $"Reset NetworkVariable:{i - 223:00}";
                InputControlActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }
        }

        private static void GenerateGroupSettingsActionValues()
        {
            // Values 0 to 4 in list order.
            GroupSettingsActionValueList = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("SET Override", 0),
                new KeyValuePair<string, int>("CLEAR Override", 1),
                new KeyValuePair<string, int>("CLEAR and RECALL LAST", 2),
                new KeyValuePair<string, int>("SET Occupied", 3),
                new KeyValuePair<string, int>("CLEAR Occupied", 4),
            };
        }

        private static void GenerateExternalTimerActionValues()
        {
            ExternalTimerActionValueList = new List<KeyValuePair<string, int>>();

            // Values 0 to 99 carry labels 01 to 100. The 00 format sets only a minimum of two
            // digits, so i = 99 gives TIMER:100.
            for (int i = 0; i < 100; i++)
            {
                string key = $"TIMER:{i + 1:00}";
                ExternalTimerActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }
        }

        /// <summary>
        /// Eight blocks of 32 fill every value from 0 to 255, with value = block * 32 + device. EPA
        /// switches 1 to 4 are blocks 0 to 3 and EPB switches 1 to 4 are blocks 4 to 7, so EPB:05
        /// Switch 3 is 192 + 5 = 197. Device labels run 00 to 31.
        /// </summary>
        private static void GenerateEnhancedSwitchActionValues()
        {
            EnhancedSwitchActionValueList = new List<KeyValuePair<string, int>>();

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} Switch 1";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} Switch 2";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 32));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} Switch 3";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 64));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} Switch 4";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 96));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} Switch 1";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 128));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} Switch 2";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 160));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} Switch 3";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 192));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} Switch 4";
                EnhancedSwitchActionValueList.Add(new KeyValuePair<string, int>(key, i + 224));
            }
        }

        /// <summary>
        /// Uses the switch list's layout but only two sequences per side. EPA covers 0 to 63 and
        /// EPB starts at 128 and covers 128 to 191, leaving 64 to 127 and 192 to 255 empty. EPB:03
        /// SEQ 2 is 160 + 3 = 163.
        /// </summary>
        private static void GenerateEnhancedSeqActionValues()
        {
            EnhancedSeqActionValueList = new List<KeyValuePair<string, int>>();

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} SEQ 1";
                EnhancedSeqActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} SEQ 2";
                EnhancedSeqActionValueList.Add(new KeyValuePair<string, int>(key, i + 32));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} SEQ 1";
                EnhancedSeqActionValueList.Add(new KeyValuePair<string, int>(key, i + 128));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} SEQ 2";
                EnhancedSeqActionValueList.Add(new KeyValuePair<string, int>(key, i + 160));
            }
        }

        /// <summary>
        /// Here EPB follows EPA directly at 32, not at 128 as in the switch and sequence lists,
        /// giving values 0 to 63.
        /// </summary>
        private static void GenerateEnhancedProfileActionValues()
        {
            EnhancedProfileActionValueList = new List<KeyValuePair<string, int>>();

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPA:{i:00} Device";
                EnhancedProfileActionValueList.Add(new KeyValuePair<string, int>(key, i));
            }

            for (int i = 0; i < 32; i++)
            {
                string key = $"EPB:{i:00} Device";
                EnhancedProfileActionValueList.Add(new KeyValuePair<string, int>(key, i + 32));
            }
        }

        /// <summary>
        /// Picks the shared option list, a default value and the indirect flag for an action type
        /// number. The outputs start as null, 0 and true, and each case overwrites only what
        /// differs. A number that matches no enum member falls through the switch with those
        /// starting values, since casting an int to an enum does not check it. Defaults are not
        /// checked against the list, but each one for a list built in this class matches an entry:
        /// 227 is the first emergency code, 1 is START LIST 01 or PROFILE 1, and 0 is the first
        /// entry elsewhere.
        /// </summary>
        public static void ManageActionValues(int actionType, out IList<KeyValuePair<string, int>> actionValueOptions, out int defaultValue, out bool indirectValue)
        {
            actionValueOptions = null;
            defaultValue = 0;
            indirectValue = true;

            switch ((InputProfileActionType)actionType)
            {
                case InputProfileActionType.Command:
                    {
                        actionValueOptions = CommandActionValueList;
                        defaultValue = 5;
                        break;
                    }
                case InputProfileActionType.Level:
                    {
                        // Level is the only case that clears indirectValue. It returns no option
                        // list, only a default of 100.
                        indirectValue = false;
                        defaultValue = 100;
                        break;
                    }
                case InputProfileActionType.MoveStep:
                    {
                        actionValueOptions = MoveStepActionValueList;
                        defaultValue = 0;
                        break;
                    }
                case InputProfileActionType.Emergency:
                    {
                        actionValueOptions = EmergencyActionValueList;
                        defaultValue = 227;
                        break;
                    }
                case InputProfileActionType.CommandList:
                    {
                        actionValueOptions = CommandListActionValueList;
                        defaultValue = 1;
                        break;
                    }
                case InputProfileActionType.SetProfile:
                    {
                        actionValueOptions = SetProfileActionValueList;
                        defaultValue = 1;
                        break;
                    }
                case InputProfileActionType.InputControl:
                    {
                        actionValueOptions = InputControlActionValueList;
                        defaultValue = 0;
                        break;
                    }
                case InputProfileActionType.GroupSettings:
                    {
                        actionValueOptions = GroupSettingsActionValueList;
                        defaultValue = 0;
                        break;
                    }
                case InputProfileActionType.ExternalTimer:
                    {
                        actionValueOptions = ExternalTimerActionValueList;
                        defaultValue = 0;
                        break;
                    }
                case InputProfileActionType.EnhancedSwitch:
                    {
                        actionValueOptions = EnhancedSwitchActionValueList;
                        defaultValue = 0;
                        break;
                    }
                case InputProfileActionType.EnhancedSequence:
                    {
                        actionValueOptions = EnhancedSeqActionValueList;
                        defaultValue = 0;
                        break;
                    }
                // Enhanced profile and enhanced extended both use the same 64-entry device list.
                case InputProfileActionType.EnhancedProfile:
                case InputProfileActionType.EnhancedExtended:
                    {
                        actionValueOptions = EnhancedProfileActionValueList;
                        defaultValue = 0;
                        break;
                    }
                case InputProfileActionType.Empty:
                    {
                        // The default is the 255 that the only entry stores.
                        actionValueOptions = EmptyActionValueList;
                        defaultValue = 255;
                        break;
                    }
                // No fixed list exists for these two, because GenerateActionValuesByController
                // builds them per controller, so the caller gets null, 0 and true here.
                case InputProfileActionType.StartSequence:
                case InputProfileActionType.GuardOverride:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds both controller-specific lists from Sequence.GetSequences for the given site and
        /// controller. The start list has 8 steps times 32 sequence slots, 256 entries, with value
        /// = (step - 1) * 32 + slot. It is laid out step by step, so list order equals value order.
        /// The guard list holds a clear entry at 0 and, from step 1 only, one entry per slot at
        /// slot + 1, giving 33 entries in all.
        /// </summary>
        public static void GenerateActionValuesByController(int siteId, int controllerId,
            out IList<KeyValuePair<string, int>> startSequenceActionValueList,
            out IList<KeyValuePair<string, int>> guardOverrideActionValueList)
        {
            var sequenceList = Sequence.GetSequences(siteId, controllerId);

            startSequenceActionValueList = new List<KeyValuePair<string, int>>();
            guardOverrideActionValueList = new List<KeyValuePair<string, int>>();

            guardOverrideActionValueList.Add(new KeyValuePair<string, int>("Clear Guard sequence", 0));

            for (int step = 1; step < 8 + 1; step++)
            {
                for (int index = 0; index < 32; index++)
                {
                    var value = (step - 1) * 32 + index;
                    var code = string.Empty;
                    var description = string.Empty;

                    // Only the first 32 stored sequences are used. Slots past the end of the list
                    // get a generated code, SEQ followed by the two-digit one-based slot number,
                    // and an empty description. For step 3 and slot 4 with two stored sequences,
                    // the value is 2 * 32 + 4 = 68 and the key is SEQ05: Step 03 followed by a
                    // trailing space.
                    if (index < sequenceList.Count)
                    {
                        var sequence = sequenceList[index];

                        code = sequence.Code;
                        description = sequence.Description;
                    }
                    else
                    {
                        code = $"SEQ{index + 1:00}";
                    }

                    // A null Code or Description interpolates as empty text.
                    var key = $"{code}: Step {step:00} {description}";
                    var guardOverrideActionValue = new KeyValuePair<string, int>(key, value);
                    // The variable named for the guard list also carries this start-sequence
                    // entry.
                    startSequenceActionValueList.Add(guardOverrideActionValue);

                    // Guard entries come from step 1 alone, where the value equals the slot, so
                    // their values run 1 to 32 and never match the clear entry at 0.
                    if (step == 1)
                    {
                        key = $"{code}: {description}";
                        guardOverrideActionValue = new KeyValuePair<string, int>(key, value + 1); //clear Guard Step -> set Entry Step
                        guardOverrideActionValueList.Add(guardOverrideActionValue);
                    }
                }
            }
        }
    }
}
