using System;

namespace CyleNor.Core.GeoMath
{
  /// <summary>
  /// Coordinates of a point calculated from sensor measurements (Hz, V, Dist)
  /// </summary>
  /// <remarks>
  /// The origin of Hz and V is the origin axis of an monitor
  /// This allows the coordinates are linked with a sensor (dependent on an axis origin)
  /// </remarks>
  [Serializable]
  public class CSensorPoint : CIdentifiedObject
  {
    #region Constants and Read-Only
    private const double _MinDist = 1.0E-3;
    private const double _MinAngle = 1.0E-2;
	  #endregion
  
    #region Variables
    private double _Hz;
    private double _V;
    private double _Dist;
    
    private double _NiHz;
    private double _NiV;
    private int _CompensatorState;

    private int _SensorSerialNumber;
    #endregion

    #region Properties
    /// <summary>
    /// Horizontal angle in radians
    /// </summary>
    public virtual double Hz
    {
      get { return _Hz;}
			set { _Hz = value;}
    }

    /// <summary>
    /// Vertical angle in radians
    /// </summary>
    public virtual double V
    {
      get { return _V;}
			set { _V = value;}
    }

    /// <summary>
    /// Distance in meter
    /// </summary>
    public virtual double Dist
    {
      get { return _Dist;}
			set { _Dist = value;}
    }

    /// <summary>
    /// Horizontal inclination angle - NaN means inclination unknown
    /// </summary>
    public virtual double NiHz
    {
      get { return _NiHz;}
			set { _NiHz = value;}
    }

    /// <summary>
    /// Vertical inclination angle - NaN means inclination unknown
    /// </summary>
    public virtual double NiV
    {
      get { return _NiV;}
			set { _NiV = value;}
    }

    /// <summary>
    /// Compensator state
    /// </summary>
    public virtual int CompensatorState
    {
      get { return _CompensatorState;}
			set { _CompensatorState = value;}
    }

