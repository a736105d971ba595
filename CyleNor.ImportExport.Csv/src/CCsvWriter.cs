/*
 * Formats values as delimited text fields and writes them to a wrapped TextWriter, which this
 * class owns. Write and WriteLine share one conversion routine: Write keeps a trailing delimiter
 * so a later call continues the same row, while WriteLine strips it and ends the row. Disposing
 * this writer also disposes the wrapped TextWriter.
 */
using System;
using System.IO;
using System.Text;

namespace CyleNor.ImportExport.Csv
{    
    public class CCsvWriter : IDisposable
    {
        #region Fields
        /// <summary>
        /// Owned by this instance; Dispose disposes it and sets it to null.
        /// </summary>
        private TextWriter _Writer;
        /// <summary>
        /// Set once Dispose has run, so a second call does not dispose the wrapped writer again.
        /// </summary>
        private bool _Disposed = false;
        #endregion


        #region Methods
        public char Delimiter { get; set; }

        /// <summary>
        /// Constructor. Requires a TextWriter instance 
        /// </summary>
        public CCsvWriter(TextWriter p_Writer, char p_Delimiter)
        {
            _Writer = p_Writer;
            Delimiter = p_Delimiter;
        }

        public void Write(params object[] p_Values)
        {
            this._Writer.Write(this.ConvertToCSVString(false, p_Values));
        }

        public void WriteLine(params object[] p_Values)
        {
            this._Writer.WriteLine(this.ConvertToCSVString(true, p_Values));
        }

        private string ConvertToCSVString(bool p_NoEndDelimiter, params object[] value)
        {
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                // A null value becomes an empty string.
                string field = Convert.ToString(value[i]);
                // A field is quoted only when it contains the delimiter, CR or LF; inside a quoted
                // field, embedded quotes are doubled.
                if (field.IndexOf(Delimiter) >= 0 || field.IndexOfAny(new char[] { '\r', '\n' }) >= 0)
                {
                    field = "\"" + field.Replace("\"", "\"\"") + "\"";
                }
                // For Delimiter ',' and the values "a" and "b,c", the builder holds a,"b,c", after
                // the loop.
                ret.Append(field + Delimiter);
            }            

            string ret2 = ret.ToString();
            // Removes only the one trailing delimiter; with no values the string is empty and is
            // returned as it is.
            if (p_NoEndDelimiter && ret2.EndsWith(Convert.ToString(Delimiter)))
            {
                ret2 = ret2.Substring(0, ret2.Length - 1);
            }

            return ret2;
        }

         /// <summary>
        /// Disposes IDisposable object
        /// </summary> 
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Disposes IDisposable object
        /// </summary>        
        private void Dispose(bool disposing)
        {
            if (!this._Disposed)
            {
                if (disposing)
                {
                    this._Writer.Dispose();
                    this._Writer = null;
                }
                this._Disposed = true;
            }
        }
        #endregion
    }
}
