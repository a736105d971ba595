/*
 * Selectable entry belonging to an option group, and optionally to one of that group's subgroups.
 * The constructors chain to the five-argument form, defaulting to no substitutions and no
 * subgroup. They only record the group and subgroup references; they do not add the option to
 * either list. A caller must add it to Options itself, or the group's index lookup returns -1 for
 * it.
 */
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public class CMenuOption : CMenuItem
	{
		private CMenuOptionGroup _OptionGroup;

		private CMenuOptionSubgroup _OptionSubgroup;

		public CMenuOptionGroup OptionGroup
		{
			get
			{
				return _OptionGroup;
			}
			set
			{
				_OptionGroup = value;
			}
		}

		public CMenuOptionSubgroup OptionSubgroup
		{
			get
			{
				return _OptionSubgroup;
			}
			set
			{
				_OptionSubgroup = value;
			}
		}

		public CMenuOption(string p_Text, CMenuOptionGroup p_OptionGroup, bool p_Enabled)
			: this(p_Text, (string[])null, p_OptionGroup, null, p_Enabled)
		{
		}

		public CMenuOption(string p_Text, CMenuOptionGroup p_OptionGroup, CMenuOptionSubgroup p_OptionSubgroup, bool p_Enabled)
			: this(p_Text, (string[])null, p_OptionGroup, p_OptionSubgroup, p_Enabled)
		{
		}

		public CMenuOption(string p_Text, string[] p_Substitutions, CMenuOptionGroup p_OptionGroup, bool p_Enabled)
			: this(p_Text, p_Substitutions, p_OptionGroup, null, p_Enabled)
		{
		}

		public CMenuOption(string p_Text, string[] p_Substitutions, CMenuOptionGroup p_OptionGroup, CMenuOptionSubgroup p_OptionSubgroup, bool p_Enabled)
			: base(p_Text, p_Substitutions, p_Enabled)
		{
			_OptionGroup = p_OptionGroup;
			_OptionSubgroup = p_OptionSubgroup;
		}
	}
}
