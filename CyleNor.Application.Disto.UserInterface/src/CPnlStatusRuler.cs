/*
 * Draws a scale bar on a rounded button and labels it with a distance in the user's unit,
 * following a plotter's zoom factor. The constructor builds the bitmap and pen, applies the
 * plotter's current zoom and subscribes to later changes. Zoom changes and localization changes
 * both go through SetRulerLength, which works out the label and the pixel length, then has
 * PaintRuler redraw the one shared bitmap. The button stays hidden while its label is empty, and
 * its clicks are passed on as RulerClick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.Core.GeoMath;



namespace CyleNor.Application.Disto.UserInterface
{
  public partial class CPnlStatusRuler : UserControl
  {
    #region Constructor
    public CPnlStatusRuler()
      : this(null)
    {
    }
    /// <summary>
    /// Passing null, as the parameterless constructor does, leaves the ruler unsubscribed, so it
    /// then only updates through HandleLocalizationChanged or direct calls to OnZoomFactorChanged.
    /// </summary>
    public CPnlStatusRuler(CPlotter p_ObservedPlotter)
      : base()
    {
      InitializeComponent();
      _Button.Font = CConfiguration.Instance.SystemSettings.RulerFont;
      _Button.Text = string.Empty;

      if (CConfiguration.Instance != null)
      {
        this.BackColor = CConfiguration.Instance.GetColor(CColorID.Background);
        _Button.BackColor = CConfiguration.Instance.GetColor(CColorID.Background);
      }

      // The bitmap is the button's size less one corner radius on each side, and it is reused for
      // every redraw, so resizing the button later does not resize it.
      _RulerImage = new Bitmap(_Button.Width - 2 * _Button.CornerRadius, _Button.Height - 2 * _Button.CornerRadius);
      _Button.IconImage = _RulerImage;

      _RulerPen = new Pen(CyleNor.Core.Configuration.CConfiguration.Instance.GetColor(CColorID.ForeHighlight), 3.0f);

      if (p_ObservedPlotter != null)
      {
        // Applying the current zoom before subscribing gives the label a first value, whatever
        // that zoom is.
        _ZoomFactor = p_ObservedPlotter.CurrentZoomFactor;
        SetRulerLength();
        p_ObservedPlotter.ZoomFactorChanged += new ZoomFactorChangedHandler(OnZoomFactorChanged);
      }

      // visible only when text is not empty otherwise it must be inivisisble
      _Button.Visible = !string.IsNullOrEmpty(_Text);
    }
    #endregion Constructor
    #region Private methodes
    /// <summary>linie aktualisieren; Größe abhängig von aktuellem Zoomfaktor</summary>
    private void PaintRuler()
    {
      // draw at first
      using (Graphics gRuler = Graphics.FromImage(_RulerImage))
      {
        // clear points
        gRuler.Clear(this._Button.BackColor);
        // draw only if the ruler has a length
        if (_RulerLength > 0)
        {
          // With an image 113 pixels wide and a ruler of 50, the centre is 56 and the half length
          // 25, so the line runs from x 31 to 81 at height _LineH; an odd length loses one pixel
          // to integer division.
          int xCenter = _RulerImage.Width / 2;
          int lineLengthHalf = _RulerLength / 2;

          Point pointStart = new Point(xCenter - lineLengthHalf, _LineH);
          Point pointEnd = new Point(xCenter + lineLengthHalf, _LineH);

          gRuler.DrawLine(_RulerPen, pointStart, pointEnd);
        }
      }
      _Button.IconImage = _RulerImage;
      _Button.Invalidate();
    }
    #endregion Private methodes
    #region Event handler

    internal void OnZoomFactorChanged(double p_ZoomFactor)
    {
      // Exact comparison, so a repeated zoom value causes no recalculation or redraw.
      if (p_ZoomFactor != _ZoomFactor)
      {
        _ZoomFactor = p_ZoomFactor;
        SetRulerLength();
      }
    }

    /// <summary>
    /// The sender passed on is this control, not the inner button.
    /// </summary>
    internal void OnButtonClick(object p_Sender, EventArgs p_Args)
    {
      if (RulerClick != null)
      {
        RulerClick(this, p_Args);
      }
    }

    /// <summary>
    /// Recomputing the label also picks up a changed distance unit, not only a changed language.
    /// </summary>
    internal void HandleLocalizationChanged()
    {
      _Button.Font = CConfiguration.Instance.SystemSettings.RulerFont;

      SetRulerLength();
    }

    /// <summary>
    /// With a zoom of 0.04 and a metric RulerValue of 2, the line is (int)(2 / 0.04) = 50 pixels
    /// wide; a zoom of zero or less clears the label, which hides the button.
    /// </summary>
    private void SetRulerLength()
    {
      // calculate 1 m based on display unit
      if (_ZoomFactor > 0)
      {
        // In the Meter case this value is used as it is; a unit with no case below also keeps it.
        double rulerLength = CScalingHelper.RulerValue(_MaxRulerLength, _ZoomFactor);

        switch (CConfiguration.Instance.UserSettings.UnitDistance)
        {
          case EUnitDistance.Meter:
            _Text = CLocalization.Instance.GetLocalizedRulerValue(rulerLength);
            break;

          // Each non-metre unit divides the zoom by its factor, so RulerValue works in that unit
          // and the label shows that unit's value. It then multiplies by the same factor to bring
          // rulerLength back to the zoom's unit before the pixel length is worked out.
          case EUnitDistance.Centimeter:
            {
              double length = CScalingHelper.RulerValue(_MaxRulerLength, _ZoomFactor / 0.01);
              _Text = CLocalization.Instance.GetLocalizedRulerValue(length);
              rulerLength = length * 0.01;
            }
            break;

          case EUnitDistance.Millimeter:
            {
              double length = CScalingHelper.RulerValue(_MaxRulerLength, _ZoomFactor / 0.001);
              _Text = CLocalization.Instance.GetLocalizedRulerValue(length);
              rulerLength = length * 0.001;
            }
            break;

          case EUnitDistance.Foot:
            {
              double length = CScalingHelper.RulerValue(_MaxRulerLength, _ZoomFactor / 0.3048006096012192);   // US Survey Feet, http://www.ngs.noaa.gov/heightmod_archive/GEOID96/geoid96_readme.pdf
              _Text = CLocalization.Instance.GetLocalizedRulerValue(length);
              rulerLength = length * 0.3048006096012192;  // US Survey Feet, http://www.ngs.noaa.gov/heightmod_archive/GEOID96/geoid96_readme.pdf
            }
            break;

          case EUnitDistance.Inch:
            {
              double length = CScalingHelper.RulerValue(_MaxRulerLength, _ZoomFactor / 0.0254000508001016);  // US Survey Inch, http://www.ngs.noaa.gov/heightmod_archive/GEOID96/geoid96_readme.pdf
              _Text = CLocalization.Instance.GetLocalizedRulerValue(length);
              rulerLength = length * 0.0254000508001016;  // US Survey Inch, http://www.ngs.noaa.gov/heightmod_archive/GEOID96/geoid96_readme.pdf
            }
            break;

          case EUnitDistance.Yard:
            {
              double length = CScalingHelper.RulerValue(_MaxRulerLength, _ZoomFactor / 0.91439966);
              _Text = CLocalization.Instance.GetLocalizedRulerValue(length);
              rulerLength = length * 0.91439966;
            }
            break;
        }

        // calculate new length of graphical representation
        _RulerLength = (int)(rulerLength / _ZoomFactor);
      }
      else
      {
        _Text = string.Empty;
      }

      // The label is set before PaintRuler invalidates the button, so the new text and the new
      // line are repainted together.
      _Button.Text = _Text; // This instructs to show the ruler control label with the expected width
      PaintRuler();

      // make visible when text is not empty otherwise it must be inivisisble
      _Button.Visible = !string.IsNullOrEmpty(_Text);
    }
    #endregion
    #region Attributes

    private const int _MaxRulerLength = 100;
    /// <summary>
    /// Vertical pixel position of the line inside the bitmap.
    /// </summary>
    private const int _LineH = 26;
    public event EventHandler RulerClick;

    private readonly Image _RulerImage;
    private readonly Pen _RulerPen;

    private int _RulerLength;
    private double _ZoomFactor = 1;
    private string _Text = string.Empty;
    #endregion
  }
}
