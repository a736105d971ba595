using System;
using System.Text;

using System.Drawing;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Core.GeoMath;

using CyleNor.Application.Common;
using CyleNor.GeoModel.Common;

using AW = CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Application.Disto
{
    /// <summary>
    /// Sequence Controller.
    /// </summary>
    public class CSequenceController
    {

        public delegate void SequenceChangedHandler();

        private const string _IconPath = @"./images/app/disto/state";

        private string _SequenceBuilderId;
        private CDistoController _Parent;
        private AW.IWorkItemQueue _WorkItemQueue;

        private Image _BmpAddition;
        private Image _BmpSubtraction;

        /// <summary>
        /// Return current actual sequence builder object.
        /// </summary>
        public CSequenceBuilder CurrentSequenceBuilder
        {
            get
            {
                if (String.IsNullOrEmpty(this._SequenceBuilderId) || this.MeasurementFile == null)
                {
                    return null;
                }

                return (CSequenceBuilder)this.MeasurementFile.FindInCurrentMemento(this._SequenceBuilderId);
            }
        }

        /// <summary>
        /// Getter/Setter for the next sequence operation.
        /// </summary>
        public ESequenceOperation NextOperation
        {
            get
            {
                return (this.CurrentSequenceBuilder != null && !this.CurrentSequenceBuilder.Deleted)
                    ? this.CurrentSequenceBuilder.NextOperation
                    : ESequenceOperation.eNone;
            }
            set
            {
                this.CurrentSequenceBuilder.NextOperation = value;
            }
        }

        /// <summary>
        /// returns whether a sequence has been opened grobally.
        /// </summary>
        public bool IsSequenceOpen
        {
            get
            {
                return NextOperation != ESequenceOperation.eNone;
            }
        }

        /// <summary>
        /// Sequence Controller Constructor.
        /// </summary>
        /// <param name="p_Parent"> Parent Controller.</param>
        public CSequenceController(CDistoController p_Parent, AW.IWorkItemQueue p_WorkItemQueue)
        {
            this._Parent = p_Parent;
            this._WorkItemQueue = p_WorkItemQueue;
            this._BmpAddition = CImageLoader.Load(_IconPath, "addition.png");
            this._BmpSubtraction = CImageLoader.Load(_IconPath, "subtraction.png");
        }

        /// <summary>
        /// Open a new Sequence.
        /// </summary>
        public void StartSequence(CMeasurement p_Measurement, ESequenceOperation p_NextOperation)
        {
            if (p_Measurement is CLine || p_Measurement is CSequence)
            {
                CSequenceBuilder l_SequenceBuilder;
                if (p_Measurement is CLine)
                {
                    l_SequenceBuilder = new CSequenceBuilder(p_Measurement.Id);
                }
                else
                {
                    l_SequenceBuilder = new CSequenceBuilder((CSequence)p_Measurement);
                }
                this.MeasurementFile.AddMeasurement(l_SequenceBuilder);
                this._SequenceBuilderId = l_SequenceBuilder.Id;
                this.NextOperation = p_NextOperation;
                this.NotifySequenceChanged();
            }
        }

        /// <summary>
        /// Add Line to the sequence and keep opened the sequence.
        /// </summary>
        public void AddLineAndContinue(CLine p_Measurement, ESequenceOperation p_NextOperation)
        {
            CLine line = (CLine)this.MeasurementFile.FindInCurrentMemento(p_Measurement);
            //Test for the existence of the line in the current sequence. Needed due to problems on the
            //touchscreen when selecting a new line.
            if (!this.CurrentSequenceBuilder.Items.Exists(item => item.LineId == line.Id))
            {
                this.MeasurementFile.AddLineToSequence(line, this.NextOperation, this.CurrentSequenceBuilder);
                this.NextOperation = p_NextOperation;
            }
            this.NotifySequenceChanged();
        }

        /// <summary>
        /// Add Sequence to existing sequence and keep opened the sequence.
        /// </summary>
        public void AddSequenceAndContinue(CSequence p_Sequence, ESequenceOperation p_NextOperation)
        {
            ESequenceOperation l_PendingOperation = this.NextOperation;
            foreach (CSequenceItem item in p_Sequence.Items)
            {
                ESequenceOperation l_Operation = item.SequenceOperation == ESequenceOperation.eNone ? ESequenceOperation.eAdd : item.SequenceOperation;
                if (l_PendingOperation == ESequenceOperation.eSubtract)
                {
                    l_Operation = l_Operation == ESequenceOperation.eSubtract ? ESequenceOperation.eAdd : ESequenceOperation.eSubtract;
                }
                CLine l_Line = (CLine)this.MeasurementFile.FindInCurrentMemento(item.LineId);
                this.NextOperation = l_Operation;
                this.AddLineAndContinue(l_Line, l_Operation);
            }
            this.NextOperation = p_NextOperation;
        }

        /// <summary>
        /// Close a sequence, wich may consist of one or more lines.
        /// </summary>
        /// <param name="p_Measurement">the final measurement of the sequence.</param>
        /// <remarks>From use case 1.2.2.4.4.2</remarks>
        public void CloseSequence(CMeasurement p_Measurement)
        {
            CLine line = (CLine)p_Measurement;
            //Test for the existence of the line in the current sequence. Needed due to problems on the
            //touchscreen when selecting a new line.
            if (!this.CurrentSequenceBuilder.Items.Exists(item => item.LineId == line.Id))
            {
                if (this.MeasurementFile.CloseSequence(line, this.NextOperation, this.CurrentSequenceBuilder))
                {
                    this._SequenceBuilderId = String.Empty;
                }
                else
                {
                    CPopupHelper.ShowAdviceAsync(
                       this._WorkItemQueue, this,
                       CPopupId.Advice_DoubleLine);
                }
            }
            this.NotifySequenceChanged();
        }

        /// <summary>
        /// Abort current sequence.
        /// </summary>
        public void AbortSequence()
        {
            if (!String.IsNullOrEmpty(this._SequenceBuilderId) && this.MeasurementFile != null)
            {
                // Delete Sequence Builder
                CMeasurement l_SequenceBuilder = this.MeasurementFile.FindInCurrentMemento(this._SequenceBuilderId);
                this.MeasurementFile.PermanentlyDeleteMeasurementFromAllMementos(l_SequenceBuilder);
                this._SequenceBuilderId = null;
            }
            this.NotifySequenceChanged();
        }

        /// <summary>
        /// The Undo/Redo Button has been pressed.
        /// </summary>
        public void UndoRedo()
        {
            this.NotifySequenceChanged();
        }

        /// <summary>
        /// return the numebr of lines in the actual squence.
        /// </summary>
        public int GetNumberOfLines()
        {
            return this.CurrentSequenceBuilder == null
                    ? 0
                    : this.CurrentSequenceBuilder.Items.Count;
        }

        /// <summary>
        /// String represenation of the sequence controller, identifiing the state of the controller.
        /// </summary>
        /// <returns>String repressenation</returns>
        public override string ToString()
        {
            StringBuilder l_State = new StringBuilder();
            l_State.AppendLine("Sequence Controller");
            l_State.Append(" -> Sequence Builder: ");
            if (this._SequenceBuilderId != null && this.MeasurementFile != null)
            {
                l_State.AppendLine(this._SequenceBuilderId);
                CSequenceBuilder l_SequeceBuilder = (CSequenceBuilder)this.MeasurementFile.FindInCurrentMemento(this._SequenceBuilderId);
                if (l_SequeceBuilder != null)
                {
                    l_State.AppendLine(l_SequeceBuilder.ToString(true));
                }
            }
            else
            {
                l_State.AppendLine("none");
            }
            return l_State.ToString();
        }

        #region Private Properties

        private CMeasurementFile MeasurementFile
        {
            get
            {
                return this._Parent.MeasurementFile;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Send mesages to display icon for new sequence state.
        /// </summary>
        private void NotifySequenceChanged()
        {
            CDispatcherMessage l_Message = null;
            switch (this.NextOperation)
            {
                case ESequenceOperation.eAdd:
                    l_Message = new CMessageSetDistMeasurementState(this, this._BmpAddition, null);
                    break;
                case ESequenceOperation.eSubtract:
                    l_Message = new CMessageSetDistMeasurementState(this, this._BmpSubtraction, null);
                    break;
                default:
                    l_Message = new CMessageResetDistMeasurementState(this);
                    break;
            }
            Core.Messaging.CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();
        }

        #endregion
    }
}