    /// <summary>
    /// Serial number of the sensor measuring this point.
    /// </summary>
    public int SensorSerialNumber
    {
      get { return _SensorSerialNumber; }
      set { _SensorSerialNumber = value; }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Creates an undefined point
    /// </summary>
    public CSensorPoint () : this(
      double.NaN,
      double.NaN,
      double.NaN,
      double.NaN,
      double.NaN,
      (int) CSensorDirection.EInclinedMode.Off,
      -1)
    {}
    
	
    /// <summary>
    /// Creates a point by parameters
    /// </summary>
    public CSensorPoint (
      double p_Hz,
      double p_V,
      double p_Dist) : this(
      p_Hz,
      p_V,
      p_Dist,
      double.NaN,
      double.NaN,
      (int) CSensorDirection.EInclinedMode.Off,
      -1)
    {
    }

    /// <summary>
    /// Creates a point by parameters
    /// </summary>
    public CSensorPoint (
      double   p_Hz,
      double   p_V,
      double   p_Dist,
      double   p_NiHz,
      double   p_NiV,
      int      p_CompensatorState,
      int      p_SensorSerialNumber)
    {
      _Hz = p_Hz;
      _V = p_V;
      _Dist = p_Dist;

      _NiHz = p_NiHz;
      _NiV = p_NiV;
      _CompensatorState = p_CompensatorState;

      _SensorSerialNumber = p_SensorSerialNumber;
    }

    /// <summary>
    /// Converts a model point to a sensor point
    /// </summary>
    /// <param name="p_ModelPoint">Point in model coordinates</param>
    /// <param name="p_SensorLocation">Location of the sensor</param>
    public CSensorPoint (
      CModelPoint    p_ModelPoint,
      CSensorLocation   p_SensorLocation)
    {
      CVector distanceVector = new CVector(p_SensorLocation.Location, p_ModelPoint);

      _Hz   = CAngle.NormalAbsolute(Math.Atan2(distanceVector.DeltaEast, distanceVector.DeltaNorth) -
                                            p_SensorLocation.R);
      double projectedDistance   = Math.Sqrt(distanceVector.DeltaEast*distanceVector.DeltaEast + 
                                              distanceVector.DeltaNorth*distanceVector.DeltaNorth);
      _V    = CAngle.NormalAbsolute(Math.Atan2(projectedDistance, distanceVector.DeltaH));
      _Dist = distanceVector.Length;

      _NiHz = Double.NaN;
      _NiV = Double.NaN;        
    }

    
    /// <summary>
    /// Creates a point by sample point on the own axis.
    /// Hz and V are overlayed on Axis axis coordinates
    /// Ni-Coordinates bases on SampleVector
    /// </summary>
    public CSensorPoint (
      double               p_Hz,
      double               p_V,
      double               p_Dist,
      CSensorPoint   p_SamplePoint)
    {
      _Hz = p_Hz;
      _V = p_V;
      _Dist = p_Dist;
      _CompensatorState = p_SamplePoint.CompensatorState;
      _SensorSerialNumber = p_SamplePoint.SensorSerialNumber;

      if (p_SamplePoint.CompensatorState == (int) CSensorDirection.EInclinedMode.Off)
      {
        _NiHz = _Hz;
        _NiV = _V;
        return;
      }
      else
      {
        CVector p_InclinationAxis;
        double p_InclinationAngle;
        p_SamplePoint.TryGetInclination(out p_InclinationAxis, out p_InclinationAngle);
        CalcNiCoordinates(p_InclinationAxis, p_InclinationAngle);
      }
    }

    /// <summary>
    /// Creates a point by sample point on the own axis.
    /// Hz and V are overlayed on Axis axis coordinates
    /// Ni-Coordinates bases on SampleVector
    /// </summary>
    public CSensorPoint(
      double p_Hz,
      double p_V,
      double p_Dist,
      CVector p_InclinationAxis,
      double p_InclinationAngle,
      int p_CompensatorState,
      int p_SensorSerialNumber)
    {
      _Hz = p_Hz;
      _V = p_V;
      _Dist = p_Dist;
      _CompensatorState = p_CompensatorState;
      _SensorSerialNumber = p_SensorSerialNumber;

      CalcNiCoordinates(p_InclinationAxis, p_InclinationAngle);
    }

    /// <summary>
    /// Converts a model point to a sensor point
    /// </summary>
    /// <param name="p_ModelPoint">Point in model coordinates</param>
    /// <param name="p_SensorLocation">Location of the sensor</param>
    /// <param name="p_SamplePoint">Sample point providing the inclination</param>
    public CSensorPoint(
      CModelPoint p_ModelPoint,
      CSensorLocation p_SensorLocation,
      CSensorPoint p_SamplePoint)
    {
      CVector distanceVector = new CVector(p_SensorLocation.Location, p_ModelPoint);

      _Hz = CAngle.NormalAbsolute(Math.Atan2(distanceVector.DeltaEast, distanceVector.DeltaNorth) -
                                            p_SensorLocation.R);
      double projectedDistance = Math.Sqrt(distanceVector.DeltaEast * distanceVector.DeltaEast +
                                              distanceVector.DeltaNorth * distanceVector.DeltaNorth);
      _V = CAngle.NormalAbsolute(Math.Atan2(projectedDistance, distanceVector.DeltaH));
      _Dist = distanceVector.Length;

      if (p_SamplePoint.CompensatorState == (int)CSensorDirection.EInclinedMode.Off)
      {
        _NiHz = _Hz;
        _NiV = _V;
        return;
      }
      else
      {
        CVector p_InclinationAxis;
        double p_InclinationAngle;
        p_SamplePoint.TryGetInclination(out p_InclinationAxis, out p_InclinationAngle);
        CalcNiCoordinates(p_InclinationAxis, p_InclinationAngle);
      }
    }

    /// <summary>
    /// Calulates Ni-Coordinates to a known z-Axis Inclination
    /// </summary>
    /// <param name="p_InclinationAxis">z-Axis Inclination</param>
    /// <param name="p_InclinationAngle">z-Axis Angle</param>
    private void CalcNiCoordinates(CVector p_InclinationAxis, double p_InclinationAngle)
    {
      if (p_InclinationAxis == null)
      {
        _NiHz = Double.NaN;
        _NiV = Double.NaN;
        return;
      }
      CModelPoint vector = new CModelPoint(CModelPoint.Origin, GetDirectionVector());
      CVector rotationAxisVector = (1.0 / p_InclinationAxis.Length) * p_InclinationAxis;
      CModelPoint niVector = rotationAxisVector.RotatePoint(vector, p_InclinationAngle);
    
      _NiHz = CAngle.NormalAbsolute(Math.Atan2(niVector.East, niVector.North));
      double projectedDistance = Math.Sqrt(niVector.East*niVector.East + niVector.North*niVector.North);
      _NiV = CAngle.NormalAbsolute(Math.Atan2(projectedDistance, niVector.H));
    }

    /// <summary>
    /// Converts a model point to a sensor point
    /// </summary>
    /// <param name="p_ModelPoint">Point in model coordinates</param>
    public CSensorPoint (
      CModelPoint p_ModelPoint)
    {
      _Hz   = Math.Atan2(p_ModelPoint.East, p_ModelPoint.North);
      double projectedDistance   = Math.Sqrt( p_ModelPoint.East*p_ModelPoint.East 
                                            + p_ModelPoint.North*p_ModelPoint.North );
      _V    = Math.Atan2(projectedDistance, p_ModelPoint.H);
      _Dist = Math.Sqrt(projectedDistance*projectedDistance + p_ModelPoint.H*p_ModelPoint.H);

      _NiHz = Double.NaN;
      _NiV = Double.NaN;
    }
    #endregion
    
    #region Public methods
    /// <summary>
    /// Calculates the horizontal distance from this point
    /// </summary>
    public virtual double GetHorDist()
    {
      return _Dist * Math.Sin(_V);
    }

    /// <summary>
    /// Calculates the horizontal distance between this and another point
    /// </summary>
    /// <param name="p_SecondPoint">Second point</param>
    public virtual double GetHorDist(CSensorPoint p_SecondPoint)
    {
      double SDist = GetHorDist();
      double oDist = p_SecondPoint.GetHorDist();
      
      double HorDist = 
        SDist * SDist + 
        oDist * oDist -
        2 * SDist * oDist * Math.Cos(p_SecondPoint.Hz - _Hz);
      
      if ( Math.Abs(HorDist) < 1E-5 )
        return 0.0;  
      else
        return Math.Sqrt( HorDist );
    }

    /// <summary>
    /// Calculates the distance to another point
    /// </summary>
    /// <param name="p_SecondPoint">Second point</param>
    /// <returns>Euklidic distance to another point</returns>
    public virtual double GetDist(CSensorPoint p_SecondPoint)
    {
      double HorDist  = GetHorDist(p_SecondPoint);
      double VertDist = GetVertDist(p_SecondPoint);

      return Math.Sqrt( HorDist * HorDist + 
                        VertDist * VertDist );
    }


    public virtual bool TryGetInclination(out CVector p_Axis, out double p_Angle)
    {
      p_Axis = GetInclinationAxis();
      if (p_Axis == null)
      {
        p_Angle = 0.0;
        return false;
      }
      CVector NullVector = GetDirectionVector();
      CVector NiVector = GetNiDirectionVector();
      CModelPoint InclinationVert = new CModelPoint(NullVector.DeltaEast, NullVector.DeltaNorth, NullVector.DeltaH);
      CModelPoint InclinationRotated = new CModelPoint(NiVector.DeltaEast, NiVector.DeltaNorth, NiVector.DeltaH);

      p_Angle = p_Axis.GetAngle(
        CModelPoint.Origin,
        InclinationVert, // model point of Derection
        InclinationRotated); // rotated model point of Ni-Direction
      return true;
    }
    /// <summary>
    /// Gets the direction vector of this point
    /// </summary>
    public virtual CVector GetDirectionVector()
    {
      double VertFac = Math.Sin(_V);
      double V1      = Math.Sin( _Hz ) * VertFac;
      double V2      = Math.Cos( _Hz ) * VertFac;
      double V3      = Math.Cos( _V );

      CVector DirectionVector = new CVector(V1, V2, V3);
      return (1.0 / DirectionVector.Length) * DirectionVector;
    }

    /// <summary>
    /// Gets the inclined direction vector of this point
    /// </summary>
    public virtual CVector GetNiDirectionVector()
    {
      double VertFac = Math.Sin(_NiV);
      double V1      = Math.Sin( _NiHz ) * VertFac;
      double V2      = Math.Cos( _NiHz ) * VertFac;
      double V3      = Math.Cos( _NiV );

      CVector DirectionVector = new CVector(V1, V2, V3);
      return (1.0 / DirectionVector.Length) * DirectionVector;
    }

    public virtual CVector GetInclinationAxis()
    {
      // no inclination measured
      if (Double.IsNaN(_NiHz) || Double.IsNaN(_NiV))
        return null;

      CVector DirectionVector = GetDirectionVector();
      CVector NiDirectionVector = GetNiDirectionVector();
      CVector DiffVector = NiDirectionVector - DirectionVector;
      CVector DirectionCrossProduct = CVector.CrossProduct(DirectionVector, NiDirectionVector);
      CVector InclinationVector = new CVector(DiffVector.DeltaNorth, -DiffVector.DeltaEast, 0);
      InclinationVector = Math.Sign(CVector.ScalarProduct(DirectionCrossProduct, InclinationVector))
        * InclinationVector;
      if (InclinationVector.Length > 1e-5)
        return InclinationVector;
      else
        return null;
    }
    
    /// <summary>
    /// Calculates the vertical distance from this point
    /// </summary>
    public virtual double GetVertDist()
    {
      return _Dist * Math.Cos(_V);
    }

    /// <summary>
    /// Calculates the vertical distance between this and another point
    /// </summary>
    /// <param name="p_SecondPoint">Second point</param>
    public virtual double GetVertDist(CSensorPoint p_SecondPoint)
    { 
      return p_SecondPoint.GetVertDist() - GetVertDist();
    }

    /// <summary>
    /// Calculates the slope between this and another point
    /// </summary>
    /// <param name="p_SecondPoint">Second point</param>
    public virtual double GetSlope(CSensorPoint p_SecondPoint)
    { 
      try
      {
        return Math.Atan2( GetVertDist(p_SecondPoint), GetHorDist(p_SecondPoint) );
      }
      catch
      {
        return Double.NaN;
      }
    }

    /// <summary>
    /// Returns this point, but with V and NiV in face one
    /// </summary>
    public virtual CSensorPoint GetInFaceOne ()
    {
      double V = CAngle.NormalAbsolute(_V);
      double NiV = CAngle.NormalAbsolute(_NiV);

      double Hz = CAngle.NormalAbsolute(_Hz);
      double NiHz = CAngle.NormalAbsolute(_NiHz);

      if (V > Math.PI)
      {
        Hz = CAngle.NormalAbsolute(_Hz + Math.PI);        
        V = CAngle.NormalAbsolute(-V);
      }

      if (NiV > Math.PI)
      {
        NiHz = CAngle.NormalAbsolute(_NiHz + Math.PI);        
        NiV = CAngle.NormalAbsolute(-NiV);
      }

      return new CSensorPoint(Hz, V, _Dist, NiHz, NiV, _CompensatorState, _SensorSerialNumber);
    }
    
    /// <summary>
    /// Converts to a sensor direction
    /// </summary>
    public virtual CSensorDirection ToSensorDirection ()
    {
      return new CSensorDirection(
        _Hz,
        _V,
        _NiHz,
        _NiV,
        _CompensatorState);
    }
    #endregion
    #region Public methods

    /// <summary>
    /// Compares two points
    /// </summary>
    /// <param name="p_SecondPoint">Second point</param>
    public virtual bool IsSamePoint(CSensorPoint p_SecondPoint)
    {
      return
      ( Math.Abs(p_SecondPoint._Hz - _Hz) < _MinAngle)
      && ( Math.Abs(p_SecondPoint._V - _V) < _MinAngle)
      && ( Math.Abs(p_SecondPoint._Dist - _Dist) < _MinDist)
      && ( Math.Abs(p_SecondPoint._NiHz - _NiHz) < _MinAngle || (Double.IsNaN(p_SecondPoint._NiHz) && Double.IsNaN(_NiHz)))
      && ( Math.Abs(p_SecondPoint._NiV - _NiV) < _MinAngle || (Double.IsNaN(p_SecondPoint._NiV) && Double.IsNaN(_NiV)));
    }

    /// <summary>
    /// Returns a string with sensor point coordinates
    /// </summary>
    public override string ToString ()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder ("Hz=");
      sb.Append (_Hz.ToString (System.Globalization.CultureInfo.InvariantCulture));
      sb.Append (" V=");
      sb.Append (_V.ToString (System.Globalization.CultureInfo.InvariantCulture));
      sb.Append (" Dist=");
      sb.Append (_Dist.ToString (System.Globalization.CultureInfo.InvariantCulture));
      sb.Append (" NiHz=");
      sb.Append (_NiHz.ToString (System.Globalization.CultureInfo.InvariantCulture));
      sb.Append (" NiV=");
      sb.Append (_NiV.ToString (System.Globalization.CultureInfo.InvariantCulture));
      sb.Append (" IState=");
      sb.Append (_CompensatorState.ToString (System.Globalization.CultureInfo.InvariantCulture));
      return sb.ToString ();
    }
    #endregion
    }
}
