using System;
using System.Collections.Generic;
using System.Text;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Dimension that is computed from a sequence of lines.
	/// </summary>
	public class CSequence : CMeasurement
	{
		private IList<CSequenceItem> _Items;

		/// <summary>
		/// Initializes a new instance of the <see cref="CSequence"/> class.
		/// For persistence needs.
		/// </summary>
		protected CSequence()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="CSequence"/> class.
		/// </summary>
		/// <param name="p_Items">The p_ items.</param>
		public CSequence(List<CSequenceItem> p_Items) : base(DateTime.UtcNow)
		{
			this._Items = p_Items;
		}

		/// <summary>
		/// Gets the sequence items.
		/// </summary>
		public virtual IList<CSequenceItem> Items
		{
			get { return this._Items; }
			protected set { this._Items = value; }
		}

		private static int _SequenceCounter = 0;

		/// <summary>
		/// Sets the counter maintained in the class.
		/// </summary>
		/// <param name="p_Value">The value.</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_SequenceCounter = p_Value;
		}

		/// <summary>
		/// Tests for logical equality (except the Id).
		/// </summary>
		/// <param name="p_Measurement">The p_ measurement.</param>
		/// <returns></returns>
		public override bool IsSame(Common.CMeasurement p_Measurement)
		{
			CSequence measurement = p_Measurement as CSequence;
			if (measurement == null || !base.IsSame(p_Measurement) || this._Items.Count != measurement._Items.Count)
			{
				return false;
			}
			for (int i = 0; i < this._Items.Count; i++)
			{
				if (!this._Items[i].Equals(measurement._Items[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Converts all nested measurement ids into the format of the new measurement file name.
		/// </summary>
		/// <param name="p_MeasurementFileName">Name of the measurement file.</param>
		public override void SetMeasurementFile(string p_MeasurementFileName)
		{
			base.SetMeasurementFile(p_MeasurementFileName);
			foreach (CSequenceItem item in _Items)
			{
				int index = item.LineId.LastIndexOf('/');
				if (index > 0)
				{
					item.LineId = p_MeasurementFileName + item.LineId.Substring(index);
				}
				else
				{
					item.LineId = p_MeasurementFileName + "/" + item.LineId;
				}
			}
		}

		/// <summary>
		/// Adjusts the nested measurement references.
		/// </summary>
		/// <param name="p_Measurements">The p_ measurements.</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
            List<CSequenceItem> items = new List<CSequenceItem>();
			foreach (CSequenceItem item in this._Items)
			{
				items.Add(item);
			}
			this._Items = items;
		}

		/// <summary>
		/// Computes the measurement's dimension on the given projection.
		/// </summary>
		/// <param name="p_Transformation">The p_ transformation.</param>
		/// <returns></returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
            CDimension2D dimension = null;
			return dimension;
		}

		/// <summary>
		/// Determines whether the measurement and all nested measurements are in the specified projection.
		/// </summary>
		/// <param name="p_Projection">The projection.</param>
		/// <param name="p_Measurements">The measurements.</param>
		/// <returns>
		/// 	<c>true</c> if the specified projection is in projection; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			foreach (CSequenceItem item in _Items)
			{
				var line = (CLine)p_Measurements.Find(item.LineId);
				if (line == null || !line.IsInProjection(p_Projection, p_Measurements))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Computes the measurement's dimension.
		/// </summary>
		/// <returns></returns>
		public override CDimension3D GetDimension()
		{
            CDimension3D dimension = null;
			return dimension;
		}

		/// <summary>
		/// Gets the string id specific to this type of measurement.
		/// </summary>
		/// <returns></returns>
		protected override string GetTypeSpecificId() 
		{
			return "_S_" + (++_SequenceCounter).ToString("0000");
		}

		/// <summary>
		/// Reruns a list of specific, type dependable results with their values
		/// according to ISceneResultVisitor
		/// </summary>
		/// <param name="p_Context">The measurement context.</param>
		/// <param name="p_Projection">The p_ projection.</param>
		/// <returns></returns>
		public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
		{
			return new List<CResult>() 
			{
				new CResult("DISTSLOPE", EResultValueType.eDistance, this.GetSlopeDist(p_Context)),
				new CResult("DISTHOR", EResultValueType.eDistance, this.GetHorDist(p_Context)),
				new CResult("DISTVERT", EResultValueType.eDistance, this.GetVertDist(p_Context))
			};
		}

		/// <summary>
		/// Gets the hor dist.
		/// </summary>
		/// <returns></returns>
		public virtual double GetHorDist(CMeasurementCollection p_Context)
		{
			double dist = 0;
			foreach (CSequenceItem item in _Items)
			{
				CLine line = (CLine)p_Context.Find(item.LineId);
				if (item.SequenceOperation == ESequenceOperation.eSubtract)
				{
					dist -= line.GetHorDist();
				} 
				else
				{
					dist += line.GetHorDist();
				}
			}

			return dist;
		}
		/// <summary>
		/// Gets the slope dist.
		/// </summary>
		/// <returns></returns>
		public virtual double GetSlopeDist(CMeasurementCollection p_Context)
		{
			double dist = 0;
			foreach (CSequenceItem item in _Items)
			{
				CLine line = (CLine)p_Context.Find(item.LineId);
				if (item.SequenceOperation == ESequenceOperation.eSubtract)
				{
					dist -= line.GetSlopeDist();
				}
				else
				{
					dist += line.GetSlopeDist();
				}
			}

			return dist;
		}
		/// <summary>
		/// Gets the vert dist.
		/// </summary>
		/// <returns></returns>
		public virtual double GetVertDist(CMeasurementCollection p_Context)
		{
			double dist = 0;

			CPoint secondPoint = null;
			foreach (CSequenceItem item in _Items)
			{
				CLine line = (CLine)p_Context.Find(item.LineId);
				double vertDist = line.GetVertDist();
				if (double.IsNaN(vertDist) || (secondPoint != null && !ReferenceEquals(secondPoint, line.StartPoint)))
				{
					dist = double.NaN;
					break;
				}
				
				secondPoint = line.EndPoint;
				if (item.SequenceOperation == ESequenceOperation.eSubtract)
				{
					dist = double.NaN;
					break;
				}

				dist += vertDist;
			}

			return dist;
		}

		/// <summary>
		/// Determines whether the measurement contains the specified measurement.
		/// </summary>
		/// <param name="p_Measurement">The p_ measurement.</param>
		/// <returns></returns>
		public override bool Contains(CMeasurement p_Measurement)
		{
			foreach (CSequenceItem item in _Items)
			{
				if (item.LineId == p_Measurement.Id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the lines.
		/// </summary>
		/// <param name="p_Context">The context.</param>
		/// <returns></returns>
		public virtual IList<CLine> GetLines(CMeasurementCollection p_Context)
		{
			IList<CLine> lines = new List<CLine>();
			foreach (CSequenceItem item in _Items)
			{
				if (String.IsNullOrEmpty(item.LineId))
				{
					continue;
				}
				CLine line = (CLine)p_Context.Find(item.LineId);
				lines.Add(line);
			}
			return lines;
		}

		/// <summary>
		/// Determines whether the sequence has already the same sequence of lines as the given p_Items collection
		/// </summary>
		/// <param name="p_Items">The p_ items.</param>
		/// <returns>
		/// 	<c>true</c> if the items are the same; otherwise, <c>false</c>.
		/// </returns>
		public bool HasSameItems(IList<CSequenceItem> p_Items)
		{
			if (p_Items == null || p_Items.Count != _Items.Count)
			{
				return false;
			}

			var sortedList1 = new List<CSequenceItem>(_Items);
			var sortedList2 = new List<CSequenceItem>(p_Items);

			sortedList1.Sort(CSequenceItem.CompareLine);
			sortedList2.Sort(CSequenceItem.CompareLine);

			for (int i = 0; i < sortedList1.Count; i++)
			{
				if (sortedList1[i].LineId != sortedList2[i].LineId)
				 {
					return false;
				 }
				 
				 if (sortedList1[i].SequenceOperation != sortedList2[i].SequenceOperation)
				 {
					return false;
				 }
			}

			return true;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <param name="p_Long">if set to <c>true</c> the result is more descriptive.</param>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public virtual string ToString(bool p_Long)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(this.ToString());
			if (p_Long)
			{
				foreach (CSequenceItem item in _Items)
				{
					sb.Append(" ");
					sb.Append(item.LineId);
					sb.Append(" ");
					sb.AppendLine(item.SequenceOperation.ToString());
				}
			}

			return sb.ToString();
		}

		internal static void SetCounter(int p_Value)
		{
			CSequence._SequenceCounter = p_Value;
		}
	}
}
