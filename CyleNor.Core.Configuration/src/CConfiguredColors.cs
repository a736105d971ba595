/*
 * Builds a table from integer color IDs to colors with descriptions and answers color lookups. The
 * constructor always fills the table with the built-in values. InitColorDescriptions first maps
 * each int constant of the CColorID type to its field name. ToFactoryColors then adds every color
 * through AddColor, which attaches that name or "undefined color". Save writes the whole table as
 * XML through CXmlSerializableDictionary and CPersistentColor.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Drawing;
using System.Collections.Generic;

namespace CyleNor.Core.Configuration
{
    public class CConfiguredColors
    {
        /// <summary>
        /// ID.Id is "CyleNor.Core.Configuration", so the file is
        /// "./CyleNor.Core.Configuration.Colors.xml", resolved against the current working
        /// directory rather than the assembly folder.
        /// </summary>
        private const string _ColorsFileName = "./" + ID.Id + ".Colors.xml";

        #region Fields
        /// <summary>
        /// Filled by ToFactoryColors; its keys are unique color IDs.
        /// </summary>
        private CXmlSerializableDictionary<int, CPersistentColor> _ColorTable;
        /// <summary>
        /// Maps the value of a CColorID constant to that constant's field name; used only as
        /// descriptions.
        /// </summary>
        private Dictionary<int, string> _ColorDescriptions;
        #endregion


        #region Constructors

        public CConfiguredColors()
        {
            InitColorTable();
        }

        #endregion

        #region Internal Methods

        internal Color GetColor(int p_Id)
        {

            CPersistentColor pc;
            // An unknown ID throws SystemException instead of returning a default color.
            if (!_ColorTable.TryGetValue(p_Id, out pc))
                throw new SystemException();

            return pc.CustomColor;
        }


        internal void Save()
        {
            // FileMode.Create truncates an existing file or creates a new one.
            using (FileStream stream = new FileStream(_ColorsFileName, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CXmlSerializableDictionary<int, CPersistentColor>));
                serializer.Serialize(stream, _ColorTable);
                stream.Close();
            }
        }
        #endregion

        #region Private Methods

        private void InitColorTable()
        {
            ToFactoryColors();
        }


        private void AddColor(int p_Id, Color p_Color)
        {
            string description;

            // IDs given as bare numbers, such as 13, still get a name if some CColorID constant
            // has that value; otherwise the description is "undefined color".
            if (!_ColorDescriptions.TryGetValue(p_Id, out description))
                description = "undefined color";

            // Dictionary.Add throws ArgumentException on a repeated ID, so every ID passed in
            // ToFactoryColors must be distinct.
            _ColorTable.Add(p_Id, new CPersistentColor(p_Color, description));
        }


        /* init dictionary with the names of the color constants */
        private void InitColorDescriptions()
        {
            _ColorDescriptions = new Dictionary<int, string>();

            // Type.GetType with a name that has no assembly part searches only the calling
            // assembly and mscorlib, so CColorID is found only in one of those under the namespace
            // ID.Id.
            Type colorIDType = Type.GetType(ID.Id + ".CColorID");
            FieldInfo[] colorIDTypeFields = colorIDType.GetFields();
            foreach (FieldInfo fieldInfo in colorIDTypeFields)
            {
                // IsLiteral together with !IsInitOnly selects const fields, so static readonly
                // fields and non-int constants are skipped; two constants with the same value
                // would make Add throw.
                if (fieldInfo.IsLiteral && !fieldInfo.IsInitOnly && fieldInfo.FieldType == typeof(int))
                    _ColorDescriptions.Add((int)fieldInfo.GetValue(null), fieldInfo.Name);
            }
        }


        private void ToFactoryColors()
        {
            // Descriptions must exist before any AddColor call, because AddColor reads them.
            InitColorDescriptions();

            // These shared values are reused for many IDs. Color.FromArgb results are not named
            // colors, so they persist as ARGB strings, while Color.Black, Color.Gray and similar
            // colors persist by name.
            Color themeColor = Color.FromArgb(255, 238, 0, 51);
            Color white = Color.FromArgb(255, 255, 255, 255);

            // A fresh table replaces any previous one, so running this again resets all colors.
            _ColorTable = new CXmlSerializableDictionary<int, CPersistentColor>();
            
            AddColor(CColorID.EnvStatusBar, Color.FromArgb(255, 221, 221, 221));
            AddColor(0, white);
            AddColor(CColorID.Background, Color.FromArgb(255, 241, 241, 241));
            AddColor(CColorID.OperationPanel, Color.FromArgb(255, 190, 190, 190));
            AddColor(CColorID.KeyboardButtonNormal, white);
            AddColor(CColorID.MainOperationBar, Color.FromArgb(255, 64, 64, 64));
            AddColor(CColorID.HeadlinePanelLeft, Color.FromArgb(255, 241, 241, 241));
            AddColor(13, Color.FromArgb(255, 241, 241, 241));
            AddColor(CColorID.HeadlinePanelRight, themeColor);
            AddColor(CColorID.HeadlineFont, white);
            AddColor(CColorID.FRAMEWORK_STATUS_BAR_BACKGROUND_COLOR, white);
            AddColor(CColorID.PopupBarButtonBackground, white);
            AddColor(CColorID.FontInfo, white);
            AddColor(CColorID.POPUP_POSITION, white);
            AddColor(CColorID.POPUP_LINE_COLOR_1, themeColor);
            AddColor(CColorID.POPUP_LINE_COLOR_2, themeColor);
            AddColor(CColorID.PopupBackground, white);
            AddColor(CColorID.PopupBarButtonText, Color.FromArgb(255, 221, 221, 221));
            AddColor(CColorID.MenuBackground0, Color.FromArgb(255, 221, 221, 221));
            AddColor(52, Color.FromArgb(255, 221, 221, 221));
            AddColor(53, Color.FromArgb(255, 221, 221, 221));
            AddColor(54, Color.FromArgb(255, 241, 241, 241));
            AddColor(55, Color.FromArgb(255, 221, 221, 221));
            AddColor(CColorID.OutputBackground, white);
            AddColor(CColorID.ForeHighlight, themeColor);
            AddColor(CColorID.Fore, Color.Black);
            // Alpha 128 makes this color half transparent.
            AddColor(CColorID.JoystickCircle, Color.FromArgb(128, 128, 128, 128));
            AddColor(64, Color.FromArgb(128, 128, 128, 128));
            AddColor(CColorID.POPUP_COLOR, Color.Black);
            AddColor(66, Color.Black);
            AddColor(67, Color.Black);
            AddColor(CColorID.SightRed, themeColor);
            AddColor(69, themeColor);
            AddColor(CColorID.BtnTarget, Color.FromArgb(255, 221, 221, 221));
            AddColor(CColorID.BackgroundDark, Color.FromArgb(255, 178, 178, 178));
            AddColor(72, Color.Black);
            AddColor(73, Color.Black);
            AddColor(CColorID.COLOR_IMAGEANALYZER_BACKGROUND, Color.LightGray);
            AddColor(CColorID.NORMAL, Color.Gray);
            AddColor(CColorID.COLOR_IMAGEANALYZER_TEXT, Color.Black);
            AddColor(CColorID.COLOR_IMAGEANALYZER_LINE, Color.Blue);
            AddColor(78, Color.Blue);
            AddColor(80, white);
            AddColor(81, Color.FromArgb(255, 231, 231, 231));
            AddColor(CColorID.SELECTED, themeColor);
            AddColor(83, white);
            AddColor(CColorID.BtnMenu, Color.FromArgb(255, 220, 220, 220));
            AddColor(CColorID.DeactivatedStyle, Color.FromArgb(255, 192, 192, 192));
            AddColor(86, Color.FromArgb(128, 128, 128, 128));
            AddColor(87, themeColor);
            AddColor(CColorID.BtnDistance, themeColor);
            AddColor(CColorID.RefBackground, Color.FromArgb(255, 64, 64, 64));
            AddColor(CColorID.Reference, white);
            AddColor(CColorID.Mark, themeColor);
            AddColor(CColorID.Selection_Background, Color.FromArgb(255, 231, 231, 231));
            AddColor(CColorID.Selection_Active, Color.FromArgb(255, 255, 255, 255));
            AddColor(110, Color.FromArgb(255, 231, 231, 231));
            AddColor(111, Color.FromArgb(255, 173, 216, 230)); //Lightblue
            AddColor(112, Color.Blue);
            AddColor(120, Color.FromArgb(255, 231, 231, 231));
            AddColor(121, themeColor);
            AddColor(CColorID.DayBackground, Color.FromArgb(255, 64, 64, 64));
        }
        #endregion
    }
}
