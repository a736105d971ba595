using System;
using System.Windows.Forms;
using System.Drawing;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.View
{
    //*********************************************************
    /// <summary>
    /// panel for presenting a popup dialogue showing a photo.
    ///
    /// The caption is passed to the constructor as well as
    /// the image to display
    /// </summary>
    //*********************************************************
    public class CPnlPopupFotoViewer : CPnlPopUp
    {
        #region Attributes

        private Image _Image;

        #endregion

        #region Constructors

        //*********************************************************
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_Caption">caption of the popup dialogue</param>
        /// <param name="p_Image">image to display</param>
        //*********************************************************
        public CPnlPopupFotoViewer(string p_Caption, Image p_Image)
            : base(p_Caption, null)
        {
            this._Image = p_Image;

            InitPanel();
        }

        #endregion

        #region Methods

        public void OnClose(object p_Sender, EventArgs p_E)
        {
            ((CFrmPopUp)Parent).CloseAndSignal(Result);
        }

        //*********************************************************
        /// <summary>
        /// terminates the popup by closing it
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_Args"></param>
        //*********************************************************
        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            OnClose(p_Sender, p_Args);
        }

        //*********************************************************
        /// <summary>
        /// initialize the panel
        /// </summary>
        //*********************************************************
        private void InitPanel()
        {
            ImgPopUpSymbol = CImageLoader.Load("./images/popup/advice.png");

            int offset = 0;
            if (CConfiguration.Instance != null)
            {
                offset = CConfiguration.Instance.Platform.PanelOffset;
            }

            CPnlFotoViewer newPnl = new CPnlFotoViewer(OnClose, _Image);

            // insert custom panel
            CustomPanel.Controls.Add(newPnl);

            // adjust panel sizes
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;
            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;
            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;
            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + offset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + offset;

            ClientPanel.Click += OnClose;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CPnlPopUpFotoViewer
            // 
            this.Name = "CPnlPopUpFotoViewer";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
