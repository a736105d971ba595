/*
 * Named slice of an option group's options. Its active option is the parent's, so setting it goes
 * through the parent's veto, queue and change events. A parent must be given at construction,
 * since both ActiveOption accessors dereference it. The option list starts empty and must be
 * filled by the caller.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
    public class CMenuOptionSubgroup : CMenuItem {
        private CMenuOptionGroup _Parent;

        private List<CMenuOption> _Options;

        public List<CMenuOption> Options {
            get {
                return _Options;
            }
            set {
                _Options = value;
            }
        }

        public CMenuOption ActiveOption {
            get {
                return _Parent.ActiveOption;
            }
            set {
                _Parent.ActiveOption = value;
            }
        }

        public CMenuOptionSubgroup(string p_Text, bool p_Enabled, CMenuOptionGroup p_Parent)
            : this(p_Text, (string[])null, p_Enabled, p_Parent) {
        }

        public CMenuOptionSubgroup(string p_Text, string[] p_Substitutions, bool p_Enabled, CMenuOptionGroup p_Parent)
            : base(p_Text, p_Substitutions, p_Enabled) {
            _Parent = p_Parent;
            _Options = new List<CMenuOption>();
        }
        /// <summary>
        /// Local position by reference match, or -1. The parent adds the counts of earlier
        /// subgroups to this value to form its flat index.
        /// </summary>
        public int GetOptionIndex(CMenuOption p_Option) {
            for (int i = 0; i < _Options.Count; i++) {
                if (_Options[i] == p_Option) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Widest option text in whole pixels using the shared Graphics, or 0 for an empty
        /// subgroup.
        /// </summary>
        public int GetMaxOptionWidth(Font p_Font) {
            int maxWidth = 0;
            foreach (CMenuOption option in Options) {
                SizeF sizeF = _StringMeasuringGx.MeasureString(option.Text, p_Font);
                maxWidth = Math.Max(maxWidth, (int)sizeF.Width);
            }
            return maxWidth;
        }
    }
}
