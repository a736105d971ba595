// Small stand-in for the LumenWorks CSV reader (LumenWorks.Framework.IO.Csv.CsvReader): reads records
// field by field with delimiter, quote, escape, comment lines and optional trimming and headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Forward-only reader of CSV records.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private const char DefaultQuote = '"';
        private const char DefaultEscape = '"';
        private const char DefaultComment = '#';

        private TextReader _Reader;
        private readonly bool _HasHeaders;
        private readonly char _Delimiter;
        private readonly char _Quote;
        private readonly char _Escape;
        private readonly char _Comment;
        private readonly bool _TrimSpaces;
        /// <summary>
        /// Headers serve only FieldCount here; the LumenWorks reader also hands them out through
        /// GetFieldHeaders and field access by header name, which this stub lacks.
        /// </summary>
        private string[] _Headers;
        private string[] _Fields;
        private string[] _Pending;
        private bool _Initialized;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
            : this(reader, hasHeaders, delimiter, DefaultQuote, DefaultEscape, DefaultComment, true)
        {
        }

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, bool trimSpaces)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            _Reader = reader;
            _HasHeaders = hasHeaders;
            _Delimiter = delimiter;
            _Quote = quote;
            _Escape = escape;
            _Comment = comment;
            _TrimSpaces = trimSpaces;
        }

        /// <summary>
        /// Gets the number of fields of the current record (of the first record before any is read).
        /// </summary>
        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                if (_Fields != null)
                {
                    return _Fields.Length;
                }
                if (_Pending != null)
                {
                    return _Pending.Length;
                }
                return _Headers != null ? _Headers.Length : 0;
            }
        }

        /// <summary>
        /// Gets the field at the given index of the current record.
        /// </summary>
        public string this[int field]
        {
            get
            {
                if (_Fields == null)
                {
                    throw new InvalidOperationException("No current record.");
                }
                if (field < 0 || field >= _Fields.Length)
                {
                    throw new ArgumentOutOfRangeException("field", field, "No such field in the current record.");
                }
                return _Fields[field];
            }
        }

        /// <summary>
        /// Reads the next record.
        /// </summary>
        /// <returns>false at the end of the data</returns>
        public bool ReadNextRecord()
        {
            EnsureInitialized();
            if (_Pending != null)
            {
                _Fields = _Pending;
                _Pending = null;
                return true;
            }
            _Fields = ParseRecord();
            return _Fields != null;
        }

        public void Dispose()
        {
            if (_Reader != null)
            {
                _Reader.Dispose();
                _Reader = null;
            }
        }

        private void EnsureInitialized()
        {
            if (_Initialized)
            {
                return;
            }
            _Initialized = true;
            if (_HasHeaders)
            {
                _Headers = ParseRecord();
            }
            else if (_Fields == null)
            {
                // the field count is known from the first record, which stays to be read
                _Pending = ParseRecord();
            }
        }

        private string[] ParseRecord()
        {
            if (_Reader == null)
            {
                throw new ObjectDisposedException("CsvReader");
            }

            string line;
            do
            {
                line = _Reader.ReadLine();
                if (line == null)
                {
                    return null;
                }
            }
            while (line.Length == 0 || line[0] == _Comment);

            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool wasQuoted = false;
            int i = 0;
            while (true)
            {
                if (i >= line.Length)
                {
                    if (quoted)
                    {   // a quoted field goes on on the next line
                        line = _Reader.ReadLine();
                        if (line == null)
                        {
                            throw new InvalidDataException("Quoted field not closed at the end of the data.");
                        }
                        field.Append('\n');
                        i = 0;
                        continue;
                    }
                    fields.Add(EndField(field, wasQuoted));
                    break;
                }

                char c = line[i];
                if (quoted)
                {
                    if (c == _Escape && _Escape != _Quote && i + 1 < line.Length &&
                        (line[i + 1] == _Quote || line[i + 1] == _Escape))
                    {
                        field.Append(line[i + 1]);
                        i += 2;
                        continue;
                    }
                    if (c == _Quote)
                    {
                        if (_Escape == _Quote && i + 1 < line.Length && line[i + 1] == _Quote)
                        {   // doubled quote
                            field.Append(_Quote);
                            i += 2;
                            continue;
                        }
                        quoted = false;
                        i++;
                        continue;
                    }
                    field.Append(c);
                    i++;
                    continue;
                }

                if (c == _Delimiter)
                {
                    fields.Add(EndField(field, wasQuoted));
                    field.Length = 0;
                    wasQuoted = false;
                }
                else if (c == _Quote && field.ToString().Trim().Length == 0)
                {
                    field.Length = 0;
                    quoted = true;
                    wasQuoted = true;
                }
                else
                {
                    // Text after a closing quote is kept here, so "ab"cd reads as abcd; the
                    // LumenWorks reader reports such a field as malformed, by default with an
                    // exception.
                    field.Append(c);
                }
                i++;
            }

            // Each record keeps as many fields as its line holds; the LumenWorks reader fixes the
            // field count from the headers or the first record and by default throws on a record
            // with more or fewer fields.
            return fields.ToArray();
        }

        private string EndField(StringBuilder p_Field, bool p_WasQuoted)
        {
            string value = p_Field.ToString();
            if (_TrimSpaces && !p_WasQuoted)
            {
                value = value.Trim(' ', '\t');
            }
            return value;
        }
    }
}
