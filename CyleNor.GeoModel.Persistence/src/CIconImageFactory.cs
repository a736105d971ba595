/*
 * Caches icon bitmaps loaded from a fixed icon folder, keyed by file name, behind one shared
 * instance. Create must run before Instance is read, because Instance stays null until then;
 * Delete disposes every cached bitmap and then clears the instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Core.Imaging;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Factory class to create image icons.
	/// </summary>
	public class CIconImageFactory
	{
		#region singleton

		private static CIconImageFactory _Instance;

		public static CIconImageFactory Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CIconImageFactory();
		}

		public static void Delete()
		{
			_Instance.Dispose();
			_Instance = null;
		}

		#endregion

		#region private members
		
		private const String _IconPath = "./images/icons";
		private Dictionary<String, Bitmap> _Icons;

		#endregion

		#region constructor

		private CIconImageFactory()
		{
			_Icons = new Dictionary<string, Bitmap>();
		}

		#endregion

		#region public methods

		public void Dispose()
		{
			foreach (KeyValuePair<String, Bitmap> t_KeyValuePair in _Icons)
			{
				t_KeyValuePair.Value.Dispose();
			}

			_Icons = null;

			GC.SuppressFinalize(this); 
		}

		public Bitmap GetIcon(String p_FileName)
		{
			Bitmap t_Result;
			// A miss loads the file once and stores it, so later calls with the same name return
			// the same Bitmap object; disposing it would affect every other holder.
			if (_Icons.TryGetValue(p_FileName, out t_Result))
				return t_Result;

			t_Result = (Bitmap)CImageLoader.Load(_IconPath, p_FileName);
			_Icons.Add(p_FileName, t_Result);
			return t_Result;
		}

		#endregion
	}
}
