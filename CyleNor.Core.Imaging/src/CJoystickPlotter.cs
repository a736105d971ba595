using System;
using System.Drawing;
using CyleNor.Core.GeoMath;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// Die CJoystickPlotter-Klasse zeichnet den virtuellen Joystick in der Liveansicht.
    /// </summary>
    public class CJoystickPlotter
    {
        private const int _MinSecs = 12;  // Minimale Dauer für die 360°-Fahrt des Joysticks

        private readonly Brush _Brush;          // Malpinsel für den Zeichenvorgang
        private readonly int _CirclesCount;     // Anzahl an Radien - Bereiche
        private readonly int _InnerRadius;      // Bereich in dem sich die Drehrichtung nicht Ändert

        private Size _VisibleSize;          // Sichtbare Bildgröße
        private Point _CrossHairPosition;   // Fadenkreuz-Position

        private readonly int[] _Radii;          // Array mit Radien-Werte
        private readonly double[] _SweepAngles; // Array mit Drehwinkeln

        private Point[] _ArrowEdges;        // Array mit Pfeilpunkt-Werte

        /// <summary>
        /// Konstruktor für CJoystickPlotter.
        /// 
        /// Diese Methode läd den Joystick und setzt die notwendigen Werte in den Anfangszustand.
        /// </summary>
        /// <param name="p_LiveImageGeometry">Parametern die zur Erstellung notwendig sind.</param>
        /// <param name="p_SpeedCount">Anzahl an versch. Kreisgrößen.</param>
        /// <param name="p_InnerRadius">Größe des inneren Circles.</param>
        /// <param name="p_ArrowBrush">Farbe des Joysticks.</param>
        public CJoystickPlotter(CLiveImageGeometry p_LiveImageGeometry, int p_SpeedCount,
            int p_InnerRadius, Brush p_ArrowBrush)
        {
            _VisibleSize = p_LiveImageGeometry.ViewSize;
            _CrossHairPosition = p_LiveImageGeometry.ViewCrosshairPosition;
            _CirclesCount = p_SpeedCount;
            _InnerRadius = p_InnerRadius;
            _Brush = p_ArrowBrush;

            _Radii = new int[_CirclesCount + 1];    // 1 dazu wegen innere Circles
            _SweepAngles = new double[_CirclesCount];

            InitJoystickTargeting();
        }

        /// <summary>
        /// Berechnet die Radienwerte und Drehwinkel der einzelnen Circlergrößen.
        /// </summary>
        private void InitJoystickTargeting()
        {
            var l_LeftDist = _CrossHairPosition.X;                      // Kreuzdistanz von Links
            var l_RightDist = _VisibleSize.Width - l_LeftDist;          // Kreuzdistanz von Rechts
            var l_OuterRadius = Math.Min(l_LeftDist, l_RightDist) - _InnerRadius;   // Min(l_LeftDist, l_RightDist) = Wert der Abstand zwischen Bildkante und Fadenkreuz am nächsten ist

            var l_Step = (float)l_OuterRadius / _CirclesCount;          // Schrittgröße für die Distanz zwischen die Circle
            for (var l_Index = 0; l_Index < _CirclesCount; l_Index++)
            {
                _Radii[l_Index] = _InnerRadius + (int)(l_Step * l_Index);       // Vom Innenkreis nach außen
                var l_Secs = _MinSecs + l_Index * 4;
                _SweepAngles[l_Index] = 2 * (float)Math.PI / l_Secs;           // Winkelwert (prop. Geschwindigkeit)
            }

            _Radii[_CirclesCount] = (int)((l_OuterRadius + _InnerRadius) * 1.4);    // Bei übergreifen wird der Cursor reseted
        }

        /// <summary>
        /// Diese Methode prüft an gegebenem Punkt ob der Punkt im Innerkreis liegt.
        ///
        /// Dies ist eine hilfe Funktion die von Außerhalb der Klasse aufgerufen werden kann.
        /// </summary>
        /// <param name="p_Point">Koordinaten bzw. Position</param>
        /// <returns>true = Innerhalb des Innerkreises Wert liegt.</returns>
        public bool IsInInnerCircle(Point p_Point)
        {
            var l_XDist = p_Point.X - _CrossHairPosition.X;     // X-Wert: Differenz Fadenkreuz und Position liefert Distanz der sich aus der Pythagoras ergibt.
            var l_YDist = p_Point.Y - _CrossHairPosition.Y;     // Y-Wert: Differenz Fadenkreuz und Position liefert Distanz der sich aus der Pythagoras ergibt.

            var l_Dist = (int)Math.Sqrt(l_XDist * l_XDist + l_YDist * l_YDist); // Distanzwert.
            return (l_Dist < _InnerRadius);                                     // Somit kann geprüft werden ob die Distanz auch im Innerkreis liegt.
        }

        /// <summary>
        /// Ermittelt die Geschwindigkeit und die Richtung des
        /// letzten Mausklicks oder der letzten Mausbewegung.
        /// 
        /// Die ermittelten Werte kommen wieder in:
        /// 
        /// Geschwindigkeit
        /// p_SpeedIndex = -1 !GRUNDSTELLUNG
        /// p_SpeedIndex = 0, 1, 2, 3, .... x je nach Anzahl
        /// 
        /// Direktion
        /// p_Direction = Wert zw. -PI und PI
        /// </summary>
        /// <param name="p_Point">Koordinaten bzw. Position</param>
        /// <param name="p_SpeedIndex">Liefert die Geschwindigkeit im Index</param>
        /// <param name="p_Direction">Liefert die Fahrt-Richtung im Index</param>
        public void GetSpeedAndDirection(Point p_Point, out int p_SpeedIndex, out double p_Direction)
        {
            int l_XDist = p_Point.X - _CrossHairPosition.X;     // X-Wert: Differenz Fadenkreuz und Position liefert Distanz der sich aus der Pythagoras ergibt.
            int l_YDist = p_Point.Y - _CrossHairPosition.Y;     // Y-Wert: Differenz Fadenkreuz und Position liefert Distanz der sich aus der Pythagoras ergibt.

            var l_Dist = (int)Math.Sqrt(l_XDist * l_XDist + l_YDist * l_YDist);
                                                                // Distanzwert.
            var l_SpeedIndex = 0;
            if (l_Dist > _InnerRadius)                          // Außerhalb des Innenkreises -> Geschwindigkeitsstufe suchen.
            {
                for (;
                    l_SpeedIndex < _CirclesCount && 
                    l_Dist > _Radii[l_SpeedIndex];
                    l_SpeedIndex++)
                {
                }
                p_SpeedIndex = Math.Min(l_SpeedIndex, _CirclesCount) - 1;   // p_SpeedIndex entspricht die gefundene Geschwindigkeit im Index
            }
            else
            {
                p_SpeedIndex = -1;                              // p_SpeedIndex = -1 ist die Grundstellung (das Fadenkreuz wird restored)
            }

            p_Direction = 0.0;
            
            if (p_SpeedIndex >= 0)
            {
                var l_Angle = Math.Atan2(l_YDist, l_XDist);     // Errechne den Arkustangens aus X und Y
                var l_SweepAngle = _SweepAngles[p_SpeedIndex];  // Sektorwinkel der Geschwindigkeitsstufe.
                var l_SweepAngle2 = l_SweepAngle / 2;           // Halber Winkelwert (für die Ober- u. Unteren Hälfte des Sektors).

                var l_MinAngle = -Math.PI + l_SweepAngle2;      // = Bewegungsrichtung 
                while (l_MinAngle < l_Angle)                    // Bewegungsrichtung plus Sektorhälfte = je nach Position im Kreis entspricht der Richtung  
                {
                    l_MinAngle += l_SweepAngle;
                }

                p_Direction = l_MinAngle < Math.PI ? l_MinAngle - l_SweepAngle2 : Math.PI;
                                                                //Winkel unter 180° (PI) -> Wert - Sektorhälfte | sonst -> Wert = 180° (PI)
            }
        }

        /// <summary>
        /// Diese Methode zeichnet den Joystick auf die Live-Bildansicht.
        /// </summary>
        /// <param name="p_Graphics">Zeichenfläche</param>
        /// <param name="p_SpeedIndex">Liefert die Geschwindigkeit im Index</param>
        /// <param name="p_Direction">Liefert die Fahrt-Richtung im Index</param>
        public void Draw(Graphics p_Graphics, int p_SpeedIndex, double p_Direction)
        {
            if (p_SpeedIndex < 0)                                           // Grundstellung des Fadenkreuz
            {
                var l_Rect = new Rectangle(
                    _CrossHairPosition.X - _InnerRadius, 
                    _CrossHairPosition.Y - _InnerRadius,
                    2 * _InnerRadius, 
                    2 * _InnerRadius);
                p_Graphics.FillEllipse(_Brush, l_Rect);

                return;
            }

            // Joystick wird bewegt
            var l_Radius = _Radii[p_SpeedIndex];
            var l_Direction = p_Direction;
            var l_Y = (float)Math.Sin(l_Direction);
            var l_X = (float)Math.Cos(l_Direction);

            var l_LocalEndPoint = new Point(_CrossHairPosition.X + (int)(l_X * l_Radius),
                                            _CrossHairPosition.Y + (int)(l_Y * l_Radius));
            var l_Scale = 1f + (1.25f * p_SpeedIndex / _CirclesCount);
            var l_TopLength = (int)(-20f * l_Scale);
            var l_ArrowHeight = (int)(30f * l_Scale);
            var l_BodyHeigt = (int)(14f * l_Scale);
            var l_BodyLength = -l_Radius;
            
            _ArrowEdges = new[]
                {
		            new Point(0, 0),
		            new Point(l_TopLength, l_ArrowHeight / 2),
		            new Point(l_TopLength, l_BodyHeigt / 2),
		            new Point(l_BodyLength, 3),
		            new Point(l_BodyLength, -3),
		            new Point(l_TopLength, -l_BodyHeigt / 2),
		            new Point(l_TopLength, -l_ArrowHeight / 2),
	            };

            DrawArrow(p_Graphics, _CrossHairPosition, l_LocalEndPoint, _ArrowEdges, _Brush);    // Joystick wird gezeichnet
        }

        /// <summary>
        /// Diese Methode zeichnet den Pfeil für die Richtungs-Ansicht.
        /// </summary>
        /// <param name="p_Graphics">Zeichenfläche</param>
        /// <param name="p_StartPoint">Startpunkt (Fadenkreuz)</param>
        /// <param name="p_EndPoint">Endpunkt der Bewegung</param>
        /// <param name="p_Polygon">Polygonwerte der versch. Kreisgrößen</param>
        /// <param name="p_Brush">Farbe</param>
        private void DrawArrow(Graphics p_Graphics, Point p_StartPoint, Point p_EndPoint, 
            Point[] p_Polygon, Brush p_Brush)
        {
            var l_XDist = p_EndPoint.X - p_StartPoint.X;    // X-Wert: Differenz Fadenkreuz und Endpunkt liefert Distanz der sich aus der Pythagoras ergibt.
            var l_YDist = p_EndPoint.Y - p_StartPoint.Y;    // Y-Wert: Differenz Fadenkreuz und Endpunkt liefert Distanz der sich aus der Pythagoras ergibt.

            var l_Length = Math.Sqrt(l_XDist * l_XDist + l_YDist * l_YDist);  // Länge des Pfeils

            var l_X = l_XDist / l_Length;                   // Richtungsvektor X-Anteil
            var l_Y = l_YDist / l_Length;                   // Richtungsvektor Y-Anteil

            var l_LocalArrowEdges = new Point[p_Polygon.Length];
            for (var i = 0; i < p_Polygon.Length; i++)
            {
                var l_PolyX = p_Polygon[i].X;               // Rotationswert um die Richtungsachsen
                var l_PolyY = p_Polygon[i].Y;               // Rotationswert um die Richtungsachsen

                l_LocalArrowEdges[i] = new Point(p_EndPoint.X + (int)((l_PolyX * l_X) - (l_PolyY * l_Y)), 
                                                 p_EndPoint.Y + (int)((l_PolyX * l_Y) + (l_PolyY * l_X)));
            }

            p_Graphics.FillPolygon(p_Brush, l_LocalArrowEdges);     // Zeichenbefehl 
        }
    }
}
