/*
 * Implements IApplication with fixed values: a constant ID and name, a flag marking it as not a
 * measurement application, and a check that accepts any measurement file. It holds no state, so
 * its instances behave identically and its members can be called in any order.
 */
using CyleNor.Application.Common;
using CyleNor.Core.Messaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Platform;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.GeoModel.Common;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.Viewfinder
{
	public class CAppViewfinder : IApplication
	{
		#region ---  Members  ----

		//______________________________________________________
		/// <summary>
		/// Application ID (IApplication) 
		/// </summary>
		private const string _ApplicationID	= "VIEWFINDER";
		//______________________________________________________
		/// <summary>
		/// Application name (IApplication) 
		/// </summary>
		private const string _ApplicationName = "application.viewfinder";
		#endregion ---  Members  ----

		#region ---  Constructor  ---

		public CAppViewfinder()
			{}

		#endregion ---  Constructor  ---

		#region ---  Properties  ---

		public string ApplicationID
		{ 
			get {return _ApplicationID;}
		}

		/// <summary>
		/// Returns the stored name string as it is, with no translation applied here.
		/// </summary>
		public string ApplicationName
		{ 
			get {return _ApplicationName;}
		}

		/// <summary>
		/// Always false, so this application is never treated as a measurement application.
		/// </summary>
		public bool IsMeasurementApplication
		{
			get {return false;}
		}
		#endregion ---  Properties  ---

		#region ---  Methods Instance  ---

		/// <summary>
		/// Returns true for every file without reading the argument, so even null is accepted.
		/// </summary>
		public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
		{
			return true;
		}
		#endregion ---  Methods Instance  ---
	}
}
