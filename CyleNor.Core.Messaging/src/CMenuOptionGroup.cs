/*
 * Group of mutually exclusive options, possibly split into subgroups, that tracks which option is
 * active. Setting ActiveOption runs SetOption at once, or later through the work item queue when
 * one is set. SetOption converts the new and old options to flat indices, lets MenuOptionChange
 * veto the change, then stores the option and raises MenuOptionChanged. Flat indices number the
 * subgroup options first, in subgroup order, then the group's own options.
 */
using System.Collections.Generic;
using CyleNor.Core.AsyncSubsystem;
using System.Drawing;
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public class CMenuOptionGroup : CMenuItem {
        private List<CMenuOptionSubgroup> _Subgroups;

        private List<CMenuOption> _Options;

        private CMenuOption _ActiveOption;

        private IWorkItemQueue _WorkItemQueue;

        public event MenuOptionChangeHandler MenuOptionChange;

        public event MenuOptionChangedHandler MenuOptionChanged;

        public IWorkItemQueue WorkItemQueue {
            get {
                return _WorkItemQueue;
            }
            set {
                _WorkItemQueue = value;
            }
        }

        public List<CMenuOption> Options {
            get {
                return _Options;
            }
            set {
                _Options = value;
            }
        }

        public List<CMenuOptionSubgroup> Subgroups {
            get {
                return _Subgroups;
            }
            set {
                _Subgroups = value;
            }
        }

        /// <summary>
        /// Assigning the current value does nothing. With a queue, the change is deferred, so the
        /// getter keeps returning the old option until the queued SetOption has run.
        /// </summary>
        public CMenuOption ActiveOption {
            get {
                return _ActiveOption;
            }
            set {
                if (_ActiveOption != value) {
                    if (_WorkItemQueue == null) {
                        SetOption(value);
                    } else {
                        _WorkItemQueue.QueueWorkItem("SetOption", new WaitCallback(SetOption), value);
                    }
                }
            }
        }

        /// <summary>
        /// Treats a null list and an empty list alike.
        /// </summary>
        public bool HasSubgroups {
            get {
                if (_Subgroups != null) {
                    return _Subgroups.Count > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs synchronously or as a queued work item, hence the object parameter. When the veto
        /// handler returns false, the active option stays unchanged and MenuOptionChanged is not
        /// raised.
        /// </summary>
        private void SetOption(object p_NewOption) {
            CMenuOption newOption = (CMenuOption)p_NewOption;
            int newOptionIndex = GetOptionIndex(newOption);
            int oldOptionIndex = GetOptionIndex(_ActiveOption);
            if (OnOptionChange(newOptionIndex, oldOptionIndex)) {
                _ActiveOption = newOption;
                NotifyOptionChanged();
            }
        }

        public CMenuOptionGroup(string p_Text, bool p_Enabled)
            : this(p_Text, (string[])null, p_Enabled) {
        }

        public CMenuOptionGroup(string p_Text, string[] p_Substitutions, bool p_Enabled)
            : base(p_Text, p_Substitutions, p_Enabled) {
            _Options = new List<CMenuOption>();
            _Subgroups = new List<CMenuOptionSubgroup>();
        }

        /// <summary>
        /// Counts the group level and the option level, plus one more level when subgroups are
        /// present.
        /// </summary>
        public override int GetDepth(int p_CurrentDepth) {
            if (HasSubgroups) {
                return p_CurrentDepth + 3;
            }
            return p_CurrentDepth + 2;
        }

        /// <summary>
        /// Example: subgroups holding 2 and 3 options, and the target second in the group's own
        /// list, gives 2 + 3 + 1 = 6. Matching is by reference. An option found nowhere, including
        /// null, gives -1.
        /// </summary>
        private int GetOptionIndex(CMenuOption p_Option) {
            int offset = 0;
            if (HasSubgroups) {
                foreach (CMenuOptionSubgroup subgroup in _Subgroups) {
                    int optionIndex = subgroup.GetOptionIndex(p_Option);
                    if (optionIndex >= 0) {
                        return offset + optionIndex;
                    }
                    offset += subgroup.Options.Count;
                }
            }
            for (int i = 0; i < _Options.Count; i++) {
                if (_Options[i] == p_Option) {
                    return offset + i;
                }
            }
            return -1;
        }

        private bool OnOptionChange(int p_NewOption, int p_OldOption) {
            // Skips the handler when none is attached, or when the new index exceeds the own
            // option count and there was no previous option. Example: 2 own options, new index 5,
            // old -1 gives acceptance without asking.
            if (MenuOptionChange == null || (p_NewOption > _Options.Count && p_OldOption == -1)) {
                return true;
            }
            return MenuOptionChange(this, p_NewOption, p_OldOption);
        }

        private void NotifyOptionChanged() {
            if (MenuOptionChanged != null) {
                MenuOptionChanged(this);
            }
        }

        /// <summary>
        /// Returns the widest text among subgroup options and own options, measured with the shared
        /// Graphics and truncated to whole pixels; 0 when there are no options.
        /// </summary>
        public int GetMaxOptionWidth(Font p_Font) {
            int maxWidth = 0;
            foreach (CMenuOptionSubgroup subgroup in _Subgroups) {
                maxWidth = Math.Max(maxWidth, subgroup.GetMaxOptionWidth(p_Font));
            }
            foreach (CMenuOption option in Options) {
                SizeF sizeF = _StringMeasuringGx.MeasureString(option.Text, p_Font);
                maxWidth = Math.Max(maxWidth, (int)sizeF.Width);
            }
            return maxWidth;
        }
    }
}
