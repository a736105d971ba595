/*
 * A placeholder measurement that holds only an Id; all of its type-specific counter, id and
 * projection overrides throw NotSupportedException.
 */
using System;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	public class CDummyMeasurement : CMeasurement
	{
		
		public CDummyMeasurement(string p_Id)
		{
			// The Id is assigned directly because GetTypeSpecificId throws and cannot supply one.
			Id = p_Id;
		}
		
		public override void SetTypeSpecificCounter(int p_Value)
		{
			throw new NotSupportedException();
		}
		
		protected override string GetTypeSpecificId()
		{
			throw new NotSupportedException();
		}

		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			throw new NotSupportedException();
		}
	}
}
