// Stand-in for Excel's Range and Font (Microsoft.Office.Interop.Excel).
// Excel is a host program and is not available here. A Range is a block of cells of an NPOI sheet
// (rows R1..R2, columns C1..C2, 1-based). Value/Value2 read and write the cells; Insert, Delete
// and Copy work on whole rows (the way the program uses them: EntireRow and Rows[i]); Find and
// FindNext search the cell texts; MergeCells, HorizontalAlignment, Font.Bold, Hidden and
// PageBreak are applied to the sheet.
using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeKind { Cells, Rows, Columns }

    public class Range
    {
        internal readonly _Worksheet Ws;
        internal readonly int R1, C1, R2, C2;
        internal readonly RangeKind Kind;
        private object mHorizontalAlignment;

        internal Range(_Worksheet ws, int r1, int c1, int r2, int c2, RangeKind kind)
        {
            Ws = ws; R1 = r1; C1 = c1; R2 = r2; C2 = c2; Kind = kind;
        }

        private ISheet Sheet { get { return Ws.Sheet; } }

        public Application Application { get { return Ws.Application; } }

        public _Worksheet Worksheet { get { return Ws; } }

        public int Row { get { return R1; } }

        public int Column { get { return C1; } }

        /// <summary>Absolute address of the top-left cell, such as $B$3.</summary>
        public string Address { get { return "$" + CellReference.ConvertNumToColString(C1 - 1) + "$" + R1; } }

        /// <summary>Rows.Count is the number of rows, Columns.Count the number of columns, else cells.</summary>
        public int Count
        {
            get
            {
                if (Kind == RangeKind.Rows) return R2 - R1 + 1;
                if (Kind == RangeKind.Columns) return C2 - C1 + 1;
                return (R2 - R1 + 1) * (C2 - C1 + 1);
            }
        }

        public Range Rows { get { return new Range(Ws, R1, C1, R2, C2, RangeKind.Rows); } }

        public Range Columns { get { return new Range(Ws, R1, C1, R2, C2, RangeKind.Columns); } }

        public Range Cells { get { return new Range(Ws, R1, C1, R2, C2, RangeKind.Cells); } }

        public Range EntireRow { get { return new Range(Ws, R1, 1, R2, Ws.MaxCol, RangeKind.Rows); } }

        public Range EntireColumn { get { return new Range(Ws, 1, C1, Ws.MaxRow, C2, RangeKind.Columns); } }

        /// <summary>
        /// Rows[i] is the i-th row, Columns[i] the i-th column, otherwise [row, col] is one cell
        /// counted from the top-left cell (col a number or a column letter); one index counts
        /// across the row, then down.
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int i = Convert.ToInt32(RowIndex);
                bool noCol = ColumnIndex == null || ColumnIndex is System.Reflection.Missing;
                if (Kind == RangeKind.Rows && noCol)
                    return new Range(Ws, R1 + i - 1, C1, R1 + i - 1, C2, RangeKind.Rows);
                if (Kind == RangeKind.Columns && noCol)
                    return new Range(Ws, R1, C1 + i - 1, R2, C1 + i - 1, RangeKind.Columns);
                int r, c;
                if (noCol)
                {
                    int width = C2 - C1 + 1;
                    r = R1 + (i - 1) / width;
                    c = C1 + (i - 1) % width;
                }
                else
                {
                    r = R1 + i - 1;
                    c = C1 + ColumnNumber(ColumnIndex) - 1;
                }
                return new Range(Ws, r, c, r, c, RangeKind.Cells);
            }
            set
            {
                // Cells[row, col] = x sets the value of that cell.
                object target = this[RowIndex, ColumnIndex];
                ((Range)target).Value2 = value;
            }
        }

        internal static int ColumnNumber(object col)
        {
            string s = col as string;
            if (s == null)
                return Convert.ToInt32(col);
            int n = 0;
            foreach (char ch in s.ToUpperInvariant())
                n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        // ---- values ----

        /// <summary>Value of the top-left cell (a date cell gives DateTime); setting fills every cell.</summary>
        public object Value
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        /// <summary>As Value, but a date cell gives its serial number.</summary>
        public object Value2
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>Lower-case spelling some callers use through late binding.</summary>
        public object value
        {
            get { return Value; }
            set { Value = value; }
        }

        /// <summary>Lower-case spelling some callers use through late binding.</summary>
        public object value2
        {
            get { return Value2; }
            set { Value2 = value; }
        }

        private object GetValue(bool asDate)
        {
            ICell cell = Sheet.GetRow(R1 - 1)?.GetCell(C1 - 1);
            return CellValue(cell, asDate);
        }

        internal static object CellValue(ICell cell, bool asDate)
        {
            if (cell == null) return null;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    if (asDate && DateUtil.IsCellDateFormatted(cell))
                        return cell.DateCellValue;
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.Error:
                    return (int)cell.ErrorCellValue;
                default:
                    return null;
            }
        }

        private void SetValue(object v)
        {
            // A two-dimensional array fills the range cell by cell, from its top-left cell.
            Array block = v as Array;
            if (block != null && block.Rank == 2)
            {
                for (int i = 0; i < block.GetLength(0) && R1 + i <= R2; i++)
                    for (int j = 0; j < block.GetLength(1) && C1 + j <= C2; j++)
                        SetCell(GetOrCreateCell(R1 + i, C1 + j), block.GetValue(i, j));
                return;
            }
            int lastCol = Math.Min(C2, C1 + 16383);
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= lastCol; c++)
                    SetCell(GetOrCreateCell(r, c), v);
        }

        private static void SetCell(ICell cell, object v)
        {
            if (v == null || (v is string && ((string)v).Length == 0))
                cell.SetBlank();
            else if (v is string)
            {
                string s = (string)v;
                if (s.Length > 1 && s[0] == '=')
                {
                    try { cell.SetCellFormula(s.Substring(1)); return; }
                    catch (Exception) { }
                }
                cell.SetCellValue(s);
            }
            else if (v is bool)
                cell.SetCellValue((bool)v);
            else if (v is DateTime)
                cell.SetCellValue((DateTime)v);
            else if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long || v is ulong
                || v is float || v is double || v is decimal)
                cell.SetCellValue(Convert.ToDouble(v));
            else
                cell.SetCellValue(v.ToString());
        }

        private ICell GetOrCreateCell(int r, int c)
        {
            IRow row = Sheet.GetRow(r - 1) ?? Sheet.CreateRow(r - 1);
            return row.GetCell(c - 1) ?? row.CreateCell(c - 1);
        }

        // ---- layout ----

        /// <summary>Hidden state of whole columns (EntireColumn) or whole rows (EntireRow).</summary>
        public bool Hidden
        {
            get
            {
                if (Kind == RangeKind.Columns)
                    return Sheet.IsColumnHidden(C1 - 1);
                IRow row = Sheet.GetRow(R1 - 1);
                return row != null && row.ZeroHeight;
            }
            set
            {
                if (Kind == RangeKind.Columns)
                {
                    for (int c = C1; c <= C2; c++)
                        Sheet.SetColumnHidden(c - 1, value);
                }
                else
                {
                    for (int r = R1; r <= R2; r++)
                        (Sheet.GetRow(r - 1) ?? Sheet.CreateRow(r - 1)).ZeroHeight = value;
                }
            }
        }

        public bool MergeCells
        {
            get
            {
                for (int i = 0; i < Sheet.NumMergedRegions; i++)
                {
                    CellRangeAddress a = Sheet.GetMergedRegion(i);
                    if (a.FirstRow == R1 - 1 && a.FirstColumn == C1 - 1 && a.LastRow == R2 - 1 && a.LastColumn == C2 - 1)
                        return true;
                }
                return false;
            }
            set
            {
                if (value && !MergeCells && (R1 != R2 || C1 != C2))
                    Sheet.AddMergedRegion(new CellRangeAddress(R1 - 1, R2 - 1, C1 - 1, C2 - 1));
            }
        }

        /// <summary>Centre alignment (xlHAlignCenter) is applied to the cells; the value is kept.</summary>
        public object HorizontalAlignment
        {
            get { return mHorizontalAlignment; }
            set
            {
                mHorizontalAlignment = value;
                if (value is XlHAlign && (XlHAlign)value == XlHAlign.xlHAlignCenter)
                    ChangeStyle(s => s.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center, null);
            }
        }

        public Font Font { get { return new Font(this); } }

        internal void ChangeStyle(Action<ICellStyle> change, Action<IFont> fontChange)
        {
            IWorkbook book = Sheet.Workbook;
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++)
                {
                    ICell cell = GetOrCreateCell(r, c);
                    ICellStyle style = book.CreateCellStyle();
                    style.CloneStyleFrom(cell.CellStyle);
                    change?.Invoke(style);
                    if (fontChange != null)
                    {
                        IFont old = cell.CellStyle.GetFont(book);
                        IFont f = book.CreateFont();
                        f.FontName = old.FontName;
                        f.FontHeight = old.FontHeight;
                        f.Color = old.Color;
                        f.IsItalic = old.IsItalic;
                        f.IsBold = old.IsBold;
                        fontChange(f);
                        style.SetFont(f);
                    }
                    cell.CellStyle = style;
                }
        }

        /// <summary>Fits the height of the range's rows: the rows go back to the default height.</summary>
        public object AutoFit()
        {
            for (int r = R1; r <= Math.Min(R2, Sheet.LastRowNum + 1); r++)
            {
                IRow row = Sheet.GetRow(r - 1);
                if (row != null) row.Height = -1;
            }
            return true;
        }

        /// <summary>
        /// xlPageBreakManual puts a manual page break above the first row of the range, any other
        /// value removes it.
        /// </summary>
        public int PageBreak
        {
            get { return Sheet.IsRowBroken(R1 - 2) ? (int)XlPageBreak.xlPageBreakManual : (int)XlPageBreak.xlPageBreakNone; }
            set
            {
                if (value == (int)XlPageBreak.xlPageBreakManual)
                    Sheet.SetRowBreak(R1 - 2);
                else
                    Sheet.RemoveRowBreak(R1 - 2);
            }
        }

        /// <summary>Makes the top-left cell the active cell of the sheet.</summary>
        public object Select()
        {
            Sheet.SetActive(true);
            Sheet.ActiveCell = new CellAddress(R1 - 1, C1 - 1);
            return true;
        }

        // ---- rows: copy, insert, delete ----

        /// <summary>
        /// With a destination range the rows are copied there at once; without one the rows are
        /// kept in the returned copy, which Insert takes as CopyOrigin.
        /// </summary>
        public object Copy(object Destination = null)
        {
            RowsCopy copy = new RowsCopy(this);
            Range dest = Destination as Range;
            if (dest == null)
                return copy;
            copy.PasteAt(dest.Ws.Sheet, dest.R1);
            return true;
        }

        /// <summary>
        /// Inserts as many whole rows as the range has above its first row (shifting the rows below
        /// down); a copy from Copy() given as CopyOrigin is pasted into them.
        /// </summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            int n = R2 - R1 + 1;
            if (R1 - 1 <= Sheet.LastRowNum)
                Sheet.ShiftRows(R1 - 1, Sheet.LastRowNum, n, true, false);
            RowsCopy copy = CopyOrigin as RowsCopy;
            if (copy != null)
                copy.PasteAt(Sheet, R1);
            return true;
        }

        /// <summary>Deletes the range's whole rows, moving the rows below up.</summary>
        public object Delete(object Shift = null)
        {
            int n = R2 - R1 + 1;
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                CellRangeAddress a = Sheet.GetMergedRegion(i);
                if (a.FirstRow >= R1 - 1 && a.LastRow <= R2 - 1)
                    Sheet.RemoveMergedRegion(i);
            }
            for (int r = R1; r <= R2; r++)
            {
                IRow row = Sheet.GetRow(r - 1);
                if (row != null) Sheet.RemoveRow(row);
            }
            if (R2 <= Sheet.LastRowNum)
                Sheet.ShiftRows(R2, Sheet.LastRowNum, -n, true, false);
            return true;
        }

        // ---- search ----

        private static string mLastWhat;

        /// <summary>First cell of the range (row by row) whose text contains What; null when none.</summary>
        public Range Find(object What, params object[] options)
        {
            mLastWhat = What == null ? "" : What.ToString();
            return Search(mLastWhat, R1, C1 - 1);
        }

        /// <summary>Next cell after After holding the text of the last Find, wrapping round; null when none.</summary>
        public Range FindNext(object After = null)
        {
            Range a = After as Range;
            return Search(mLastWhat ?? "", a == null ? R1 : a.R1, a == null ? C1 - 1 : a.C1);
        }

        private Range Search(string what, int afterRow, int afterCol)
        {
            List<Range> hits = new List<Range>();
            int last = Math.Min(R2, Sheet.LastRowNum + 1);
            for (int r = Math.Max(R1, Sheet.FirstRowNum + 1); r <= last; r++)
            {
                IRow row = Sheet.GetRow(r - 1);
                if (row == null) continue;
                foreach (ICell cell in row.Cells)
                {
                    int c = cell.ColumnIndex + 1;
                    if (c < C1 || c > C2) continue;
                    object v = CellValue(cell, false);
                    if (v != null && v.ToString().Contains(what))
                        hits.Add(new Range(Ws, r, c, r, c, RangeKind.Cells));
                }
            }
            foreach (Range h in hits)
                if (h.R1 > afterRow || (h.R1 == afterRow && h.C1 > afterCol))
                    return h;
            return hits.Count > 0 ? hits[0] : null;
        }
    }

    /// <summary>Font of a range; Bold is applied to its cells.</summary>
    public class Font
    {
        private readonly Range mRange;

        internal Font(Range range)
        {
            mRange = range;
        }

        public bool Bold
        {
            get
            {
                ICell cell = mRange.Ws.Sheet.GetRow(mRange.R1 - 1)?.GetCell(mRange.C1 - 1);
                return cell != null && cell.CellStyle.GetFont(mRange.Ws.Sheet.Workbook).IsBold;
            }
            set { mRange.ChangeStyle(null, f => f.IsBold = value); }
        }
    }

    /// <summary>Cells, styles, heights and merged areas of whole rows, as Copy() takes them.</summary>
    internal class RowsCopy
    {
        private readonly List<IRow> mRows = new List<IRow>();
        private readonly List<CellRangeAddress> mMerged = new List<CellRangeAddress>();
        private readonly List<List<KeyValuePair<ICell, object>>> mCells = new List<List<KeyValuePair<ICell, object>>>();

        internal RowsCopy(Range range)
        {
            ISheet sheet = range.Ws.Sheet;
            for (int r = range.R1; r <= range.R2; r++)
            {
                IRow row = sheet.GetRow(r - 1);
                mRows.Add(row);
                List<KeyValuePair<ICell, object>> cells = new List<KeyValuePair<ICell, object>>();
                if (row != null)
                    foreach (ICell cell in row.Cells)
                        cells.Add(new KeyValuePair<ICell, object>(cell,
                            cell.CellType == CellType.Formula ? "=" + cell.CellFormula : Range.CellValue(cell, false)));
                mCells.Add(cells);
            }
            for (int i = 0; i < sheet.NumMergedRegions; i++)
            {
                CellRangeAddress a = sheet.GetMergedRegion(i);
                if (a.FirstRow >= range.R1 - 1 && a.LastRow <= range.R2 - 1)
                    mMerged.Add(new CellRangeAddress(a.FirstRow - (range.R1 - 1), a.LastRow - (range.R1 - 1), a.FirstColumn, a.LastColumn));
            }
        }

        internal void PasteAt(ISheet sheet, int firstRow)
        {
            for (int i = 0; i < mRows.Count; i++)
            {
                IRow target = sheet.GetRow(firstRow - 1 + i) ?? sheet.CreateRow(firstRow - 1 + i);
                if (mRows[i] != null)
                {
                    target.Height = mRows[i].Height;
                    if (mRows[i].RowStyle != null) target.RowStyle = mRows[i].RowStyle;
                }
                foreach (KeyValuePair<ICell, object> kv in mCells[i])
                {
                    ICell cell = target.GetCell(kv.Key.ColumnIndex) ?? target.CreateCell(kv.Key.ColumnIndex);
                    cell.CellStyle = kv.Key.CellStyle;
                    object v = kv.Value;
                    if (v == null) cell.SetBlank();
                    else if (v is string && ((string)v).StartsWith("="))
                    {
                        try { cell.SetCellFormula(((string)v).Substring(1)); }
                        catch (Exception) { cell.SetCellValue((string)v); }
                    }
                    else if (v is string) cell.SetCellValue((string)v);
                    else if (v is double) cell.SetCellValue((double)v);
                    else if (v is bool) cell.SetCellValue((bool)v);
                    else cell.SetCellValue(v.ToString());
                }
            }
            foreach (CellRangeAddress a in mMerged)
                sheet.AddMergedRegion(new CellRangeAddress(a.FirstRow + firstRow - 1, a.LastRow + firstRow - 1, a.FirstColumn, a.LastColumn));
        }
    }
}
