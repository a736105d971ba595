/*
 * Command line options read the way the C library's getopt reads them. The spec lists the option
 * letters; a letter followed by ':' takes a value, either the rest of the same word ("-p5000") or
 * the next word ("-p 5000"). Letters without a value may be grouped ("-sn"). Each call gives the
 * next option letter and its value in Text (null for a letter without one). A letter not in the
 * spec, or a value missing at the end, gives '?' and a message on the error output, and reading
 * goes on with the next letter. Reading stops with -1 at the end of the words, at the first word
 * that is no option ("-" counts as none) or after "--"; then the next call starts again from the
 * first word, as does a call with other words.
 */
using System;

namespace CyleNor.Core.Tools.libc
{
    /// <summary>
    /// getopt for command line options
    /// </summary>
    public static class GetOpt
    {
        private static string[] _Args;

        /// <summary>
        /// Index of the word read now
        /// </summary>
        private static int _Index;

        /// <summary>
        /// Place of the next letter in the word read now, 0 when the next word has to be started
        /// </summary>
        private static int _CharIndex;

        private static string _Text;

        /// <summary>
        /// Value of the option last given by GetOptions, null if it takes none
        /// </summary>
        public static string Text
        {
            get { return _Text; }
        }

        /// <summary>
        /// Gives the next option of the command line
        /// </summary>
        /// <param name="p_Args">words of the command line (without the program name)</param>
        /// <param name="p_Spec">option letters, a letter followed by ':' takes a value</param>
        /// <returns>option letter, '?' for an unknown option or a missing value, -1 at the end</returns>
        public static int GetOptions(string[] p_Args, string p_Spec)
        {
            if (!ReferenceEquals(p_Args, _Args))
            {
                _Args = p_Args;
                _Index = 0;
                _CharIndex = 0;
            }
            _Text = null;

            if (_CharIndex == 0)
            {
                if (p_Args == null || _Index >= p_Args.Length || p_Args[_Index] == null ||
                    p_Args[_Index].Length < 2 || p_Args[_Index][0] != '-')
                {
                    return End();
                }
                if (p_Args[_Index] == "--")
                {
                    return End();
                }
                _CharIndex = 1;
            }

            string word = p_Args[_Index];
            char option = word[_CharIndex++];
            int specIndex = option == ':' ? -1 : p_Spec.IndexOf(option);

            if (specIndex < 0)
            {
                Console.Error.WriteLine("invalid option -- '" + option + "'");
                NextWordIfDone(word);
                return '?';
            }

            if (specIndex + 1 < p_Spec.Length && p_Spec[specIndex + 1] == ':')
            {
                if (_CharIndex < word.Length)
                {
                    _Text = word.Substring(_CharIndex);
                    _Index++;
                }
                else if (_Index + 1 < p_Args.Length)
                {
                    _Text = p_Args[_Index + 1];
                    _Index += 2;
                }
                else
                {
                    Console.Error.WriteLine("option requires an argument -- '" + option + "'");
                    _Index++;
                    _CharIndex = 0;
                    return '?';
                }
                _CharIndex = 0;
            }
            else
            {
                NextWordIfDone(word);
            }
            return option;
        }

        private static void NextWordIfDone(string p_Word)
        {
            if (_CharIndex >= p_Word.Length)
            {
                _Index++;
                _CharIndex = 0;
            }
        }

        private static int End()
        {
            // the next call reads the command line again from its first word
            _Args = null;
            _Index = 0;
            _CharIndex = 0;
            return -1;
        }
    }
}
