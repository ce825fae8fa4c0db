using System;
using System.Collections.Generic;
using System.IO;
using Proto.Core.Utilities;
using Proto.libs.NumericStringComparer;

namespace Proto.Core.Controls
{
    /// <summary>
    /// Orders a list's elements by its SortType and SortOrder: drives, then folders, then files,
    /// names compared with numbers in their value order.
    /// </summary>
    public class ElementListComparator : IComparer<ListElement>
    {
        private readonly ElementList list;

        public ElementListComparator(ElementList list)
        {
            this.list = list;
        }

        public int Compare(ListElement a, ListElement b)
        {
            int byType = Rank(a.Type).CompareTo(Rank(b.Type));
            if (byType != 0)
                return byType;

            int result = 0;
            switch (list.SortType)
            {
                case ProtoSortType.Extension:
                    result = string.Compare(PathOperator.GetExtension(a.Name), PathOperator.GetExtension(b.Name), StringComparison.OrdinalIgnoreCase);
                    break;
                case ProtoSortType.ModificationDate:
                    result = Info(a, i => i.LastWriteTime).CompareTo(Info(b, i => i.LastWriteTime));
                    break;
                case ProtoSortType.CreateDate:
                    result = Info(a, i => i.CreationTime).CompareTo(Info(b, i => i.CreationTime));
                    break;
                case ProtoSortType.LastAccessDate:
                    result = Info(a, i => i.LastAccessTime).CompareTo(Info(b, i => i.LastAccessTime));
                    break;
                case ProtoSortType.Size:
                    result = Length(a).CompareTo(Length(b));
                    break;
            }
            if (result == 0)
                result = StringLogicalComparer.Compare(a.Name ?? "", b.Name ?? "");

            return list.SortOrder == ProtoSortOrder.Descending ? -result : result;
        }

        private static int Rank(ListElementType type)
        {
            return type == ListElementType.Drive ? 0 : type == ListElementType.Directory ? 1 : 2;
        }

        private static DateTime Info(ListElement e, Func<FileSystemInfo, DateTime> date)
        {
            try
            {
                FileSystemInfo info = e.Type == ListElementType.File ? (FileSystemInfo)new FileInfo(e.Path) : new DirectoryInfo(e.Path);
                return date(info);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        private static long Length(ListElement e)
        {
            try
            {
                return e.Type == ListElementType.File ? new FileInfo(e.Path).Length : 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
