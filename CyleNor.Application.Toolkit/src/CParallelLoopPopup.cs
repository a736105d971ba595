/*
 * Builds a popup menu with three commands: continue loop, new loop and cancel. Their public string
 * IDs identify the chosen entry.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Toolkit
{
	public class CParallelLoopPopup : CPopupMenu
	{
		public const string _PopupBase = "popups.4770.";
		/// <summary>
		/// Each command ID starts with the _PopupBase prefix.
		/// </summary>
		public const string ContinueLoop = "popups.4770.list_parallel_loop_continue";
		public const string NewLoop = "popups.4770.list_parallel_loop_new";
		public const string Cancel = "popups.4770.list_parallel_loop_cancel";

		public CParallelLoopPopup(object p_Sender, string p_MessageText) :
			base(p_Sender, p_MessageText)
		{
			Menu = new CMenu("popups.4770.list_parallel_loop", true);
			Menu.MenuItems.Add(new CMenuCommand(ContinueLoop, null, true));
			Menu.MenuItems.Add(new CMenuCommand(NewLoop, null, true));
			Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
		}
	}
}
