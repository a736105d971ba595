/*
 * Orders directories by LastWriteTimeUtc: oldest first when ascending, newest first otherwise. A
 * null directory counts as DateTime.MinValue, so nulls sort first when ascending and last when
 * descending. Equal times return 0.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyleNor.GeoModel.Persistence
{
    class CTimeComparer : IComparer<DirectoryInfo>
    {
        private bool _Ascending;

        public CTimeComparer(bool p_Ascending)
        {
            _Ascending = p_Ascending;
        }

        public int Compare(DirectoryInfo p_DirectoryInfo1, DirectoryInfo p_DirectoryInfo2)
        {
            // The null check lets lists containing null entries be sorted without throwing.
            DateTime time1 = p_DirectoryInfo1 == null ? DateTime.MinValue : p_DirectoryInfo1.LastWriteTimeUtc;
            DateTime time2 = p_DirectoryInfo2 == null ? DateTime.MinValue : p_DirectoryInfo2.LastWriteTimeUtc;

            if (_Ascending)
            {
                if (time1 > time2) return 1;
                else if (time1 < time2) return -1;
            }
            else
            {
                if (time1 > time2) return -1;
                else if (time1 < time2) return 1;
            }
            return 0;

        }
    }
}
