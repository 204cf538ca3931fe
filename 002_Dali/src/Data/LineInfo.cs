/*
 * Pairs a controller with one DALI line and presents that controller's members as seen from the
 * line. Groups, ECDs and ECGs are filtered to those whose LineType equals Line, while timers and
 * sequences come straight from the controller without filtering. The filtered getters build a
 * fresh list on every read, so they always reflect the current Line and the controller's current
 * contents.
 */
using System.Collections.Generic;
using System.Linq;
using Lorsalix.App.Common;

namespace Dali.Data
{
    public class LineInfo
    {

        /// <summary>
        /// The _Selected* fields are filled only by PrimeChildren. The public getters compute their
        /// results again and never read these fields.
        /// </summary>
        protected ControllerInfo _Controller;
        protected DaliLine _Line;
        protected IList<Group> _SelectedGroups;
        protected IList<Timer> _SelectedTimers;
        protected IList<Sequence> _SelectedSequences;
        protected IList<Point> _SelectedECDs;
        protected IList<Point> _SelectedECGs;


        public LineInfo(ControllerInfo controller, DaliLine line)
        {
            _Controller = controller;
            _Line = line;
        }


        public ControllerInfo Controller {
            get {
                return _Controller;
            }
            set
            {
                if (_Controller != value)
                {
                    _Controller = value;
                }
            }
        }
        
        public DaliLine Line
        {
            get
            {
                return _Line;
            }
            set
            {
                if (_Line != value)
                {
                    _Line = value;
                }
            }
        }

        public IList<Group> SelectedGroups
        {
            get
            {
                // A new list on each read, so adding to or removing from it does not change the
                // controller's groups.
                return _Controller.Groups.Where(g => g.LineType == this.Line).ToList();
            }
        }

        public IList<Timer> SelectedTimers
        {
            get
            {
                // Not filtered by line: every line of the same controller sees the same timers,
                // and likewise the same sequences.
                return _Controller.Timers;
            }
        }
        
        public IList<Sequence> SelectedSequences
        {
            get
            {
                return _Controller.Sequences;
            }
        }

        public IList<Point> SelectedECDs
        {
            get
            {
                IList<Point> points = _Controller.ECDs.Where(d => d.LineType == this.Line).ToList();
                return points;
            }
        }


        public IList<Point> SelectedECGs
        {
            get
            {
                IList<Point> points = _Controller.ECGs.Where(d => d.LineType == this.Line).ToList();
                return points;
            }
        }

        /// <summary>
        /// Fills out the selected members ie. Groups, ECDs, ECGs, Timers, Sequences for this line
        /// </summary>
        protected void PrimeChildren()
        {
            // Takes a snapshot at call time. Later changes to Line or to the controller are not
            // reflected until it is called again.
            _SelectedGroups = _Controller.Groups.Where(g => g.LineType == this.Line).ToList();
            _SelectedTimers = _Controller.Timers;
            _SelectedSequences = _Controller.Sequences;
            _SelectedECDs = _Controller.ECDs.Where(d => d.LineType == this.Line).ToList();
            _SelectedECGs = _Controller.ECGs.Where(d => d.LineType == this.Line).ToList();
        }
    }
}
