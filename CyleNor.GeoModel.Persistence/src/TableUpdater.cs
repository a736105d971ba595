/*
 * Pairs a parsed version with an update statement string; both are fixed at construction and
 * exposed read-only.
 */
using System;

namespace CyleNor.GeoModel.Persistence
{
    internal class TableUpdater
    {
        private readonly Version _Version;
        public Version Version
        {
            get
            {
                return _Version;
            }
        }


        private readonly string _UpdateStatement;
        public string UpdateStatement
        {
            get
            {
                return _UpdateStatement;
            }
        }

        public TableUpdater(string p_Version, string p_UpdateStatement)
        {
            // System.Version parsing throws on null or malformed text, so "1.2" parses while "1"
            // or "1.x" fails here in the constructor.
            _Version = new Version(p_Version);
            _UpdateStatement = p_UpdateStatement;
        }
    }
}
