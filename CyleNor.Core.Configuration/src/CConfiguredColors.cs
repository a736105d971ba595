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
        private const string _ColorsFileName = "./" + ID.Id + ".Colors.xml";

        #region Fields
        private CXmlSerializableDictionary<int, CPersistentColor> _ColorTable;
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
            if (!_ColorTable.TryGetValue(p_Id, out pc))
                throw new SystemException();

            return pc.CustomColor;
        }


        internal void Save()
        {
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

            if (!_ColorDescriptions.TryGetValue(p_Id, out description))
                description = "undefined color";

            _ColorTable.Add(p_Id, new CPersistentColor(p_Color, description));
        }


        /* init dictionary with the names of the color constants */
        private void InitColorDescriptions()
        {
            _ColorDescriptions = new Dictionary<int, string>();

            Type colorIDType = Type.GetType(ID.Id + ".CColorID");
            FieldInfo[] colorIDTypeFields = colorIDType.GetFields();
            foreach (FieldInfo fieldInfo in colorIDTypeFields)
            {
                if (fieldInfo.IsLiteral && !fieldInfo.IsInitOnly && fieldInfo.FieldType == typeof(int))
                    _ColorDescriptions.Add((int)fieldInfo.GetValue(null), fieldInfo.Name);
            }
        }


        private void ToFactoryColors()
        {
            InitColorDescriptions();

            Color themeColor = Color.FromArgb(255, 238, 0, 51);
            Color white = Color.FromArgb(255, 255, 255, 255);

            _ColorTable = new CXmlSerializableDictionary<int, CPersistentColor>();
            
            AddColor(21, Color.FromArgb(255, 221, 221, 221));
            AddColor(0, white);
            AddColor(1, Color.FromArgb(255, 241, 241, 241));
            AddColor(2, Color.FromArgb(255, 190, 190, 190));
            AddColor(3, white);
            AddColor(10, Color.FromArgb(255, 64, 64, 64));
            AddColor(12, Color.FromArgb(255, 241, 241, 241));
            AddColor(13, Color.FromArgb(255, 241, 241, 241));
            AddColor(11, themeColor);
            AddColor(14, white);
            AddColor(20, white);
            AddColor(40, white);
            AddColor(41, white);
            AddColor(30, white);
            AddColor(31, themeColor);
            AddColor(32, themeColor);
            AddColor(33, white);
            AddColor(50, Color.FromArgb(255, 221, 221, 221));
            AddColor(51, Color.FromArgb(255, 221, 221, 221));
            AddColor(52, Color.FromArgb(255, 221, 221, 221));
            AddColor(53, Color.FromArgb(255, 221, 221, 221));
            AddColor(54, Color.FromArgb(255, 241, 241, 241));
            AddColor(55, Color.FromArgb(255, 221, 221, 221));
            AddColor(60, white);
            AddColor(61, themeColor);
            AddColor(62, Color.Black);
            AddColor(63, Color.FromArgb(128, 128, 128, 128));
            AddColor(64, Color.FromArgb(128, 128, 128, 128));
            AddColor(65, Color.Black);
            AddColor(66, Color.Black);
            AddColor(67, Color.Black);
            AddColor(68, themeColor);
            AddColor(69, themeColor);
            AddColor(70, Color.FromArgb(255, 221, 221, 221));
            AddColor(71, Color.FromArgb(255, 178, 178, 178));
            AddColor(72, Color.Black);
            AddColor(73, Color.Black);
            AddColor(74, Color.LightGray);
            AddColor(75, Color.Gray);
            AddColor(76, Color.Black);
            AddColor(77, Color.Blue);
            AddColor(78, Color.Blue);
            AddColor(80, white);
            AddColor(81, Color.FromArgb(255, 231, 231, 231));
            AddColor(82, themeColor);
            AddColor(83, white);
            AddColor(84, Color.FromArgb(255, 220, 220, 220));
            AddColor(85, Color.FromArgb(255, 192, 192, 192));
            AddColor(86, Color.FromArgb(128, 128, 128, 128));
            AddColor(87, themeColor);
            AddColor(90, themeColor);
            AddColor(91, Color.FromArgb(255, 64, 64, 64));
            AddColor(92, white);
            AddColor(93, themeColor);
            AddColor(100, Color.FromArgb(255, 231, 231, 231));
            AddColor(101, Color.FromArgb(255, 255, 255, 255));
            AddColor(110, Color.FromArgb(255, 231, 231, 231));
            AddColor(111, Color.FromArgb(255, 173, 216, 230)); //Lightblue
            AddColor(112, Color.Blue);
            AddColor(120, Color.FromArgb(255, 231, 231, 231));
            AddColor(121, themeColor);
            AddColor(130, Color.FromArgb(255, 64, 64, 64));
        }
        #endregion
    }
}
