using System;

namespace CyleNor.Core.GeoMath
{
  /// <summary>
  /// This class handles a 2d vector with double precision.
  /// </summary>
  [System.Serializable]
  public class CVector2D
  {
    #region Variables
    private double _X;
    private double _Y;
    #endregion
    
    #region Properties
    /// <summary>
    /// X-coordinate
    /// </summary>
    public double X
    {
      get {return _X;}
      set {_X = value;}
    }

    /// <summary>
    /// Y-coordinate
    /// </summary>
    public double Y
    {
      get {return _Y;}
      set {_Y = value;}
    }

    /// <summary>
    /// Length
    /// </summary>
    public double Length
    {
      get {return Math.Sqrt(_X * _X + _Y * _Y);}
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Normal Constructor
    /// </summary>
    public CVector2D (double p_X, double p_Y)
    {
      _X = p_X;
      _Y = p_Y;
    }

    /// <summary>
    /// Constructor to build up a vector by the defifference of two points.
    /// </summary>
    /// <param name="p_P1">Starting point.</param>
    /// <param name="p_P2">End point.</param>
    public CVector2D(
      CPoint2D p_P1, 
      CPoint2D p_P2) : this(p_P2.X - p_P1.X,
                      p_P2.Y - p_P1.Y)
    {}

    #endregion

    #region Public methods
    /// <summary>
    /// Get a normed vector.
    /// </summary>
    public CVector2D GetNorm()
    {
      return new CVector2D(1.0 / Length * _X, 1.0 / Length * _Y);
    }

    /// <summary>
    /// Get the normal vector.
    /// </summary>
    public CVector2D GetNormal()
    {
      return new CVector2D(_Y, -_X);
    }

    /// <summary>
    /// Get the angle of the vector.
    /// </summary>
    public double GetAngle()
    {
      return Math.Atan2(_Y, _X);
    }

    /// <summary>
    /// Rotate a vector just by its angle.
    /// </summary>
    /// <param name="p_Phi">Angle in radians.</param>
    public void Rotate(double p_Phi)
    {
      double angle = Math.Atan2(_Y, _X);
      double length = Length;

      _X = Math.Cos(angle + p_Phi) * length;
      _Y = Math.Sin(angle + p_Phi) * length;
    }
    #endregion

    #region Operators
    /// <summary>
    /// Scale up a vector by the multiplications of a number on it.
    /// </summary>
    /// <param name="p_Number">Number to multiply the vector with.</param>
    /// <param name="p_V">Vector to be multiplied.</param>

    public static CVector2D operator *(double p_Number, CVector2D p_V)
    {
      return new CVector2D(p_Number * p_V._X, p_Number * p_V._Y);
    }

    /// <summary>
    /// Scale up a vector by the multiplications of a number on it.
    /// </summary>
    /// <param name="p_Number">Number to multiply the vector with.</param>
    /// <param name="p_V">Vector to be multiplied.</param>
    public static CVector2D operator * (CVector2D p_V, double p_Number)
    {
      return p_Number * p_V;
    }

    /// <summary>
    /// Add two vectors.
    /// </summary>
    /// <param name="p_V1">First vector.</param>
    /// <param name="p_V2">Second vector.</param>
    public static CVector2D operator + (CVector2D p_V1, CVector2D p_V2)
    {
       return new CVector2D(p_V1._X + p_V2._X, p_V1._Y + p_V2._Y);
    }

    /// <summary>
    /// Substract one vector from another.
    /// </summary>
    /// <param name="p_V1">First vector.</param>
    /// <param name="p_V2">Second vector.</param>
    public static CVector2D operator - (CVector2D p_V1, CVector2D p_V2)
    {
      return new CVector2D(p_V1._X - p_V2._X, p_V1._Y - p_V2._Y);
    }

    /// <summary>
    /// Reverses a vector's direction.
    /// </summary>
    /// <param name="p_V">Vector to reverse.</param>
    public static CVector2D operator - (CVector2D p_V)
    {
      return new CVector2D(-p_V._X, -p_V._Y);
    }
    #endregion

    #region Calc operations
    /// <summary>
    /// Returns the sum of all products of processive vector elements.
    /// </summary>
    /// <param name="p_V1">Vector to be multiplied.</param>
    /// <param name="p_V2">Vector to be multiplied.</param>
    public static double ScalarProduct(CVector2D p_V1, CVector2D p_V2)
    {
      return p_V1._X * p_V2._X + p_V1._Y * p_V2._Y;
    }

    #endregion
  }
}
