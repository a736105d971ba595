/*
 * Holds a project's name and its current measurement file in plain read-write properties that any
 * caller can set or replace directly.
 */
using System.Collections.Generic;

namespace CyleNor.GeoModel.Common
{
	public class CGeoProject
	{
		private string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		private CMeasurementFile _CurrentMeasurementFile;
		public CMeasurementFile CurrentMeasurementFile
		{
			get { return _CurrentMeasurementFile; }
			set { _CurrentMeasurementFile = value; }
		}

		public void LoadMeasurementFile(string p_Name) 
		{
		}

		public List<string> GetMeasurementFiles()
		{
			return new List<string>();
		}
	
	
	}
}
