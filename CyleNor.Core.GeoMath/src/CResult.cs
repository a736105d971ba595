/*
 * Holds one measurement result as a mutable triple of identifier, numeric value and value type.
 * The constructor sets all three, and plain properties can change any of them afterwards.
 */
using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// A Result with value and unit.
	/// </summary>
	public class CResult
	{
		/// <summary>
		/// identifier
		/// </summary>
		private string _ResultID;
		/// <summary>
		/// value
		/// </summary>
		private double _Value = double.NaN;
		/// <summary>
		/// type
		/// </summary>
		private EResultValueType _ValueType;

		/// <summary>
		/// init
		/// </summary>
		/// <param name="p_ResultID">result id</param>
		/// <param name="p_ValueType">type: angle or distance</param>
		/// <param name="p_Value">result value</param>
		public CResult(string p_ResultID, EResultValueType p_ValueType, double p_Value)
		{
			// No checks are made here: a null id or a NaN value is stored as given, and the NaN
			// field default is always overwritten.
			_ResultID = p_ResultID;
			_ValueType = p_ValueType;
			_Value = p_Value;
		}


		/// <summary>
		/// set the id of the result
		/// </summary>
		/// <value>result id</value>
		public string ResultID {
			get {  return _ResultID; }
			set {  _ResultID = value; }
		}

		/// <summary>
		/// set the value
		/// </summary>
		/// <value>value</value>
		public double Value {
			get {  return _Value; }
			set {
				// The store is skipped when the new value equals the old one. NaN never compares
				// equal, so assigning NaN over NaN still writes.
				if (value != _Value)
				{
					_Value = value;
				}
			}
		}

		/// <summary>
		/// set the value type
		/// </summary>
		/// <value>value type</value>
		public EResultValueType ValueType {
			get {  return _ValueType; }
			set {  _ValueType = value; }
		}
	}
}
