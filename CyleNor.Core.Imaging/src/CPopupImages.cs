using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// Die  Klasse zeichnet auf die Live-Anzeige zugeschnittene Grafiksymbole.
    /// Die jeweilige Grafiken werden aus einer Textdatei bezogen, die im Konstruktor angegeben werden muss.
    /// Damit können die Grafiksymbole sehr einfach um neue Symbole erweitert werden.
    /// </summary>
    public class CPopupImages
    {
        private const string _PopupDefinitionPath = "./popups";    // Pfad für die Dateiablage
        private Dictionary<uint, Image[]> _Dictionary;       // Dictionary bestehend aus Symbol-ID, Image-Pfad
        private string _ImagesPath;
        private int[] _ImageColumns;                         // Index für die Clusterung der Symbole

        /// <summary>
        /// Konstructor für CPopupImages.
        /// 
        /// Diese Methode verarbeitet die Grafiksymbole anhand von einer angelegten vordefinierten Textdatei
        /// die je Eintrag (Zeilenweise) einen Eintrag an Symboldefinitionen besitzt.
        /// </summary>
        /// <param name="p_PopupDefinitionFile">Pfad: "Dateiabbild_intern\popups" und der Name der dort vordefinierten Textdatei</param>
        /// <param name="p_ImagesPath">Pfad: "Dateiabbild_intern\popupimages" die dort definierten Grafiksymbole</param>
        public CPopupImages(string p_PopupDefinitionFile, string p_ImagesPath)
            : this(p_PopupDefinitionFile, p_ImagesPath, new int[] { 2 })
        {
        }

        /// <summary>
        /// Conrstructor für CPopupImages.
        /// 
        /// Diese Methode verarbeitet die Grafiksymbole anhand von einer angelegten vordefinierten Textdatei
        /// die je Eintrag (Zeilenweise) einen Eintrag an Symboldefinitionen besitzt.
        /// </summary>
        /// <param name="p_PopupDefinitionFile">Pfad: "Dateiabbild_intern\popups" und der Name der dort vordefinierten Textdatei</param>
        /// <param name="p_ImagesPath">Pfad: "Dateiabbild_intern\popupimages" die dort definierten Grafiksymbole</param>
        /// <param name="p_ImageColumns">Array von Grafiksymbolen wird geclustert</param>
        public CPopupImages(string p_PopupDefinitionFile, string p_ImagesPath, int[] p_ImageColumns)
        {
            _ImagesPath = p_ImagesPath;
            _ImageColumns = p_ImageColumns;
            var l_FileName = Path.Combine(_PopupDefinitionPath, p_PopupDefinitionFile);
            InitDictionary(l_FileName);   // Dictonary wird gefüllt mit Grafiksymbolen
        }

        /// <summary>
        /// Diese Methode liefert die erste Popup-Grafik zum Grafik-Code.
        /// 
        /// Dies ist eine hilfe Funktion die von Außerhalb der Klasse aufgerufen werden kann.
        /// </summary>
        /// <param name="p_PopupId">Grafik-Code</param>
        /// <returns>liefert die erste Grafik im geclusterten Array</returns>
        public Image GetImage(uint p_PopupId)
        {
            return GetImages(p_PopupId)[0];
        }

        /// <summary>
        /// Diese Methode liefert die Popup-Grafiken zum Grafik-Code.
        /// </summary>
        /// <param name="p_PopupId">Grafik-Code</param>
        /// <returns>liefert die jeweilige Grafik für den Vorder u. Hintergrund im geclusterten Array</returns>
        public Image[] GetImages(uint p_PopupId)   // Grafik-Code prüft die einträge im Dictonary
		{
			Image[] l_Images = null;
            _Dictionary.TryGetValue(p_PopupId, out l_Images);
			if(l_Images == null)
			{
				var l_DefaultImage = CImageLoader.ErrorImage();
			    l_Images = new Image[]{l_DefaultImage, l_DefaultImage};
			}
			return l_Images;
		}

        /// <summary>
        /// Diese Methode lädt die Dictonary-Datenspeicherung mit den jeweiligen Symbolen aus der vordefinierten Textdatei.
        /// </summary>
        /// <param name="p_DefinitionFullFileName">Pfad: "Dateiabbild_intern\popups" und der Name der dort vordefinierten Textdatei</param>
        private void InitDictionary(string p_DefinitionFullFileName)
		{
			// Beispiel der zeilenweisen anordnung CSV-Datei:
			// 
			// PopupCode;PopupString;PicFileNameFront;PicFileNameBack
			// 1;Punktsetzung gelang;popup_OK.png;
			// 2;Punktsetzung gelang nicht;popup_NoPoint.png;

			this._Dictionary = new Dictionary<uint, Image[]>();
			if(File.Exists(p_DefinitionFullFileName))
			{
				using(var l_CsvReader = new CsvReader(new StreamReader(p_DefinitionFullFileName), false, ';'))
				{
                    var l_FieldCount = l_CsvReader.FieldCount;
					while(l_CsvReader.ReadNextRecord())
					{
						try
						{
						    if(!String.IsNullOrEmpty(l_CsvReader[0]))
						    {
						        if(Char.IsDigit(l_CsvReader[0][0]))
						        {
							        var l_Id = UInt32.Parse(l_CsvReader[0]);
							        var l_Text = l_CsvReader[1];
							        var l_Images = new Image[_ImageColumns.Length];
							        for(var i = 0; i < _ImageColumns.Length; i++)
							        {
								        var l_ImageFile = l_CsvReader[_ImageColumns[i]];
								        if(!String.IsNullOrEmpty(l_ImageFile))
								        {
									        l_Images[i] = CImageLoader.LoadDpiAware(_ImagesPath, l_ImageFile);
								        }
							        }
							        _Dictionary.Add(l_Id, l_Images);
						        }
						    }
						}
						catch
						{
						}
					}
				}
			}
		}
    }
}
