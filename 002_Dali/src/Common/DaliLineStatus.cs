/*
 * Keeps one true/false flag per DALI line in a dictionary, where a line never set reads as false.
 */
using System.Collections.Generic;
using Lorsalix.App.Common;

namespace Dali.Common
{
    public class DaliLineStatus
    {
        protected IDictionary<DaliLine, bool> _Statuses; 
        public DaliLineStatus()
        {
            _Statuses = new Dictionary<DaliLine, bool>();
        }

        public bool this[DaliLine line]
        {
            get 
            {
                // Reading an unknown line stores false for it, so the getter also adds entries.
                if(!_Statuses.ContainsKey(line))
                    _Statuses.Add(line, false);

                return _Statuses[line]; 
            }
            set
            {
                // Setting adds the line if new, otherwise overwrites its flag.
                if (!_Statuses.ContainsKey(line))
                {
                    _Statuses.Add(line, value);
                    return;
                }

                _Statuses[line] = value;
            }
        }
    }
}
