namespace CyleNor.Core.Localization
{
    public class CPopupItem
    {
        private string _Title;
        private string _Explication;
        private int _Buttons;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get { return _Title; } set { _Title = value; } }

        /// <summary>
        /// Gets or sets the explication.
        /// </summary>
        /// <value>The explication.</value>
        public string Explication { get { return _Explication; } set { _Explication = value; } }

        /// <summary>
        /// Gets or sets the number of buttons confirmation dialog.
        /// </summary>
        /// <value>The number of buttons.</value>
        public int Buttons { get { return _Buttons; } set { _Buttons = value; } }

        public CPopupItem(string p_Title, string p_Explication)
        {
            _Title = p_Title;
            _Explication = p_Explication;
        }
    }
}
