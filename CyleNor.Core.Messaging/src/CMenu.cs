/*
 * Menu node that holds child items and computes nesting depth and the largest item count found
 * anywhere in its subtree.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public class CMenu : CMenuItem
	{
		private List<CMenuItem> _MenuItems;

		public List<CMenuItem> MenuItems
		{
			get
			{
				return _MenuItems;
			}
			set
			{
				_MenuItems = value;
			}
		}

		public CMenu(string p_Text, bool p_Enabled)
			: this(p_Text, (string[])null, p_Enabled)
		{
		}

		public CMenu(string p_Text, string[] p_Substitutions, bool p_Enabled)
			: base(p_Text, p_Substitutions, p_Enabled)
		{
			_MenuItems = new List<CMenuItem>();
		}

		/// <summary>
		/// Counts this menu as one level, then takes the deepest result from its children. Example:
		/// a menu called with 0 and holding one command returns 2 (1 for itself, +1 for the leaf);
		/// an empty menu returns 1.
		/// </summary>
		public override int GetDepth(int p_CurrentDepth)
		{
			p_CurrentDepth++;
			int maxDepth = p_CurrentDepth;

			foreach (CMenuItem menuItem in _MenuItems)
			{
				int depth = menuItem.GetDepth(p_CurrentDepth);
				maxDepth = depth > maxDepth ? depth : maxDepth;
			}

			return maxDepth;
		}

		/// <summary>
		/// Takes the largest of this menu's own item count, the result of each nested menu, and the
		/// option count of each direct option group. Options held in subgroups are not counted.
		/// Example: 3 items, one of them a group with 5 options, gives 5.
		/// </summary>
		public int GetMaxMenuLenght()
		{
			int maxLength = MenuItems.Count;

			foreach (CMenuItem menuItem in MenuItems)
			{
				if (menuItem is CMenu)
				{
					int maxMenuLenght = ((CMenu)menuItem).GetMaxMenuLenght();
					maxLength = maxLength <= maxMenuLenght ? maxMenuLenght : maxLength;
				}
				else if (menuItem is CMenuOptionGroup)
				{
					int count = ((CMenuOptionGroup)menuItem).Options.Count;
					maxLength = maxLength <= count ? count : maxLength;
				}
			}

			return maxLength;
		}
	}
}
