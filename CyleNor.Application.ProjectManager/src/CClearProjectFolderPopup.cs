using CyleNor.Core.Messaging;
namespace CyleNor.Application.ProjectManager
{
	/// <summary>
	/// Represents the popup of delete project folder
	/// </summary>
	internal class CClearProjectFolderPopup : CPopupMenu
	{
		/// <summary>
		/// Delete current project folder
		/// </summary>
		public const string ClearFolder = _PopupBase + "list_clear_folder";

		/// <summary>
		/// Delete all folders
		/// </summary>
		public const string ClearAllFolders = _PopupBase + "list_clear_all_folders";

		/// <summary>
		/// Declete import file folder
		/// </summary>
		public const string ClearImportFolder = _PopupBase + "list_clear_import_memory";

		/// <summary>
		/// Declete export file folder
		/// </summary>
		public const string ClearExportFolder = _PopupBase + "list_clear_export_memory";

		/// <summary>
		/// Cancel popup
		/// </summary>
		public const string Cancel = _PopupBase + "list_clear_cancel";

		private const string _PopupBase = "popups.4800.";


		/// <summary>
		/// Initializes a new instance of the popup with a base sender, message text and whether the current folder may be cleared.
		/// </summary>
		public CClearProjectFolderPopup(object p_Sender, string p_MessageText, bool p_ClearFolder) : base(p_Sender, p_MessageText)
		{
			Menu = new CMenu(_PopupBase + "list_clear", true);

			if (p_ClearFolder)
			{
				Menu.MenuItems.Add(new CMenuCommand(CClearProjectFolderPopup.ClearFolder, null, true));
			}
			
			Menu.MenuItems.Add(new CMenuCommand(CClearProjectFolderPopup.ClearAllFolders, null, true));
			
			Menu.MenuItems.Add(new CMenuCommand(CClearProjectFolderPopup.ClearImportFolder, null, true));
			
			Menu.MenuItems.Add(new CMenuCommand(CClearProjectFolderPopup.ClearExportFolder, null, true));
			
			Menu.MenuItems.Add(new CMenuCommand(CClearProjectFolderPopup.Cancel, null, true));
		}

	}//CClearProjectFolderPopup
}//namespace
