/*
 * A WPF Binding that converts its bound value to a boolean and yields ValueIfTrue or ValueIfFalse,
 * so XAML can choose between two values without a separate converter. Each instance installs a
 * private SwitchConverter that holds a reference back to it. Because of that, values assigned
 * after construction, for example from XAML attributes, are read at conversion time.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DaliBuilding.Applications.Common
{
    public class SwitchBindingExtension : Binding
    {
        class SwitchConverter : IValueConverter
        {
            private SwitchBindingExtension _switch;
            public SwitchConverter(SwitchBindingExtension switchExtension)
            {
                _switch = switchExtension;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    // Convert.ToBoolean maps null and 0 to false and any other number to true, and
                    // it parses "True" or "False". For other input it throws, and the catch
                    // returns UnsetValue.
                    bool flag = System.Convert.ToBoolean(value);
                    return flag ? _switch.ValueIfTrue : _switch.ValueIfFalse;
                }
                catch
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Binding.DoNothing tells WPF to leave the source untouched, so changes never flow
                // back.
                return DoNothing;
            }
        }

        public SwitchBindingExtension()
        {
            Initialize();
        }

        public SwitchBindingExtension(string path)
            : base(path)
        {
            Initialize();
        }

        public SwitchBindingExtension(string path, object valueIfTrue, object valueIfFalse)
            : base(path)
        {
            Initialize();
            ValueIfTrue = valueIfTrue;
            ValueIfFalse = valueIfFalse;
        }

        private void Initialize()
        {
            // Until they are set, both results are DoNothing, so a conversion leaves the target as
            // it was.
            ValueIfTrue = DoNothing;
            ValueIfFalse = DoNothing;
            Converter = new SwitchConverter(this);
        }

        public object ValueIfTrue
        {
            get;
            set;
        }

        public object ValueIfFalse
        {
            get;
            set;
        }
    }
}
