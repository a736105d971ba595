using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// Die CSymbolGenerator-Klasse generiert die Symbole für den Desktop.
    /// </summary>
    public static class CSymbolGenerator
    {
        /// <summary>
        /// Diese Methode generiert die Grafiksymbole für die Punkte.
        /// </summary>
        /// <param name="p_Diameter">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe des Punktes (GK_VERMARKUNGSPUNKT)</param>
        /// <returns>liefert einen Datensatz an Grafiksymbolen</returns>
        public static Image CreatePoint(int p_Diameter, Color p_Color)
        {
            return CreatePoint(p_Diameter, p_Color, 1, Color.Transparent);
        }

        /// <summary>
        /// Diese Methode generiert die Grafiksymbole für die Punkte.
        /// </summary>
        /// <param name="p_Diameter">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe des Punktes (GK_VERMARKUNGSPUNKT)</param>
        /// <param name="p_BorderWidth">Umrandung des Punktes (z.b. Vermarkungspunkt, Sequenz add, Sequenz subst, Schritt Neupkt)</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>liefert einen Datensatz an Grafiksymbolen</returns>
        public static Image CreatePoint(int p_Diameter, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            var l_Size = p_Diameter + p_BorderWidth + p_BorderWidth + 1;
            Image l_Image = new Bitmap(l_Size, l_Size);

            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                l_Graphics.SmoothingMode = SmoothingMode.AntiAlias;         // Kantenglätter oder AntiAlias

                l_Graphics.Clear(Color.Transparent);

                if (p_BorderWidth > 0)                      // Kreis (Randdicke)
                {
                    using (Brush l_BorderBrush = new SolidBrush(p_BorderColor))
                    {
                        var l_Rect = new Rectangle(0, 0, l_Size - 1, l_Size - 1);
                        l_Graphics.FillEllipse(l_BorderBrush, l_Rect);      // Kreisform
                    }
                }

                using (Brush l_NormalBrush = new SolidBrush(p_Color))
                {
                    var l_Rect = new Rectangle(p_BorderWidth, p_BorderWidth, p_Diameter, p_Diameter);
                    l_Graphics.FillEllipse(l_NormalBrush, l_Rect);          // Kreisfarbe
                }
            }
            return l_Image;
        }

        /// <summary>
        /// Diese Methode generiert die Grafiksymbole für die gekreuzten Vermarkungspunkte.
        /// </summary>
        /// <param name="p_Size">(Breite und Höhe) des kleinsten rechteckigen Symbols (immer quadrat.)</param>
        /// <param name="p_Diameter">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe des Punktes (GK_VERMARKUNGSPUNKT) </param>
        /// <param name="p_BorderWidth">Umrandung des Punktes (z.b. Vermarkungspunkt, Sequenz add, Sequenz subst, Schritt Neupkt)</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>liefert einen Datensatz an Grafiksymbolen für die gekreuzten Vermarkungspunkte</returns>
        public static Image CreateCrossedPoint(int p_Size, int p_Diameter, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            var l_OverAllSize = p_Size + 1;
            Image l_Image = new Bitmap(l_OverAllSize, l_OverAllSize);
            var l_HalfSize = p_Size / 2;
            var l_Start = l_HalfSize - p_Diameter / 2 - p_BorderWidth;

            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                l_Graphics.SmoothingMode = SmoothingMode.AntiAlias;         // Kantenglätter oder AntiAlias

                l_Graphics.Clear(Color.Transparent);

                if (p_BorderWidth > 0)                  // Kreis (Randdicke)
                {
                    using (Brush l_BorderBrush = new SolidBrush(p_BorderColor))
                    {
                        var l_Rect = new Rectangle(l_Start, l_Start, p_Diameter + p_BorderWidth + p_BorderWidth,
                                                   p_Diameter + p_BorderWidth + p_BorderWidth);
                        l_Graphics.FillEllipse(l_BorderBrush, l_Rect);          // Kreisform
                    }
                }
                using (Brush l_NormalBrush = new SolidBrush(p_Color))           // Kreisfarbe
                {
                    var l_Rect = new Rectangle(l_Start + p_BorderWidth, l_Start + p_BorderWidth, p_Diameter, p_Diameter);
                    l_Graphics.FillEllipse(l_NormalBrush, l_Rect);              
                }
            }

            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                using (var l_Pen = new Pen(CConfiguration.Instance.GetColor(CColorID.Mark), 2))
                {
                    l_Graphics.DrawLine(l_Pen, 0, 0, l_Image.Width - 1, l_Image.Height - 1);    // Diagonale links oben nach rechts unten
                    l_Graphics.DrawLine(l_Pen, 0, l_Image.Height - 1, l_Image.Width - 1, 0);    // Diagonale links unten nach rechts oben
                }
            }
            return l_Image;
        }

        /// <summary>
        /// Diese Methode generiert die Grafiksymbole für die Bodenpunkte.
        /// </summary>
        /// <param name="p_Width">Bildbreite</param>
        /// <param name="p_Height">Bildhöhe</param>
        /// <param name="p_PointDia">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe der Umrandung</param>
        /// <returns>liefert einen Datensatz an Grafiksymbolen für die Bodenpunkte</returns>
        public static Image CreateSecurePointSymbol(int p_Width, int p_Height, int p_PointDia, Color p_Color)
        {
            var l_Rect = new Rectangle(0, 0, p_Width, p_Height);
            var l_XStart = (p_Width - p_PointDia) / 2;
            var l_YStart = p_Height - p_PointDia - l_XStart;
            Image l_Image = new Bitmap(p_Width + 1, p_Height + 1);
            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                l_Graphics.SmoothingMode = SmoothingMode.AntiAlias;         // Kantenglätter oder AntiAlias

                l_Graphics.Clear(Color.Transparent);
                using (Brush l_NormalBrush = new SolidBrush(p_Color))
                {
                    var l_PointRect = new Rectangle(l_XStart, l_YStart, p_PointDia, p_PointDia);
                    l_Graphics.FillEllipse(l_NormalBrush, l_PointRect);         // Kreisform
                }
                using (var l_Pen = new Pen(p_Color))
                {
                    l_Graphics.DrawRectangle(l_Pen, l_Rect);
                }
            }
            return l_Image;
        }

        /// <summary>
        /// Diese Methode generiert das Minus-Grafiksymbol aus dem Punkt (Subst).
        /// </summary>
        /// <param name="p_Diameter">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe des Punktes (GK_VERMARKUNGSPUNKT) </param>
        /// <param name="p_BorderWidth">Umrandung des Punktes (z.b. Vermarkungspunkt, Sequenz add, Sequenz subst, Schritt Neupkt)</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>liefert einen Datensatz an Grafiksymbolen für die Minus-Symbole</returns>
        public static Image CreateSequenceSubtractionSymbol(int p_Diameter, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            var l_Image = CreatePoint(p_Diameter, p_Color, p_BorderWidth, p_BorderColor);
            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                using (var l_Pen = new Pen(Color.White, 3 + CConfiguration.Instance.Platform.SymbolOffsetX))
                {
                    var l_HalfSize = l_Image.Width / 2;
                    var l_Distance = (int)(l_Image.Width * 0.2) + CConfiguration.Instance.Platform.SymbolOffsetX;
                    l_Graphics.DrawLine(l_Pen,
                                        l_Distance + CConfiguration.Instance.Platform.SymbolOffsetX, l_HalfSize + CConfiguration.Instance.Platform.SymbolOffsetY,
                                        l_Image.Width - l_Distance + 1 + CConfiguration.Instance.Platform.SymbolOffsetX, l_HalfSize + CConfiguration.Instance.Platform.SymbolOffsetY);
                }
            }
            return l_Image;
        }

        /// <summary>
        /// Diese Methode generiert das Plus-Grafiksymbol aus dem Punkt (Add).
        /// </summary>
        /// <param name="p_Diameter">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe des Punktes (GK_VERMARKUNGSPUNKT) </param>
        /// <param name="p_BorderWidth">Umrandung des Punktes (z.b. Vermarkungspunkt, Sequenz add, Sequenz subst, Schritt Neupkt)</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>liefert einen Datensatz an Grafiksymbolen für die +-Symbole</returns>
        public static Image CreateSequenceAdditionSymbol(int p_Diameter, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            var l_Image = CreateSequenceSubtractionSymbol(p_Diameter, p_Color, p_BorderWidth, p_BorderColor);
            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                using (var l_Pen = new Pen(Color.White, 3 + CConfiguration.Instance.Platform.SymbolOffsetX))
                {
                    var l_HalfSize = l_Image.Width / 2;
                    var l_Distance = (int)(l_Image.Width * 0.2);
                    l_Graphics.DrawLine(l_Pen,
                                        l_HalfSize + CConfiguration.Instance.Platform.SymbolOffsetX, l_Distance + CConfiguration.Instance.Platform.SymbolOffsetY,
                                        l_HalfSize + CConfiguration.Instance.Platform.SymbolOffsetX, l_Image.Width - l_Distance + 1 + CConfiguration.Instance.Platform.SymbolOffsetY);
                }
            }
            return l_Image;
        }

        /// <summary>
        /// Diese Methode generiert die Reverenz-Höhen Symbole für die Punkte am Boden.
        /// </summary>
        /// <param name="p_Diameter">Durchmesser des (Vermarkungs)-Punktes in px.</param>
        /// <param name="p_Color">Farbe des Dreieckes</param>
        /// <param name="p_BorderWidth">Linien Umrandung des Dreieckes</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>Identifiziert die gepixelten Symbole</returns>
        public static Image CreateReferenceHeightGround(int p_Diameter, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            var l_Size = p_Diameter + p_BorderWidth + p_BorderWidth;
            Image l_Image = new Bitmap(l_Size, l_Size);
            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                l_Graphics.SmoothingMode = SmoothingMode.AntiAlias;             // Kantenglätter oder AntiAlias

                l_Graphics.Clear(Color.Transparent);

                var l_SqrtThree = (float)Math.Sqrt(3);
                var l_OffsetX2 = l_Size / 2f;
                var l_Radius2 = l_Size / 2f * 3 / l_SqrtThree;
                var l_HalfSide2 = l_Radius2 / 2;
                var l_Height2 = l_Radius2 * l_SqrtThree / 2;
                PointF[] l_Points;                              // Dreieckspunkte

                using (Brush l_BorderBrush = new SolidBrush(p_BorderColor))
                {
                    l_Points = new[]
                               {
                                   new PointF(l_OffsetX2, l_Size), 
                                   new PointF(l_OffsetX2 + l_HalfSide2, l_Size - l_Height2),
								   new PointF(l_OffsetX2 - l_HalfSide2, l_Size - l_Height2),
                               };
                    l_Graphics.FillPolygon(l_BorderBrush, l_Points);    // Dreieck wird gefüllt
                }

                l_Size = p_Diameter;                            // Punktgröße
                var l_Radius = l_Size / 2f * 3 / l_SqrtThree;   // Dreiecksradius
                var l_HalfSide = l_Radius / 2;                  // halbe Dreiecksseite
                var l_Height = l_Radius * l_SqrtThree / 2;      // Höhe des Dreiecks
                var l_OffsetX = l_Radius / 6;                   // Radius des Mittelpunkts

				l_Points = new[]
                            {
                                new PointF(l_OffsetX2, p_BorderWidth + l_Size), 
                                new PointF(l_OffsetX2 + l_HalfSide, p_BorderWidth + l_Size - l_Height),
								new PointF(l_OffsetX2 - l_HalfSide, p_BorderWidth + l_Size - l_Height),
                            };
                using (var l_Pen = new Pen(p_Color, 1.5f))
                {
                    l_Graphics.DrawPolygon(l_Pen, l_Points);
                }

                using (Brush l_NormalBrush = new SolidBrush(p_Color))
                {
                    var l_Rect = new RectangleF(l_OffsetX2 - l_OffsetX, l_OffsetX2 - l_OffsetX, l_OffsetX + l_OffsetX, l_OffsetX + l_OffsetX);
                    l_Graphics.FillEllipse(l_NormalBrush, l_Rect);
                }
            }
            return l_Image;
        }

        /// <summary>
        /// Diese Methode generiert die Reverenz-Höhen Symbole für die Punkte am Künstlichenziel RH.
        /// </summary>
        /// <param name="p_Size">Kästchenradius</param>
        /// <param name="p_Color">Farbe des Dreieckes</param>
        /// <param name="p_BorderWidth">Linien Umrandung des Dreieckes</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>Identifiziert die Symbole in der Seitenansicht</returns>
        public static Image CreateReferenceHeightSide(int p_Size, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            return CreateHeightMarkTriangleSide(p_Size, p_Color, p_BorderWidth, p_BorderColor, true);
        }

        /// <summary>
        /// Diese Methode generiert die Ausschuss-Symbole für die Punkte am Künstlichenziel Ftt.
        /// </summary>
        /// <param name="p_Size">Kästchenradius</param>
        /// <param name="p_Color">Farbe des Dreieckes</param>
        /// <param name="p_BorderWidth">Linien Umrandung des Dreieckes</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <returns>Identifiziert die Symbole in der Seitenansicht</returns>
        public static Image CreateElevationSide(int p_Size, Color p_Color, int p_BorderWidth, Color p_BorderColor)
        {
            return CreateHeightMarkTriangleSide(p_Size, p_Color, p_BorderWidth, p_BorderColor, false);
        }
        
        /// <summary>
        /// Diese Methode generiert die Ausschuss-Symbole für die Punkte am Künstlichenziel.
        /// </summary>
        /// <param name="p_Size">Kästchenradius</param>
        /// <param name="p_Color">Farbe des Dreieckes</param>
        /// <param name="p_BorderWidth">Linien Umrandung des Dreieckes</param>
        /// <param name="p_BorderColor">Farbe der Umrandung</param>
        /// <param name="p_Filled">Füllen der Fläche</param>     
        /// <returns>Identifiziert die Symbole in der Seitenansicht</returns>
        public static Image CreateHeightMarkTriangleSide(int p_Size, Color p_Color, int p_BorderWidth, Color p_BorderColor, bool p_Filled)
        {
            const float SELECTION_MARK = 1.5F;          // Linienstärke intern.
            var l_Size = p_Size + p_BorderWidth + p_BorderWidth;
            Image l_Image = new Bitmap(l_Size, l_Size);
            var l_FloatThick = SELECTION_MARK;
            using (var l_Graphics = Graphics.FromImage(l_Image))
            {
                l_Graphics.SmoothingMode = SmoothingMode.AntiAlias;         // Kantenglätter oder AntiAlias

                l_Graphics.Clear(Color.Transparent);
                
                var l_MiddlexY = l_Size / 2f;
                using (var l_Pen = new Pen(p_BorderColor, l_FloatThick + p_BorderWidth + p_BorderWidth))
                {
                    l_Graphics.DrawLine(l_Pen, 0, l_MiddlexY, l_Size, l_MiddlexY);      // vollständige Linie in die geplitte einpaßen
                }

                PointF[] l_Points;                                              // 3 Koordinaten für das Dreieck
                using (Brush l_BorderBrush = new SolidBrush(p_BorderColor))     // Randfarbe
                {
                    l_Points = new[]
                               {
                                   new PointF(l_MiddlexY, l_MiddlexY + p_BorderWidth), 
                                   new PointF(l_Size, 0),
                                   new PointF(0, 0),
                               };
                    l_Graphics.FillPolygon(l_BorderBrush, l_Points);
                }
                if (p_Filled)
                {
                    using (var l_Pen = new Pen(p_Color, l_FloatThick))      // volfarbige Linie Durchmesser
                    {
                        l_Graphics.DrawLine(l_Pen, 0, l_MiddlexY, l_Size, l_MiddlexY);
                    }
                   
                    l_Points = new[]
                               {
                                   new PointF(l_MiddlexY, l_MiddlexY), 
                                   new PointF(l_Size - p_BorderWidth, p_BorderWidth),
                                   new PointF(p_BorderWidth, p_BorderWidth),
                               };
                    using (Brush l_NormalBrush = new SolidBrush(p_Color))
                    {
                        l_Graphics.FillPolygon(l_NormalBrush, l_Points);
                    }

                }
                else
                {
                    using (var l_Pen = new Pen(p_Color, l_FloatThick))      // volfarbige Linie Durchmesser
                    {
                        l_Graphics.DrawLine(l_Pen, 0, l_MiddlexY, l_Size, l_MiddlexY);
                         
                         l_Points = new[]
                               {
                                   new PointF(l_MiddlexY, l_MiddlexY), 
                                   new PointF(l_Size - p_BorderWidth, p_BorderWidth),
                                   new PointF(p_BorderWidth, p_BorderWidth),
                                   new PointF(l_MiddlexY, l_MiddlexY),
                               };
                        l_Graphics.DrawLines(l_Pen, l_Points);
                    }
                }
                       
            }
            return l_Image;
        }
    }
}
