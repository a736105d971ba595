/*
 * Shows a menu tree as a popup list and returns the chosen command. The constructor measures each
 * top-level item and the menu title with the configured fonts to set the width, and sizes the
 * height from the longest menu. It then places a CPnlMenu alone in the client panel.
 * SetCommandMenuCallback walks the tree so each command at any depth calls OnItemSelected.
 * OnItemSelected wraps the menu and command in a CMessageResultList and closes the parent
 * CFrmPopUp. Dispose releases the menu panel after the base class.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Summary description for PnlPopUpList.
    /// </summary>
    public class CPnlPopUpList : CPnlPopUp  
    {
	#region Private Fields

        private CPnlMenu _PnlMenu;
        private Font _ItemFont;
        private Font _TitleFont;
        /// <summary>
        /// Defaults used when no configuration exists; otherwise the constructor replaces both.
        /// </summary>
        private int _MenuItemWidth = 180;
        private int _MenuItemHeight = 40;

	#endregion

        #region Constructors

        public CPnlPopUpList(string p_Caption, CMenu p_Menu)
            : base(p_Caption, null)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                CConfiguration configuration = CConfiguration.Instance;
                _ItemFont = configuration.SystemSettings.ListItemFont;
                _TitleFont = configuration.SystemSettings.ListTitleFont;
                int itemWdith = 0;
                panelOffset = configuration.Platform.PanelOffset;

                CTextUtility textUtility = CLocalization.Instance.TextUtility;
                // Only direct children are measured here; items inside nested menus are not.
                foreach (CMenuItem item in p_Menu.MenuItems)
                {
                    itemWdith = Math.Max(itemWdith, textUtility.GetLocalizedTextWidth(item.Text, _ItemFont));
                }
                itemWdith = Math.Max(itemWdith, textUtility.GetLocalizedTextWidth(p_Menu.Text, _TitleFont));

                _MenuItemHeight = configuration.Platform.GetScaledDimension(configuration.SystemSettings.ListItemHeight);
                // Widest text plus 10 percent plus 80 pixels, e.g. 200 becomes 220 + 80 = 300.
                _MenuItemWidth = (int)(itemWdith * 1.1) + 80;
            }

            _PnlMenu = new CPnlMenu();
            _PnlMenu.ItemFont = _ItemFont;
            _PnlMenu.TitleFont = _TitleFont;
            // One row more than the longest menu, e.g. 5 items at 40 pixels gives 240.
            _PnlMenu.Height = (p_Menu.GetMaxMenuLenght() + 1) * _MenuItemHeight;
            _PnlMenu.Width = _MenuItemWidth + 1; // A pixel for the border
            _PnlMenu.Menu = p_Menu;

            SetCommandMenuCallback(p_Menu);

            // Anything the base placed in the client panel is removed so the menu fills it alone.
            ClientPanel.Controls.Clear();
            ClientPanel.Controls.Add(_PnlMenu);
            ClientPanel.Width = _PnlMenu.Width;
            ClientPanel.Height = _PnlMenu.Height;

            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
        }

        #endregion
        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            ((CFrmPopUp)ParentForm).CloseAndSignal(null);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Recurses into submenus. Items that are neither commands nor menus keep their existing
        /// callbacks.
        /// </summary>
        private void SetCommandMenuCallback(CMenu p_Menu)
        {
            foreach (CMenuItem item in p_Menu.MenuItems)
            {
                if (item is CMenuCommand)
                {
                    (item as CMenuCommand).Callback = new SimpleCommandDelegate(OnItemSelected);
                }

                else if (item is CMenu)
                {
                    SetCommandMenuCallback(item as CMenu);
                }
            }
        }

        private void OnItemSelected(object p_Sender)
        {
            // The sender must be the menu item control of a CMenuCommand, as wired in
            // SetCommandMenuCallback.
            CMenuCommand command = (CMenuCommand)((CCtrlMenuItem)p_Sender).MenuItem;
            Result = new CMessageResultList(_PnlMenu.Menu, command);

            ((CFrmPopUp)Parent).CloseAndSignal(Result);
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool p_Disposing)
        {
            base.Dispose(p_Disposing);
            // Skipped when the panel is already disposing. The field is cleared, so a second
            // Dispose call does nothing here.
            if (_PnlMenu != null && !_PnlMenu.Disposing)
            {
                _PnlMenu.Dispose();
                _PnlMenu = null;
            }
        }

        #endregion

    }
}
