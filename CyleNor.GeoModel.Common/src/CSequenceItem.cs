/*
 * Pairs a line ID with the add or subtract operation applied to that line in a sequence.
 */
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
    public class CSequenceItem : CIdentifiedObject
    {
        private string _LineId;
        private ESequenceOperation _Operation;

        public virtual string LineId
        {
            get => _LineId;
            set => _LineId = value;
        }

        public virtual ESequenceOperation SequenceOperation
        {
            get => _Operation;
            set => _Operation = value;
        }

        protected CSequenceItem()
        {
        }

        public CSequenceItem(string p_LineId, ESequenceOperation p_Operation)
        {
            _LineId = p_LineId;
            _Operation = p_Operation;
        }

        /// <summary>
        /// Orders by LineId with string.Compare, which is culture-sensitive and sorts null first.
        /// </summary>
        public static int CompareLine(CSequenceItem p_First, CSequenceItem p_Second)
        {
            return string.Compare(p_First.LineId, p_Second.LineId);
        }

        /// <summary>
        /// Shallow copy of every field, including those inherited from CIdentifiedObject.
        /// </summary>
        public virtual CSequenceItem Clone()
        {
            return (CSequenceItem)MemberwiseClone();
        }
    }
}
