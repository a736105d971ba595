/*
 * Measures how wide text renders using GDI+ on a small off-screen bitmap, and breaks strings into
 * lines that fit a pixel width. The constructor creates the bitmap and Graphics that every
 * measurement reuses. WordWrap calls GetTextWidth repeatedly, and GetTextWidth goes through
 * GetTextSize. Dispose releases both objects, so no measuring call should follow it.
 */
using System;
using System.Drawing;
using System.Text;

namespace CyleNor.Core.Localization
{
    public class CTextUtility: IDisposable
    {
        #region Fields

        Image _DummyImage;

        Graphics _Graphics;

        char[] _WhiteSpaces;

        #endregion

        #region Constructor

        public CTextUtility()
        {
            _DummyImage = new Bitmap(10, 10);
            _Graphics = Graphics.FromImage(_DummyImage);
            _WhiteSpaces = new char[] { ' ', '-', '_', '/' };
        }

        #endregion

        #region Methods

        public int GetTextWidth(string p_Text, Font p_Font)
        {
            return GetTextSize(p_Text, p_Font).Width;
        }

        public Size GetTextSize(string p_Text, Font p_Font)
        {
            if (string.IsNullOrEmpty(p_Text) || p_Font == null)
            {
                return new Size(0, 0);
            }

            try
            {
                SizeF size = _Graphics.MeasureString(p_Text, p_Font);
                return size.ToSize();
            }
            catch
            {
                // If measuring throws, this falls back to 10 pixels per character and 10 high, so
                // "abc" gives 30x10.
                return new Size(p_Text.Length * 10, 10);
            }
        }

        public int GetLocalizedTextWidth(string p_TextId, Font p_Font)
        {
            string text = CLocalization.Instance.GetLocalizedText(p_TextId);
            return GetTextWidth(text, p_Font);
        }

        public string WordWrap(string p_Text, int p_Width, Font p_Font)
        {
            string text = p_Text;

            StringBuilder result = new StringBuilder();

            while (GetTextWidth(text, p_Font) > p_Width)
            {
                int index = 0;
                // The prefix grows until it reaches p_Width. The loop stops by the full length
                // because the whole text is known to be wider.
                while (GetTextWidth(text.Substring(0, index), p_Font) < p_Width) { ++index; }
                index--;

                int mem = index;

                while (index > 0 && !IsWhiteSpace(text[index]))
                {
                    --index;
                }

                mem = (index > 0) ? index : mem;
                // Forcing at least one character per line makes text shrink on every pass, so the
                // loop ends. The break character starts the next line.
                if (mem < 1)
                {
                    mem = 1;
                }

                result.Append(text.Substring(0, mem));
                result.AppendLine();
                text = text.Substring(mem);
            }

            result.Append(text);

            return result.ToString();
        }

        private bool IsWhiteSpace(char p_Char)
        {
            int i = 0;
            while (i < _WhiteSpaces.Length && p_Char != _WhiteSpaces[i])
            {
                ++i;
            }

            return (i < _WhiteSpaces.Length);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The Graphics is released before the bitmap it draws on.
        /// </summary>
        public void Dispose()
        {
            _Graphics.Dispose();
            _DummyImage.Dispose();
        }

        #endregion
    }
}
