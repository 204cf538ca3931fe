/*
 * Builds the default switch configuration that device blueprints derive from. Subclasses supply
 * identity, version and compatibility, and call CreateDefaultECDSwitch to get a populated
 * ECDSwitch with timings, two sequences and four profiles. Each profile is assembled from its
 * parts and attached with UpdateChildren, and the switch is decoded last.
 */
using System;
using System.Collections.Generic;

using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings {
  public abstract class BaseSwitchBlueprint : IFactorySettingsBlueprint {
    public abstract int BlueprintVersion { get; }
    public abstract IFactorySettingsItem CreateNew();
    public abstract string DeviceType { get; }
    public abstract int gtin { get;  }
    public abstract bool IsCompatible( string firmwareNo );

    /// <summary>
    /// FirmwareRevision is 2 &lt;&lt; 8, which is 512. DecodeProfiles is called only after
    /// UpdateChildren has attached the timings, sequences and profiles, and the switch is returned
    /// already decoded.
    /// </summary>
    protected virtual ECDSwitch CreateDefaultECDSwitch() {
      var s = new ECDSwitch {
        OverrideSequence = 0xFF,
        SequenceTrigger = 0xFF,
        EnableOnAndUp = 0xFF,
        EnhancedToggleReset = 0,
        SensorMode = 0xFF,
        LEDColor = 0x00,
        FirmwareRevision = 2 << 8,
        PowerOnMode = 255
      };

      var sTimings = new ECDSwitchTiming {
        Debounce = 5,
        ShortPress = 25,
        LongPressStart = 41,
        LongPressRepeat = 5,
        ReleaseDebounce = 10,
        ShortCircuitTime = 8
      };

      var sequences = new List<ECDSequence>();
      for (int i = 0; i < 2; i++) {
        var seq = CreateDefaultSequence();
        sequences.Add(seq);
      }

      var profiles = new List<ECDSwitchProfile>();
      for (int i = 0; i < 4; i++) {
        var prof = new ECDSwitchProfile {
          FunctionType = 2,
          LEDBrightness = 20,
          LEDMode = 1,
          AdvancedFunction = 0,
          SequenceOverrideTime = 0,
          SequenceOverrideMode = 255,
          InvertedSensor = 0,
          IsPresenceSensor = false,
          IsInverted = false
        };

        // Each profile gets a fresh sequence from CreateDefaultSequence, so no two profiles share
        // a sequence object.
        var seq = CreateDefaultSequence();

        var actions = new List<ECDSwitchProfileAction>{
          new ECDSwitchProfileAction { Action = 5 },
          new ECDSwitchProfileAction { Action = 0 },
          new ECDSwitchProfileAction { Action = 1 },
          new ECDSwitchProfileAction { Action = 2 }
        };

        var targets = new List<ECDSwitchProfileTarget>{
          new ECDSwitchProfileTarget { Target = 255 },  
          new ECDSwitchProfileTarget { Target = 0 } ,
          new ECDSwitchProfileTarget { Target = 0 } , 
          new ECDSwitchProfileTarget { Target = 0 } 
        };

        prof.UpdateChildren(seq, actions, targets);
        profiles.Add(prof);
      }

      s.UpdateChildren(sTimings, sequences, profiles);

      s.DecodeProfiles();

      return s;
    }

    /// <summary>
    /// Virtual so a subclass can change the sequence used both for the switch's two sequences and
    /// for each profile's own sequence.
    /// </summary>
    protected virtual ECDSequence CreateDefaultSequence() {
      return new ECDSequence {
        ActionId1 = 5,
        Delay1 = 30,
        ActionId2 = 6,
        Delay2 = 5,
        ActionId3 = 0
      };
    }
  }
}
