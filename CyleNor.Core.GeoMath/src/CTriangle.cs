using System;

namespace CyleNor.Core.GeoMath
{
  /// <summary>
  /// Triangle in 3D space.
  /// </summary>
  public class CTriangle
  {
    private CModelPoint _V1;
    private CModelPoint _V2;
    private CModelPoint _V3;
    
    public CModelPoint V1
    {
      get {return _V1;}
      set {_V1 = value;}
    }

    public CModelPoint V2
    {
      get {return _V2;}
      set {_V2 = value;}
    }

    public CModelPoint V3
    {
      get {return _V3;}
      set {_V3 = value;}
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="p_V1">Vertex 1.</param>
    /// <param name="p_V2">Vertex 2.</param>
    /// <param name="p_V3">Vertex 3.</param>
    public CTriangle (
      CModelPoint p_V1,
      CModelPoint p_V2,
      CModelPoint p_V3)
    {
      _V1 = p_V1;
      _V2 = p_V2;
      _V3 = p_V3;
    }
    public CTriangle (
      CModelPoint[] p_Vertices)
    {
      _V1 = p_Vertices[0];
      _V2 = p_Vertices[1];
      _V3 = p_Vertices[2];
    }

    /// <summary>
    /// Get the triangle's plane down from its vertices.
    /// </summary>
    public CPlane GetPlane ()
    {
      CPlane plane = new CPlane();
      CVector Normal = CVector.CrossProduct(
        new CVector(_V2, _V3), 
        new CVector(_V2, _V1));
      plane.Normal = (1.0 / Normal.Length) * Normal;
      plane.Distance = 
        -(_V1.East * plane.Normal.DeltaEast
        + _V1.North * plane.Normal.DeltaNorth
        + _V1.H * plane.Normal.DeltaH);
      
      return plane;
  
    }

    /// <summary>
    /// Check if a ray hits the triangle.
    /// Brute-Force-Algorithm.
    /// </summary>
    /// <param name="p_SensorLocation">Initial point of the ray.</param>
    /// <param name="p_SensorDirection">Direction of the ray.</param>
    /// <param name="p_Distance">Distance from the initial point to the hit point, NaN if not hit.</param>
    public bool IsHitByRay(
      CSensorLocation p_SensorLocation,
      CSensorDirection p_SensorDirection,
      out double p_Distance)
    {
      p_Distance = Double.NaN;
      CPlane trianglePlane = this.GetPlane();
      double distance;

      if (!trianglePlane.IsHitByRay(
        p_SensorLocation,
        p_SensorDirection,
        out distance))
        return false;

      CVector VectorToPlane = p_SensorLocation.GetSensorDirectionVector(p_SensorDirection);
      VectorToPlane *= distance;

      CModelPoint IntersectPoint = new CModelPoint(p_SensorLocation.Location, VectorToPlane);

      // first side
      CVector SideNormal = CVector.CrossProduct(trianglePlane.Normal, new CVector(_V1, _V2));
      CPlane SidePlane = new CPlane(_V1, SideNormal);
      
      if (IntersectPoint.East * SidePlane.Normal.DeltaEast
        + IntersectPoint.North * SidePlane.Normal.DeltaNorth
        + IntersectPoint.H * SidePlane.Normal.DeltaH
        + SidePlane.Distance
        < 0)
        return false;
      
      // second side
      SideNormal = CVector.CrossProduct(trianglePlane.Normal, new CVector(_V2, _V3));
      SidePlane = new CPlane(_V2, SideNormal);
      
      if (IntersectPoint.East * SidePlane.Normal.DeltaEast
        + IntersectPoint.North * SidePlane.Normal.DeltaNorth
        + IntersectPoint.H * SidePlane.Normal.DeltaH
        + SidePlane.Distance
        < 0)
        return false;

      // third side
      SideNormal = CVector.CrossProduct(trianglePlane.Normal, new CVector(_V3, _V1));
      SidePlane = new CPlane(_V3, SideNormal);

      if (IntersectPoint.East * SidePlane.Normal.DeltaEast
        + IntersectPoint.North * SidePlane.Normal.DeltaNorth
        + IntersectPoint.H * SidePlane.Normal.DeltaH
        + SidePlane.Distance
        < 0)
        return false;

      // success: the ray hits the triangle
      p_Distance = distance;
      return true;
    }
  }
}
