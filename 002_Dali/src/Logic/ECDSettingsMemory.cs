using System;
using System.Collections.Generic;
using System.Linq;

namespace Dali.Logic
{
    /// <summary>
    /// Where an extended control device keeps the settings of its switches and sensors: switch i in
    /// memory bank 2 + i, sensor i in bank 6 + i, each setting from location 0 in the order of the
    /// layout, most significant byte first (an int in 4 bytes, a short in 2, a flag in 1). A
    /// setting of the profiles takes one place for each profile, the first profile's first.
    /// </summary>
    internal class ECDSettingsMemory<T>
    {
        public const byte FirstSwitchBank = 2;
        public const byte FirstSensorBank = 6;

        private readonly List<Tuple<int, Func<T, int>, Action<T, int>>> _Settings = new List<Tuple<int, Func<T, int>, Action<T, int>>>();

        public ECDSettingsMemory<T> Add(int size, Func<T, int> get, Action<T, int> set)
        {
            _Settings.Add(Tuple.Create(size, get, set));
            return this;
        }

        /// <summary>
        /// A setting of each of count profiles, get and set given the item and the profile's index.
        /// </summary>
        public ECDSettingsMemory<T> Add(int count, int size, Func<T, int, int> get, Action<T, int, int> set)
        {
            for (int i = 0; i < count; i++)
            {
                int profile = i;
                Add(size, item => get(item, profile), (item, value) => set(item, profile, value));
            }
            return this;
        }

        public int Length
        {
            get { return _Settings.Sum(s => s.Item1); }
        }

        public byte[] Encode(T item)
        {
            var bytes = new List<byte>();
            foreach (var setting in _Settings)
            {
                int value = setting.Item2(item);
                for (int i = setting.Item1 - 1; i >= 0; i--)
                {
                    bytes.Add((byte)(value >> (8 * i)));
                }
            }
            return bytes.ToArray();
        }

        public void Decode(byte[] bytes, T item)
        {
            int at = 0;
            foreach (var setting in _Settings)
            {
                int value = 0;
                for (int i = 0; i < setting.Item1; i++)
                {
                    value = (value << 8) | bytes[at++];
                }
                // A short setting keeps its sign.
                if (setting.Item1 == 2)
                {
                    value = (short)value;
                }
                setting.Item3(item, value);
            }
        }
    }
}
