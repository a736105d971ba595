/*
 * Abstract base of all menu entries: display text, optional substitution strings, an enabled flag,
 * and a depth rule that subclasses override. A static bitmap and Graphics pair is created once for
 * the type and shared by every entry; option groups and subgroups use it to measure text widths
 * without a visible control.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public abstract class CMenuItem
	{
		private static Bitmap _StringMasuringBitmap = new Bitmap(10, 10);
		protected static Graphics _StringMeasuringGx = Graphics.FromImage(_StringMasuringBitmap);

		private string _Text;

		private string[] _Substitutions;

		private bool _Enabled;

		public string Text
		{
			get
			{
				return _Text;
			}
			set
			{
				_Text = value;
			}
		}

		public string[] Substitutions
		{
			get
			{
				return _Substitutions;
			}
			set
			{
				_Substitutions = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return _Enabled;
			}
			set
			{
				_Enabled = value;
			}
		}

		public CMenuItem(string p_Text, string[] p_Substitutions, bool p_Enabled)
		{
			_Text = p_Text;
			_Substitutions = p_Substitutions;
			_Enabled = p_Enabled;
		}

		/// <summary>
		/// A leaf entry counts as one level below the depth it is given.
		/// </summary>
		public virtual int GetDepth(int p_CurrentDepth)
		{
			return p_CurrentDepth + 1;
		}
	}
}
