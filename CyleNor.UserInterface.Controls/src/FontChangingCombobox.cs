/*
 * A drop-down list that switches to the configured setup panel font each time it paints. It keeps
 * its current font when no configuration or font is set.
 */
using System.Windows.Forms;
using System.Drawing;

using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    public class FontChangingCombobox: ComboBox
    {
        protected override void OnPaint(PaintEventArgs p_EventArgs)
        {
            // Exceptions from the font change or from painting are swallowed here.
            try
            {
                if (CConfiguration.Instance != null && CConfiguration.Instance.SystemSettings.SetupPanelFont != null)
                {
                    this.Font = CConfiguration.Instance.SystemSettings.SetupPanelFont;
                }

                base.OnPaint(p_EventArgs);
            }
            catch
            {
                // DO NOTHING.
            }    
        }
    }
}
