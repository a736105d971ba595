/*
 * Registers the toolkit as an application with a fixed ID and name. It reports that it is not a
 * measurement application.
 */
using CyleNor.GeoModel.Common;
using CyleNor.Application.Common;

namespace CyleNor.Application.Toolkit
{
	public class CAppToolkit : IApplication
	{
	  private const string _ApplicationID = "TOOLKIT";
	  private const string _ApplicationName = "application.toolkit";

		public CAppToolkit()
		{
		}


		#region IApplication Members
    public string ApplicationID
    {
		    get
		    {
			    return _ApplicationID;
		    }
	    }
	    
	    
		  public string ApplicationName
	    {
	    	get
		    {
			    return _ApplicationName;
		    }
	    }
	    
	    
 	  	public bool IsMeasurementApplication
    {
    	get
	    {
		    return false;
	    }
    }
    
    
 		  /// <summary>
 		  /// Refuses every measurement file, null included, without looking at it.
 		  /// </summary>
 		  public bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile)
    {
	    return false;
    }
		#endregion
	}
}
