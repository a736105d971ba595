/*
 * Displays one CMenuItem as a label with an optional symbol drawn at the right edge in OnPaint.
 * SetSymbol picks the symbol from the item's kind: open or close images for menus and option
 * groups, an active marker for the selected option of a group, and a demo marker for demo
 * commands. Setting IsOpen or IsActive, and option-group change events, recompute the symbol and
 * schedule a redraw. OnLocalizationChanged updates some substitutions, syncs certain option groups
 * to user settings, then sets the label text from the localization service. Mouse down darkens the
 * background and mouse up restores it, and a left click raises MenuItemSelected.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
  /// <summary>
  /// Represents a control to display an item inside a menu.
  /// </summary>
  public partial class CCtrlMenuItem : UserControl
  {
    #region Constants
    private const string IconImagePath = @"./images/app/";
    #endregion

    #region Events

    /// <summary>
    /// Occurs when the menu item is selected.
    /// </summary>
    public event EventHandler<EventArgs> MenuItemSelected;

    #endregion

    #region Attributes

    /// <summary>
    /// Set only by the parameterized constructor and stays null with the parameterless one.
    /// </summary>
    private readonly CMenuItem _MenuItem;

    /// <summary>
    /// Decides the symbol, the label font and the background color.
    /// </summary>
    private bool _IsOpen;

    private bool _IsActive;

    /// <summary>
    /// Image painted at the right edge by OnPaint, and null means no symbol is drawn.
    /// </summary>
    private Image _AdditionalSymbol;
    /// <summary>
    /// Symbol images are loaded in the constructor and disposed in Dispose.
    /// </summary>
    private Image _ImgOpen;
    private Image _ImgClose;
    private Image _ImgActiveOption;
    private Image _ImgDemoMode;

    /// <summary>
    /// Normal background color, which OnMouseDown darkens while pressed.
    /// </summary>
    private Color _ItemColor;
    private Color _OpenItemColor;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the menu item associated to this control.
    /// </summary>
    public CMenuItem MenuItem
    {
      get { return _MenuItem; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is open.
    /// </summary>
    /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
    public bool IsOpen
    {
      get { return _IsOpen; }

      set {
        _IsOpen = value;

        // Update symbol
        SetSymbol();

        // An open item uses the active menu font, and a closed one uses the normal menu font.
        _LblMenu.Font =
          _IsOpen ? CConfiguration.Instance.SystemSettings.MenuFontActive : CConfiguration.Instance.SystemSettings.MenuFont;

        // Open items take OpenItemColor, and others take ItemColor.
        BackColor = _IsOpen ? _OpenItemColor : _ItemColor;

        // Schedule redraw
        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is active.
    /// </summary>
    /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
    public bool IsActive
    {
      get
      {
        return _IsActive;
      }
      set
      {
        _IsActive = value;

        // Update symbol
        SetSymbol();

        // Schedule redraw
        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets the color of the item.
    /// </summary>
    /// <value>The color of the item.</value>
    public Color ItemColor
    {
      get { return _ItemColor; }
      set
      {
        _ItemColor = value;
        // Applied at once whether or not the item is open, and a later IsOpen change or mouse up
        // replaces it.
        BackColor = _ItemColor;
      }
    }

    /// <summary>
    /// Gets or sets the color of the open item.
    /// </summary>
    /// <value>The color of the open item.</value>
    public Color OpenItemColor
    {
      get { return _OpenItemColor; }
      // Only stored here and takes effect on the next IsOpen set or mouse up.
      set { _OpenItemColor = value; }
    }

    public Font ItemFont
    {
      // Write-only, and a later IsOpen set or OnLocalizationChanged overwrites the font.
      set { _LblMenu.Font = value; }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="CCtrlMenuItem"/> class.
    /// </summary>
    public CCtrlMenuItem()
    {
      InitializeComponent();

      // Configuration is not available in design mode
      if(CConfiguration.Instance != null)
      {
        // The same configured menu font that the other constructor applies.
        _LblMenu.Font = CConfiguration.Instance.SystemSettings.MenuFont;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CCtrlMenuItem"/> class.
    /// </summary>
    /// <param name="p_MenuItem">The menu item.</param>
    public CCtrlMenuItem(CMenuItem p_MenuItem)
    {
      InitializeComponent();

      _MenuItem = p_MenuItem;

      // Register the event handler if the item is an option
      CMenuOption menuOption = _MenuItem as CMenuOption;
      // Options listen to their own group so the active marker follows the group's selection, and
      // Dispose removes this subscription.
      if(menuOption != null)
        menuOption.OptionGroup.MenuOptionChanged += OnOptionChanged;

      //Set the displayed text
      OnLocalizationChanged();

      // Load symbols
      _ImgOpen = CImageLoader.Load(Path.Combine(IconImagePath, "open.png"));
      _ImgClose = CImageLoader.Load(Path.Combine(IconImagePath, "close.png"));
      // Loaded per control, and this control disposes them in Dispose.
      _ImgActiveOption = CImageLoader.Load(Path.Combine(IconImagePath, "active.png"));
      _ImgDemoMode = CImageLoader.Load(Path.Combine(IconImagePath, "demo.png"));

      // Disabled items are drawn gray, and OnMouseDown gives them no press feedback.
      if(!_MenuItem.Enabled)
      {
        ForeColor = Color.Gray;
      }

      if(CConfiguration.Instance != null)
      {
        // The font is not available at design time
        _LblMenu.Font = CConfiguration.Instance.SystemSettings.MenuFont;
      }

      // Set symbol
      SetSymbol();
    }

    private void SetSymbol()
    {
      // Menus and option groups show the close image while open and the open image while closed.
      if(_MenuItem is CMenu || _MenuItem is CMenuOptionGroup)
      {
        Image symbol = _IsOpen ? _ImgClose : _ImgOpen;
        _AdditionalSymbol = symbol;
      }
      else if(_MenuItem is CMenuOption)
      {
        CMenuOption option = (CMenuOption)_MenuItem;
        // An option shows the active marker only if it is its group's ActiveOption, and otherwise
        // it clears the symbol.
        _AdditionalSymbol = option.OptionGroup.ActiveOption == option ? _ImgActiveOption : null;
      }
      else if(_MenuItem is CMenuCommand)
      {
        CMenuCommand command = (CMenuCommand)_MenuItem;
        // The demo marker is set only for demo commands, and a non-demo command leaves the symbol
        // unchanged.
        if(command.DemoMode)
        {
          Image symbol = _ImgDemoMode;
          _AdditionalSymbol = symbol;
        }
      }
    }

    protected override void OnPaint(PaintEventArgs p_E)
    {
      base.OnPaint(p_E);

      if(_AdditionalSymbol != null)
      {
        // Right-aligned inside the right margin and roughly centered vertically: with Width 193,
        // Height 52, margins of 3 and a 24×24 image it is drawn at x = 193-3-24 = 166 and y =
        // (52-24)/2-3 = 11.
        p_E.Graphics.DrawImage(_AdditionalSymbol,
                               Width - Margin.Right - _AdditionalSymbol.Width,
                               (Height - _AdditionalSymbol.Height) / 2 - Margin.Bottom,
                               _AdditionalSymbol.Width,
                               _AdditionalSymbol.Height);
      }
    }

    #region events/overrides

    /// <summary>
    /// Handles the Click event.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    /// <param name="p_EventArgs">The instance containing the event data.</param>
    private void OnClick(object p_Sender, EventArgs p_EventArgs)
    {
      // Handled only as a mouse click, because the event args are cast to MouseEventArgs.
      MouseEventArgs t_MouseEventArgs = (MouseEventArgs) p_EventArgs;

      // Only left clicks with at least one listener go further.
      if(t_MouseEventArgs.Button == MouseButtons.Left && MenuItemSelected != null)
      {
        // Before the welcome-text menu opens, each child line i gets user free text i through the
        // "%1" key, or the default key line{i+1} when that text is empty. For example, an empty
        // first entry gives line1. FreeText needs at least as many entries as there are children.
        if(_MenuItem.Text.Equals("menu.settings.welcome_text"))
        {
          for(int i = 0; i<((CMenu) _MenuItem).MenuItems.Count; i++)
          {
            string freetext =
              CConfiguration.Instance.UserSettings.FreeText[i];
            if(String.IsNullOrEmpty(freetext))
            {
              ((CMenu) _MenuItem).MenuItems[i].Text =
                string.Format("menu.settings.welcome_text.line{0}", i+1);
            }
            else
            {
              ((CMenu) _MenuItem).MenuItems[i].Text = "%1";
              ((CMenu) _MenuItem).MenuItems[i].Substitutions =
                new[] { freetext };
            }
          }
        }
        // Raised with this control as sender, so listeners can reach MenuItem.
        MenuItemSelected(this, p_EventArgs);
      }
    }

    /// <summary>
    /// Handles the MouseDown event.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    /// <param name="p_EventArgs">The instance containing the event data.</param>
    private void OnMouseDown(object p_Sender, MouseEventArgs p_EventArgs)
    {
      // Press feedback always darkens ItemColor, even for an open item, and OnMouseUp then
      // restores the open color.
      if(_MenuItem.Enabled)
      {
        Color color = ControlPaint.Dark(_ItemColor);
        BackColor = color;
      }
    }

    /// <summary>
    /// Handles the MouseUp event.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    /// <param name="p_EventArgs">The instance containing the event data.</param>
    private void OnMouseUp(object p_Sender, MouseEventArgs p_EventArgs)
    {
      // Restores the color that matches the current open state.
      BackColor = _IsOpen ? _OpenItemColor : _ItemColor;
    }

    /// <summary>
    /// Called when localization changed.
    /// </summary>
    public void OnLocalizationChanged()
    {
      // The horizon labels show 90° and 0° formatted in the current angle unit, which needs the
      // item to have at least one substitution slot.
      if(_MenuItem.Text == "menu.settings.units.horizon.90")
      {
        _MenuItem.Substitutions[0] = CLocalization.Instance.Units.GetFormattedValue(
            Math.PI/2,
            EResultValueType.eAngle);
      }
      if(_MenuItem.Text == "menu.settings.units.horizon.0")
      {
        _MenuItem.Substitutions[0] = CLocalization.Instance.Units.GetFormattedValue(
            0,
            EResultValueType.eAngle);
      }
      // These option groups take the user setting's enum value as an index into Options, so the
      // enum order must match the option order.
      if(_MenuItem.Text == "menu.settings.units.decimal_separator")
      {
        CMenuOptionGroup menuOptionGroup = (CMenuOptionGroup) _MenuItem;
        menuOptionGroup.ActiveOption =
          menuOptionGroup.Options[(int) CConfiguration.Instance.UserSettings.DecimalSeparator];
      }
      if(_MenuItem.Text == "menu.settings.importexport.list_separator")
      {
        CMenuOptionGroup menuOptionGroup = (CMenuOptionGroup) _MenuItem;
        menuOptionGroup.ActiveOption =
          menuOptionGroup.Options[(int) CConfiguration.Instance.UserSettings.ImpExpSeparator];
      }
      if(_MenuItem.Text == "menu.settings.units.horizon")
      {
        CMenuOptionGroup menuOptionGroup = (CMenuOptionGroup) _MenuItem;
        menuOptionGroup.ActiveOption =
          menuOptionGroup.Options[(int) CConfiguration.Instance.UserSettings.Horizon];
      }
      if(_MenuItem.Text == "menu.settings.units.slope")
      {
        CMenuOptionGroup menuOptionGroup = (CMenuOptionGroup) _MenuItem;
        menuOptionGroup.ActiveOption =
          menuOptionGroup.Options[(int) CConfiguration.Instance.UserSettings.UnitSlope];
      }

      // Resets to the normal menu font even when the item is open.
      _LblMenu.Font = CConfiguration.Instance.SystemSettings.MenuFont;
      // Text is resolved last so it uses the substitutions updated above.
      _LblMenu.Text = CLocalization.Instance.GetLocalizedText(_MenuItem.Text, _MenuItem.Substitutions);
    }

    /// <summary>
    /// Called when option in the parent group is changed.
    /// </summary>
    /// <param name="p_Sender">The sender.</param>
    private void OnOptionChanged(object p_Sender)
    {
      // Check if Invoke is needed
      if(InvokeRequired)
      {
        // Re-invoked on the UI thread, and the return stops the handler from also running on the
        // calling thread.
        Invoke(new MenuOptionChangedHandler(OnOptionChanged), p_Sender);
        return;
      }

      // It is an option, check its parent group
      CMenuOption menuOption = _MenuItem as CMenuOption;
      // All options of a group are notified, and each one updates only if the change came from its
      // own group.
      if(menuOption != null && menuOption.OptionGroup == p_Sender)
      {
        SetSymbol();

        // Schedule redraw
        Invalidate();
      }
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="p_Disposing">
    /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool p_Disposing)
    {
      // The option group holds a reference to this handler, so unsubscribing stops it from calling
      // into a disposed control.
      if(p_Disposing)
      {
        if (components != null)
        {
          components.Dispose();
          components = null;
        }

        // Unregister the event handler if the item is an option
        CMenuOption menuOption = _MenuItem as CMenuOption;
        if (menuOption != null)
          menuOption.OptionGroup.MenuOptionChanged -= OnOptionChanged;
        
        // Releases the symbol images the constructor loaded, and nulls each one so a second
        // Dispose skips it.
        if (_ImgActiveOption != null)
        {
            _ImgActiveOption.Dispose();
            _ImgActiveOption = null;
        }
    
        if (_ImgClose != null)
        {
            _ImgClose.Dispose();
            _ImgClose = null;
        }
    
        if (_ImgDemoMode != null)
        {
            _ImgDemoMode.Dispose();
            _ImgDemoMode = null;
        }
    
        if (_ImgOpen != null)
        {
            _ImgOpen.Dispose();
            _ImgOpen = null;
        }
      }
      base.Dispose(p_Disposing);
    }

    #endregion
  }
}
