using System.Collections.Generic;
using System.IO;

namespace IxviVex
{
    /// <summary>
    /// Orders files by last write time, oldest first.
    /// </summary>
    class SortFileInfo_ByModifiedDate : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            return x.LastWriteTime.CompareTo(y.LastWriteTime);
        }
    }
}
