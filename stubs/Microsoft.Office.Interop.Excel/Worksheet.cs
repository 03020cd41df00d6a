// Stand-in for Excel's _Worksheet and Worksheet (Microsoft.Office.Interop.Excel).
// Excel is a host program and is not available here. A worksheet is the NPOI sheet of its
// workbook; Cells, Rows, Range[...], get_Range and UsedRange give Range objects over it.
using System;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class _Worksheet
    {
        internal readonly Workbook Parent;
        internal readonly ISheet Sheet;

        internal _Worksheet(Workbook parent, ISheet sheet)
        {
            Parent = parent;
            Sheet = sheet;
        }

        internal int MaxRow { get { return Sheet.Workbook.SpreadsheetVersion.MaxRows; } }
        internal int MaxCol { get { return Sheet.Workbook.SpreadsheetVersion.MaxColumns; } }

        public Application Application { get { return Parent.Application; } }

        public string Name { get { return Sheet.SheetName; } }

        /// <summary>All cells of the sheet; Cells[row, col] is one cell (col a number or a letter).</summary>
        public Range Cells { get { return new Range(this, 1, 1, MaxRow, MaxCol, RangeKind.Cells); } }

        /// <summary>All rows of the sheet; Rows[i] is row i.</summary>
        public Range Rows { get { return new Range(this, 1, 1, MaxRow, MaxCol, RangeKind.Rows); } }

        /// <summary>All columns of the sheet; Columns[i] is column i.</summary>
        public Range Columns { get { return new Range(this, 1, 1, MaxRow, MaxCol, RangeKind.Columns); } }

        /// <summary>Range["A1"], Range["A1:B2"], Range["C:C"], Range[cell1, cell2].</summary>
        public RangeIndexer Range { get { return new RangeIndexer(this); } }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            return new RangeIndexer(this)[Cell1, Cell2];
        }

        /// <summary>From the first to the last row and column holding a cell.</summary>
        public Range UsedRange
        {
            get
            {
                if (Sheet.PhysicalNumberOfRows == 0)
                    return new Range(this, 1, 1, 1, 1, RangeKind.Cells);
                int firstCol = int.MaxValue, lastCol = 0;
                for (int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++)
                {
                    IRow row = Sheet.GetRow(r);
                    if (row == null || row.FirstCellNum < 0) continue;
                    firstCol = Math.Min(firstCol, row.FirstCellNum + 1);
                    lastCol = Math.Max(lastCol, (int)row.LastCellNum);
                }
                if (lastCol == 0) { firstCol = 1; lastCol = 1; }
                return new Range(this, Sheet.FirstRowNum + 1, firstCol, Sheet.LastRowNum + 1, lastCol, RangeKind.Cells);
            }
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook parent, ISheet sheet) : base(parent, sheet)
        {
        }
    }

    /// <summary>The indexed Range property of a worksheet.</summary>
    public class RangeIndexer
    {
        private readonly _Worksheet mSheet;

        internal RangeIndexer(_Worksheet sheet)
        {
            mSheet = sheet;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Range a = ToRange(Cell1);
                if (Cell2 == null || Cell2 is System.Reflection.Missing)
                    return a;
                Range b = ToRange(Cell2);
                return new Range(mSheet, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2), RangeKind.Cells);
            }
        }

        private Range ToRange(object cell)
        {
            if (cell is Range)
                return (Range)cell;
            string text = cell.ToString().Replace("$", "").ToUpperInvariant();
            string[] parts = text.Split(':');
            int r1, c1, r2, c2;
            Parse(parts[0], out r1, out c1);
            if (parts.Length > 1) Parse(parts[1], out r2, out c2); else { r2 = r1; c2 = c1; }
            // "C:C" names whole columns, "5:6" whole rows.
            RangeKind kind = RangeKind.Cells;
            if (r1 == 0) { r1 = 1; r2 = mSheet.MaxRow; kind = RangeKind.Columns; }
            if (c1 == 0) { c1 = 1; c2 = mSheet.MaxCol; kind = RangeKind.Rows; }
            return new Range(mSheet, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2), kind);
        }

        private static void Parse(string a1, out int row, out int col)
        {
            int i = 0;
            col = 0;
            while (i < a1.Length && char.IsLetter(a1[i]))
            {
                col = col * 26 + (a1[i] - 'A' + 1);
                i++;
            }
            row = i < a1.Length ? int.Parse(a1.Substring(i)) : 0;
        }
    }
}
