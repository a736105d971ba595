using System;
using System.Drawing;
using System.Text;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Base class for tree items in document viewer.
	/// </summary>
	public abstract class CItemBase : IDisposable
	{
		#region private member

		private String _Name;
		private CItemBase _Parent;
		private String _Description;
		
		#endregion

		#region properties

		/// <summary>
		/// Gets the icon of the item type.
		/// </summary>
		public abstract Image IconImage { get;}
		
		/// <summary>
		/// Gets or sets the file name.
		/// </summary>
		/// <value>A System.String value indicating the name of the file.</value>
		public String Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		/// <summary>
		/// Gets or sets the folder name if the item is a project folder (localized name).
		/// </summary>
		/// <value>A System.String value indicating the name of the folder.</value>
		public virtual String DisplayName
		{
			get { return _Name; }
			set { _Name = value; }
		}

		/// <summary>
		/// Gets or sets the parent of the item.
		/// </summary>
		/// <value>The parent item.</value>
		public CItemBase Parent
		{
			get { return _Parent; }
			set { _Parent = value; }
		}

		/// <summary>
		/// Gets or sets the item description (such as file size or folder content count).
		/// </summary>
		/// <value>A System.String value indicating the item description.</value>
		public String Description
		{
			get { return _Description; }
			set { _Description = value; }
		}

		#endregion

		#region constructor

		/// <summary>
		/// Initializes an instance of the CItemBase class.
		/// </summary>
		/// <param name="p_Name">A System.String value indicating the file or folder name.</param>
		/// <param name="p_Parent">The parent of the item.</param>
		public CItemBase(String p_Name, CItemBase p_Parent)
		{
			_Name = p_Name;
			_Parent = p_Parent;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Returns an information text about item, e.g. "PointCloud / .." for snapshot
		/// </summary>
		/// <returns></returns>
		public virtual String GetInfoText()
		{
			StringBuilder t_Builder = new StringBuilder();
			if (_Parent != null && 
				!String.IsNullOrEmpty(_Parent.Name))
			{
				t_Builder.Append(_Parent.GetLocalizedName());
				t_Builder.Append("/");
			}

			t_Builder.Append(GetLocalizedName());

			return t_Builder.ToString();
		}

		public virtual String GetLocalizedName()
		{
			String t_LocalizedName = _Name;

            if (DisplayName != _Name)
            {
                t_LocalizedName = DisplayName;
            }
            return t_LocalizedName;
        }

		public virtual String GetItemDescription()
		{
			if (_Description == null)
			{
				return String.Empty;
			}

			return _Description;
		}

		public override int GetHashCode()
		{
			if (_Parent != null)
			{
				return (this._Name + this._Parent.Name).GetHashCode();
			}
			else
			{
				return this._Name.GetHashCode();
			}

		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			CItemBase t_FileInfo = obj as CItemBase;
			if (t_FileInfo == null)
			{
				return false;
			}
			else
			{
				return (_Name == t_FileInfo._Name) && (_Parent == t_FileInfo._Parent);
			}
		}

		public bool Equals(CItemBase projectFileInfo)
		{
			if (projectFileInfo == null)
			{
				return false;
			}
			
			return (this._Name == projectFileInfo._Name) && (this._Parent == projectFileInfo._Parent);
		}

		public virtual void Dispose()
		{
		}

		#endregion
	}
}
