/*
 * Wraps a color and its description so XmlSerializer can store them; the Color itself is ignored
 * and round-trips as the string in XmlColorType. SerializeColor writes named colors as
 * "NamedColor:Black" and other colors as format, alpha, red, green and blue. For example,
 * Color.FromArgb(255, 238, 0, 51) becomes "ARGBColor:255:238:0:51". DeserializeColor splits on ':'
 * and reverses this.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace CyleNor.Core.Configuration
{
    [XmlRoot("PersistentColor")]
    public class CPersistentColor
    {
		public enum ColorFormat
		{
			NamedColor,
			ARGBColor
		}

        #region Fields

        Color _Color;
        string _Description;
        #endregion

        #region Properties
        [XmlIgnore]
        public Color CustomColor
        {
            get { return _Color; }
            set { _Color = value; }
        }

        [XmlElement("XmlColor")]
        public string XmlColorType
        {
            get { return SerializeColor(_Color); }
            set { _Color = DeserializeColor(value); }
        }

        [XmlElement("Description")]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        #endregion

        #region Constructors
        public CPersistentColor(Color p_Color, string p_Description)
        {
            _Color = p_Color;
            _Description = p_Description;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; elements present in the XML
        /// overwrite these defaults.
        /// </summary>
        public CPersistentColor() : this(Color.White, "undefined color") { }
        #endregion

        #region Methods
		public string SerializeColor(Color p_Color)
		{
			if (p_Color.IsNamedColor)
				return String.Format("{0}:{1}", ColorFormat.NamedColor, p_Color.Name);
			
			return string.Format("{0}:{1}:{2}:{3}:{4}", 
                                   ColorFormat.ARGBColor, 
                                   p_Color.A, 
                                   p_Color.R,
                                   p_Color.G, 
                                   p_Color.B);
		}
		
		public Color DeserializeColor(string p_Color)
		{
            string[] colorParts = p_Color.Split(':');
            ColorFormat colorFormat =
                (ColorFormat)Enum.Parse(typeof(ColorFormat), colorParts[0], true);

			switch (colorFormat)
			{
				case ColorFormat.NamedColor:
					return Color.FromName(colorParts[1]);
				case ColorFormat.ARGBColor:
					byte A = byte.Parse(colorParts[1]);
					byte R = byte.Parse(colorParts[2]);
					byte G = byte.Parse(colorParts[3]);
					byte B = byte.Parse(colorParts[4]);   
					return Color.FromArgb(A, R, G, B);
				default:
					// Reached only when the first part is a number outside the enum, such as "7",
					// which Enum.Parse accepts.
					return Color.Empty;
			}
		}
        #endregion
    }
}
