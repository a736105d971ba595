/*
 * Shows a nested menu as side-by-side columns, one per depth level, each column a top-down flow
 * panel inside `_TableList`. Setting `Menu` sizes the level array, builds the empty columns and
 * fills column 1 with the root's items. Tapping an item either opens its children in the next
 * column, runs a command, or sets an option. `_Menu` is the shared state: slot `level - 1` holds
 * the item whose children fill column `level`, and every handler reads and rewrites it through
 * `ProcessMenu`. Configuration must exist before `Menu` is set, because item colours and column
 * backgrounds are read from it without a null check.
 */
namespace CyleNor.UserInterface.View
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Drawing;
  using System.Globalization;
  using System.Threading;
  using System.Windows.Forms;
  using CyleNor.Core.Configuration;
  using CyleNor.Core.Imaging;
  using CyleNor.Core.Localization;
  using CyleNor.Core.Messaging;
  using CyleNor.UserInterface.Common;
  using CyleNor.UserInterface.Controls;

  public partial class CPnlMenu : UserControl
  {
    #region Private constants
    private const int _MarginTop = 1;
    private const int _MarginBottom = 0;
    private const int _MarginLeft = 4;
    private const int _MarginRight = 0;
    #endregion Private constants

    #region Private fields
    /// <summary>
    /// Number of columns: the menu depth minus one, fixed when `Menu` is set and 0 before that,
    /// which turns the resize, collapse and localization loops into no-ops.
    /// </summary>
    private int _MenuCount;
    /// <summary>
    /// Slot `level - 1` holds the item shown in column `level`, or null for an empty column; slot 0
    /// is always the root `CMenu`.
    /// </summary>
    private CMenuItem[] _Menu;
    /// <summary>
    /// Longest item list in the whole tree; every column splits its height into this many rows, so
    /// all rows line up across columns.
    /// </summary>
    private int _MenuLength;
    private Font _ItemFont;
    private Font _TitleFont;
    private Label _TitleLabel;
    private readonly SimpleCommandDelegate _CloseCallback;
    #endregion Private fields

    #region public properties
    public CMenu Menu
    {
      // The root sits in slot 0, so casting it back to `CMenu` returns what was assigned; null
      // until a menu has been set.
      get { return _Menu != null ?(CMenu)_Menu[ 0 ] : null; }
      // Rebuilds the panel from scratch; set `TitleFont` first, because the title label reads it
      // here.
      set { InitMenu( value ); }
    }

    public Font ItemFont
    {
      get { return _ItemFont; }
      set { _ItemFont = value; }
    }

    public Font TitleFont
    {
      get { return _TitleFont; }
      set { _TitleFont = value; }
    }
    #endregion

    #region Public constructors
    public CPnlMenu(  ): this( null )
    {
    }

    public CPnlMenu( Font p_ItemFont ): this( p_ItemFont, null )
    {
    }

    /// <summary>
    /// The callback is run with this panel after any enabled command is tapped, so the owner can
    /// close the popup.
    /// </summary>
    public CPnlMenu( Font p_ItemFont, SimpleCommandDelegate p_CloseCallback )
    {
      InitializeComponent(  );

      // Overrides the designer value so the gradient strip runs along the left column's edge.
      _PnlLine.Vertical = true;
      _CloseCallback = p_CloseCallback;
      _Symbol.Image = CImageLoader.Load( "./images/popup/list.png" );

      // Without configuration the designer's default colours stay on the left strip.
      if ( CConfiguration.Instance != null )
      {
        _PnlLeft.BackColor = CConfiguration.Instance.GetColor( CColorID.POPUP_POSITION );
        _PnlLine.Color1 = CConfiguration.Instance.GetColor( CColorID.POPUP_LINE_COLOR_1 );
        _PnlLine.Color2 = CConfiguration.Instance.GetColor( CColorID.POPUP_LINE_COLOR_2 );
      }

      _ItemFont = p_ItemFont;

      this.Resize += this.OnResize;
    }
    #endregion

    #region Public methods
    public void CollapseAll(  )
    {
      // Works from the deepest column up, clearing the open highlight in each and emptying every
      // column but the first, so only the root list stays visible.
      for ( int i = _MenuCount; i > 0; i-- )
      {
        FlowLayoutPanel flowPanel = this.GetFlowPanel( i );

        if ( flowPanel != null )
        {
          foreach ( Control ctrl in flowPanel.Controls )
          {
            CCtrlMenuItem itemCtrl = ctrl as CCtrlMenuItem;

            if ( itemCtrl != null )
            {
              itemCtrl.IsOpen = false;
            }
          }
        }

        if ( i > 1 )
        {
          this.ProcessMenu( null, i );
        }
      }
    }
    #endregion

    #region Private methods
    private FlowLayoutPanel GetFlowPanel( int p_Level )
    {
      // Column names are 1-based and built with the invariant culture so they match the names
      // given in `BuildMenuPanels`.
      string name = "_MenuLevel" + p_Level.ToString( CultureInfo.InvariantCulture );

      return ( FlowLayoutPanel )_TableList.Controls[ name ];
    }

    private void SetItemCtrlProperties( CCtrlMenuItem p_Ctrl, Size p_CtrlSize )
    {
      p_Ctrl.ItemColor = CConfiguration.Instance.GetColor( CColorID.Selection_Background );
      p_Ctrl.OpenItemColor = CConfiguration.Instance.GetColor( CColorID.Selection_Active );
      p_Ctrl.Size = p_CtrlSize;
      // The 1-pixel top margin is why callers pass a height one less than the row pitch.
      p_Ctrl.Margin = new Padding( _MarginLeft, _MarginTop, _MarginRight, _MarginBottom );
    }

    private void OnResize( object p_Sender, EventArgs p_EventArgs )
    {
      for ( int i = _MenuCount; i > 0; i-- )
      {
        FlowLayoutPanel flowPanel = this.GetFlowPanel( i );

        if ( flowPanel != null )
        {
          var rect = flowPanel.ClientRectangle;
          // Same row pitch as in `ProcessMenu`; for example a 378-pixel column with `_MenuLength`
          // 9 gives 42, so each item becomes 41 high and the column width minus 4 wide.
          int indentationHeight = rect.Height / _MenuLength;
          Size ctrlSize = new Size( flowPanel.ClientRectangle.Width - _MarginLeft, indentationHeight - 1 );
          foreach ( Control ctrl in flowPanel.Controls )
          {
            CCtrlMenuItem itemCtrl = ctrl as CCtrlMenuItem;

            if ( itemCtrl != null )
            {
              itemCtrl.Size = ctrlSize;
            }
          }
        }
      }
    }

    private void ProcessMenu( CMenuItem p_Menu, int p_Level )
    {
      // Recording the item first keeps `_Menu` in step with what the column shows; passing null
      // marks the column empty.
      _Menu[ p_Level - 1 ] = p_Menu;

      FlowLayoutPanel flowPanel = this.GetFlowPanel( p_Level );
      var rect = flowPanel.ClientRectangle;

      int indentationHeight = rect.Height / _MenuLength;

      // Layout is suspended so the disposal and the adding of many items cause a single relayout
      // at `ResumeLayout`.
      flowPanel.SuspendLayout(  );

      for ( int c = flowPanel.Controls.Count - 1; c >= 0; c-- )
      {
        flowPanel.Controls[ c ].Dispose(  );
      }

      Size ctrlSize = new Size( flowPanel.ClientRectangle.Width - _MarginLeft, indentationHeight - 1 );
      flowPanel.Controls.Clear(  );

      if ( p_Menu != null )
      {


        // A submenu lists its own items, each wired by type: commands run, option groups and
        // subgroups open a further column, submenus open the next level.
        if ( p_Menu is CMenu )
        {
          foreach ( CMenuItem item in ( ( CMenu )p_Menu ).MenuItems )
          {
            CCtrlMenuItem itemCtrl = new CCtrlMenuItem( item );
            this.SetItemCtrlProperties( itemCtrl, ctrlSize );

            flowPanel.Controls.Add( itemCtrl );

            if ( item is CMenuCommand )
            {
              itemCtrl.MenuItemSelected += this.OnMenuCommandClicked;
            }
            else if ( item is CMenuOptionGroup )
            {
              itemCtrl.MenuItemSelected += this.OnMenuOptionGroupClicked;
            }
            else if ( item is CMenuOptionSubgroup )
            {
              itemCtrl.MenuItemSelected += this.OnMenuOptionGroupClicked;
            }
            else if ( item is CMenu )
            {
              itemCtrl.MenuItemSelected += this.OnMenuWithSubmenuClicked;
            }
          }
        }
        else if ( p_Menu is CMenuOptionGroup )
        {
          // An option group shows its subgroups first, which open yet another column, then its
          // plain options, which set the active choice.
          foreach ( CMenuOptionSubgroup subgroupItem in ( ( CMenuOptionGroup )p_Menu ).Subgroups )
          {
            CCtrlMenuItem itemCtrl = new CCtrlMenuItem( subgroupItem );
            this.SetItemCtrlProperties( itemCtrl, ctrlSize );

            flowPanel.Controls.Add( itemCtrl );
            itemCtrl.MenuItemSelected += this.OnMenuOptionGroupClicked;
          }

          foreach ( CMenuOption optionItem in ( ( CMenuOptionGroup )p_Menu ).Options )
          {
            CCtrlMenuItem itemCtrl = new CCtrlMenuItem( optionItem );
            this.SetItemCtrlProperties( itemCtrl, ctrlSize );

            flowPanel.Controls.Add( itemCtrl );
            itemCtrl.MenuItemSelected += this.OnMenuOptionClicked;
          }
        }
        else if ( p_Menu is CMenuOptionSubgroup )
        {
          foreach ( CMenuOption optionItem in ( ( CMenuOptionSubgroup )p_Menu ).Options )
          {
            CCtrlMenuItem itemCtrl = new CCtrlMenuItem( optionItem );
            this.SetItemCtrlProperties( itemCtrl, ctrlSize );

            flowPanel.Controls.Add( itemCtrl );
            itemCtrl.MenuItemSelected += this.OnMenuOptionClicked;
          }
        }
      }

      flowPanel.ResumeLayout(  );
    }

    private void BuildMenuPanels(  )
    {
      // Each missing level is added as a new column in the single row, so the table grows
      // sideways.
      _TableList.GrowStyle = TableLayoutPanelGrowStyle.AddColumns;
      _TableList.RowStyles[ 0 ].SizeType = SizeType.Percent;
      _TableList.RowStyles[ 0 ].Height = 100;

      for ( int i = 0; i < _MenuCount; i++ )
      {
        string name = "_MenuLevel" + ( i + 1 ).ToString( CultureInfo.InvariantCulture );

        // Only missing columns are created, so a level that already exists keeps its panel.
        if ( _TableList.Controls.Find( name, false ).Length == 0 )
        {

          FlowLayoutPanel flowPanel = new FlowLayoutPanel(  );
          flowPanel.Name = name;
          flowPanel.Margin = new Padding( 0 );
          flowPanel.Dock = DockStyle.Fill;
          flowPanel.FlowDirection = FlowDirection.TopDown;
          // The colour enum is offset by the level index, giving each column its own background.
          flowPanel.BackColor = CConfiguration.Instance.GetColor( CColorID.MenuBackground0 + i );

          _TableList.Controls.Add( flowPanel, i, 0 );

          if ( i < _TableList.ColumnStyles.Count )
          {
            _TableList.ColumnStyles[ i ].SizeType = SizeType.Percent;
            // Integer division: with 3 columns each gets 33 percent, and the layout spreads the
            // remainder.
            _TableList.ColumnStyles[ i ].Width = 100 / _MenuCount;
          }
          else
          {
            _TableList.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100 / _MenuCount ) );
          }
        }
      }
    }

    private void InitMenu( CMenu p_Menu )
    {
      for ( int i = _MenuCount; i > 0; i-- )
      {
        FlowLayoutPanel oldPanel = this.GetFlowPanel( i );

        if ( oldPanel != null )
        {
          oldPanel.Dispose(  );
        }
      }

      if ( _TitleLabel != null )
      {
        _TitleLabel.Dispose(  );
        _TitleLabel = null;
      }

      // `GetDepth(0)` counts one level more than the number of columns that hold a list, hence the
      // minus one.
      _MenuCount = p_Menu.GetDepth( 0 ) - 1;
      _Menu = new CMenuItem[ _MenuCount ];
      _Menu[ 0 ] = p_Menu;
      _MenuLength = ( ( CMenu )_Menu[ 0 ] ).GetMaxMenuLenght();
      
      if ( string.IsNullOrEmpty( p_Menu.Text ) )
      {
        // A menu without text collapses the title row to zero height instead of showing an empty
        // label.
        _TableRight.RowStyles[ 0 ].Height = 0;
      }
      else
      {
        _TableRight.RowStyles[ 0 ].Height = CConfiguration.Instance.SystemSettings.ListItemHeight;

        Label lbl;
        _TableRight.Controls.Add(
          lbl = new Label
                  {
                    Font = _TitleFont,
                    Text = CLocalization.Instance.GetLocalizedText( p_Menu.Text )
                  }, 0, 0 );
        
        lbl.Top = 0;
        lbl.Left = 0;
        lbl.AutoSize = false;
        lbl.Dock = DockStyle.Fill;
        _TitleLabel = lbl;
      }

      this.BuildMenuPanels(  );
      // Only the root column is filled; deeper columns stay empty until an item is tapped.
      this.ProcessMenu( _Menu[ 0 ], 1 );
    }

    /// <summary>
    /// Depth-first search through nested controls, matching by reference to the menu item, so it
    /// finds the button wherever its column sits.
    /// </summary>
    private CCtrlMenuItem FindMenuButton( Control.ControlCollection p_Ctrls, CMenuItem p_MenuItem )
    {
      if ( p_Ctrls != null )
      {
        foreach ( Control ctrl in p_Ctrls )
        {
          if ( ctrl is CCtrlMenuItem )
          {
            if ( ( ( CCtrlMenuItem )ctrl ).MenuItem == p_MenuItem )
            {
              return ( CCtrlMenuItem )ctrl;
            }
          }
          else
          {
            CCtrlMenuItem matching = this.FindMenuButton( ctrl.Controls, p_MenuItem );

            if ( matching != null )
            {
              return matching;
            }
          }
        }
      }

      return null;
    }
    #endregion

    #region Event delegates
    private void OnMenuWithSubmenuClicked( object p_Sender, EventArgs p_EventArgs )
    {
      CCtrlMenuItem itemCtrl = ( CCtrlMenuItem )p_Sender;
      CMenuItem item = itemCtrl.MenuItem;

      if ( item.Enabled )
      {
        Control parent = itemCtrl.Parent;
        // Column index is 0-based, so this is the 1-based level of the tapped item's column, and
        // `_Menu[level]` is what its right-hand neighbour shows.
        int level = _TableList.GetColumn( parent ) + 1;

        CMenuItem openItem = _Menu[ level ];
        if ( openItem != null )
        {
          CCtrlMenuItem openController = this.FindMenuButton( this.Controls, openItem );

          // Everything right of the tapped column is emptied, deepest first, and the old button
          // loses its open highlight.
          for ( int i = _MenuCount; i > level; i-- )
          {
            this.ProcessMenu( null, i );
          }

          openController.IsOpen = false;
        }

        // Tapping the already open item only closes it; tapping another one opens its children in
        // the next column and marks it open.
        if ( openItem == null || openItem != item )
        {
          this.ProcessMenu( item, level + 1 );

          itemCtrl.IsOpen = true;
        }
      }
    }

    private void OnMenuCommandClicked( object p_Sender, EventArgs p_E )
    {
      CCtrlMenuItem itemCtrl = ( CCtrlMenuItem )p_Sender;
      CMenuItem item = itemCtrl.MenuItem;

      if ( item.Enabled )
      {
        CMenuCommand cmd = ( CMenuCommand )item;

        if ( cmd.Callback != null )
        {
          // With a queue the callback runs as a queued work item named "Menu Command" and gets the
          // tapped control as its state; otherwise it runs at once on the UI thread.
          if ( cmd.WorkItemQueue != null )
          {
            WaitCallback call = new WaitCallback( cmd.Callback.Invoke );
            cmd.WorkItemQueue.QueueWorkItem( "Menu Command", call, p_Sender );
          }
          else
          {
            // Any exception from the direct call is caught and dropped, so the close callback
            // below still runs.
            try
            {
              cmd.Callback( p_Sender );
            }
            catch
            {
            }
          }

        }

        // Runs for every enabled command, even one with no callback, so a tap on a command always
        // closes the popup when a close callback was given.
        if ( _CloseCallback != null )
        {
          _CloseCallback( this );
        }
      }
    }

    private void OnMenuOptionGroupClicked( object p_Sender, EventArgs p_EventArgs )
    {
      CCtrlMenuItem itemCtrl = ( CCtrlMenuItem )p_Sender;
      CMenuItem item = itemCtrl.MenuItem;

      if ( item.Enabled )
      {
        Control parent = itemCtrl.Parent;
        int level = _TableList.GetColumn( parent ) + 1;

        // Same open-or-toggle steps as for submenus, so a group or subgroup fills the next column
        // with its contents.
        CMenuItem openItem = _Menu[ level ];
        if ( openItem != null )
        {
          CCtrlMenuItem openController = this.FindMenuButton( this.Controls, openItem );

          for ( int i = _MenuCount; i > level; i-- )
          {
            this.ProcessMenu( null, i );
          }

          openController.IsOpen = false;
        }

        if ( openItem == null || openItem != item )
        {
          this.ProcessMenu( item, level + 1 );

          itemCtrl.IsOpen = true;
        }
      }
    }

    private void OnMenuOptionClicked( object p_Sender, EventArgs p_EventArgs )
    {
      CCtrlMenuItem itemCtrl = ( CCtrlMenuItem )p_Sender;
      CMenuItem item = itemCtrl.MenuItem;

      if ( item.Enabled )
      {
        CMenuOption option = ( CMenuOption )item;
        // The choice is stored on the option's own group; no column is rebuilt and the popup stays
        // open.
        option.OptionGroup.ActiveOption = option;
      }
    }
    #endregion

    #region Public event delegates
    public void OnLocalizationChanged(  )
    {
      // Refreshes the item texts in every column; it must follow the setting of `Menu`, since it
      // reads each column panel without a null check.
      for ( int i = 1; i <= _MenuCount; i++ )
      {
        FlowLayoutPanel flowPanel = this.GetFlowPanel( i );

        foreach ( Control ctrl in flowPanel.Controls )
        {
          CCtrlMenuItem itemCtrl = ctrl as CCtrlMenuItem;

          if ( itemCtrl != null )
          {
            itemCtrl.OnLocalizationChanged(  );
          }
        }
      }

      if ( _TitleLabel != null && _Menu != null )
      {
        _TitleLabel.Text = CLocalization.Instance.GetLocalizedText( _Menu[ 0 ].Text );
      }
    }
    #endregion Public event delegates
  }
}
