/*
 * Wraps one arc power level byte for data binding and keeps Value, IsAvailable and Text consistent
 * with each other. The byte 255 is treated as "not available", and any other byte as a real level.
 * _OrginalValue remembers the last real level, so switching availability off and back on restores
 * that level instead of losing it.
 */
using Dali.Common;
using Lorsalix.App.Common;
using Dali.Data;

namespace Dali.Data
{
    public class ArcPowerLevel : BasePropertyAwareObject
    {
        public const int SceneCount = 16;
        public const int MaxArcLevel = 254;

        private byte _OrginalValue;
        private byte _Value;
        private bool _IsAvailable;
        private string _Text;

        public ArcPowerLevel()
        {

        }

        public ArcPowerLevel(byte sceneValue)
        {
            _Value = sceneValue;
            // If the object is built with 255, there is no real level to remember, so MaxArcLevel
            // (254) is kept instead; a later IsAvailable = true then yields 254.
            _OrginalValue = sceneValue != 255 ? sceneValue : (byte)MaxArcLevel;
            _IsAvailable = _Value != 255;
            _Text = DaliQueryHelper.GetArcLevelPercentage(_Value, false, "-");
        }


        public byte Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    SendPropertyChanged(() => Value);
                    
                    // A real level is remembered before availability is set. The two setters call
                    // each other, but the calls stop because each setter does nothing when its
                    // value is unchanged. For example, with IsAvailable false, Value = 100 stores
                    // 100, and IsAvailable = true then assigns Value = 100 again, which is a
                    // no-op.
                    if (_Value != 255)
                    {
                        _OrginalValue = _Value;
                        IsAvailable = true;
                    }
                    else
                    {
                        IsAvailable = false;
                    }
                    Text = DaliQueryHelper.GetArcLevelPercentage(_Value, false, "-");
                }
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _IsAvailable;
            }
            set
            {
                if (_IsAvailable != value)
                {
                    _IsAvailable = value;
                    SendPropertyChanged(() => IsAvailable);

                    // Turning availability off writes 255 through Value, so Text is refreshed too;
                    // turning it back on writes the remembered level.
                    this.Value = _IsAvailable ? _OrginalValue : (byte)255;
                }
            }
        }

        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                if (_Text != value)
                {
                    _Text = value;
                    SendPropertyChanged(() => Text);
                }
            }
        }
    }
}
