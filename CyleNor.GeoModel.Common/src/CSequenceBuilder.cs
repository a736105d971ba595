/*
 * Assembles a sequence of line IDs, each tagged add or subtract, one entry at a time, starting
 * from a single line or from a copy of an existing sequence, and emits it as a CSequence. It
 * stores IDs only, so it has no extent and counts as being in every projection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
    public class CSequenceBuilder : CMeasurementBuilder
    {
        private List<CSequenceItem> _Items;
        private ESequenceOperation _NextOperation;
        private static int _SequenceBuilderCounter;

        public List<CSequenceItem> Items => _Items;

        /// <summary>
        /// Stored for callers and shown by ToString(true); nothing here acts on it.
        /// </summary>
        public ESequenceOperation NextOperation
        {
            get => _NextOperation;
            set => _NextOperation = value;
        }

        public CSequenceBuilder(string p_StartLineId) : base(DateTime.UtcNow)
        {
            _Items = new List<CSequenceItem>();
            _Items.Add(new CSequenceItem(p_StartLineId, ESequenceOperation.eNone));
        }

        /// <summary>
        /// Copies each item into a new CSequenceItem, so edits here leave the source sequence's
        /// items untouched.
        /// </summary>
        public CSequenceBuilder(CSequence p_StartSequence) : base(DateTime.UtcNow)
        {
            _Items = new List<CSequenceItem>();
            foreach (CSequenceItem temp in p_StartSequence.Items)
            {
                _Items.Add(new CSequenceItem(temp.LineId, temp.SequenceOperation));
            }
        }

        /// <summary>
        /// Items hold IDs only, so nothing is re-resolved; the list is copied into a new list
        /// holding the same items.
        /// </summary>
        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            List<CSequenceItem> tempCol = new List<CSequenceItem>();
            foreach (CSequenceItem temp in _Items)
            {
                tempCol.Add(temp);
            }
            _Items = tempCol;
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            _SequenceBuilderCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            // Counter 3 yields "_SB_0004".
            return "_SB_" + (++_SequenceBuilderCounter).ToString("0000");
        }

        public override CDimension3D GetDimension()
        {
            return null;
        }

        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            return null;
        }

        /// <summary>
        /// Matches each item's LineId against the measurement's Id only.
        /// </summary>
        public override bool Contains(CMeasurement p_Measurement)
        {
            foreach (CSequenceItem temp in _Items)
            {
                if (temp.LineId == p_Measurement.Id)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return true;
        }

        /// <summary>
        /// The long form adds one line per item with its ID and operation, then the pending
        /// NextOperation.
        /// </summary>
        public string ToString(bool p_Long)
        {
            StringBuilder ret = new StringBuilder();
            ret.AppendLine(ToString());
            if (p_Long)
            {
                foreach (CSequenceItem temp in _Items)
                {
                    ret.Append(" ");
                    ret.Append(temp.LineId);
                    ret.Append(" ");
                    ret.AppendLine(temp.SequenceOperation.ToString());
                }
            }
            if (p_Long)
            {
                ret.Append("Next Operation: ");
                ret.AppendLine(_NextOperation.ToString());
            }
            return ret.ToString();
        }

        public void AddLine(string p_LineId, ESequenceOperation p_Operation)
        {
            _Items.Add(new CSequenceItem(p_LineId, p_Operation));
        }

        /// <summary>
        /// Does nothing on an empty list; the starting item can be removed too.
        /// </summary>
        public void RemoveLastLine()
        {
            if (_Items != null && _Items.Count > 0)
            {
                _Items.RemoveAt(_Items.Count - 1);
            }
        }

        /// <summary>
        /// Appends every item of p_Sequence with its sign combined with p_Operation: the result is
        /// subtract when exactly one of the two is subtract, otherwise add. Subtracting an item
        /// that is already subtracted gives add, and an eNone item under eNone becomes add. A null
        /// sequence adds nothing.
        /// </summary>
        public void AddSequence(CSequence p_Sequence, ESequenceOperation p_Operation)
        {
            if (p_Sequence == null)
            {
                return;
            }
            ESequenceOperation operation;
            foreach (CSequenceItem temp in p_Sequence.Items)
            {
                operation = (temp.SequenceOperation == ESequenceOperation.eSubtract) != (p_Operation == ESequenceOperation.eSubtract) ? ESequenceOperation.eSubtract : ESequenceOperation.eAdd;
                AddLine(temp.LineId, operation);
            }
        }

        public CSequence ToSequence()
        {
            return new CSequence(_Items);
        }

        internal static void SetCounter(int p_Value)
        {
            _SequenceBuilderCounter = p_Value;
        }
    }
}
