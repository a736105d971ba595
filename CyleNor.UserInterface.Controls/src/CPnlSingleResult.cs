/*
 * Shows one result string in large text beside an icon, arranged right to left by the designer's
 * flow panel, and holds a result-type value for callers. The constructor swaps the designer's
 * label font for the configured system font family.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using System.Windows.Forms;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlSingleResult : UserControl
    {
        private EResultValueType  _ResultType;

        public CPnlSingleResult()
        {
            InitializeComponent();
            
            // This must follow InitializeComponent, which sets its own label font and would
            // otherwise overwrite this one; the 26.25-point size is kept.
            _LblResult.Font = new System.Drawing.Font(
                CConfiguration.Instance.SystemSettings.FontFamily, 
                26.25F, 
                System.Drawing.FontStyle.Regular, 
                System.Drawing.GraphicsUnit.Point, 
                ((byte)(0)));
        }
      
        public string ResultText
        {
            get { return _LblResult.Text; }
            // The label auto-sizes, so longer text widens it inside the flow panel.
            set { _LblResult.Text = value; }
        }

        public System.Drawing.Image Icon
        {
            get { return _ImgIcon.Image; }
            set { _ImgIcon.Image = value; }
        }

        public EResultValueType ResultType
        {
            get { return _ResultType; }
            set { _ResultType = value; }
        }
    }
}
