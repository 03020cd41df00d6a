// Stand-in for Excel's Workbook and Sheets (Microsoft.Office.Interop.Excel).
// Excel is a host program and is not available here. A Workbook is the NPOI workbook of the file
// opened; Save/SaveAs write it back through NPOI, PrintOut prints nothing.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly IWorkbook Book;
        private readonly List<Worksheet> mSheets = new List<Worksheet>();

        internal Workbook(Application app, string fileName)
        {
            Application = app;
            FullName = Path.GetFullPath(fileName);
            // The file is read into memory and closed, so Save can write to the same path.
            byte[] bytes = File.ReadAllBytes(FullName);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                if (FullName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                    Book = new HSSFWorkbook(ms);
                else
                    Book = new XSSFWorkbook(ms);
            }
            for (int i = 0; i < Book.NumberOfSheets; i++)
                mSheets.Add(new Worksheet(this, Book.GetSheetAt(i)));
            Sheets = new Sheets(mSheets);
        }

        public Application Application { get; private set; }

        public string FullName { get; private set; }

        public Sheets Sheets { get; private set; }

        public Sheets Worksheets { get { return Sheets; } }

        public void Save()
        {
            Write(FullName);
        }

        public void SaveAs(string Filename, params object[] options)
        {
            FullName = Path.GetFullPath(Filename);
            Write(FullName);
        }

        /// <summary>Close(SaveChanges, Filename, RouteWorkbook): saves first when SaveChanges is true.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                if (Filename is string)
                    SaveAs((string)Filename);
                else
                    Save();
            }
            Application.Workbooks.Items.Remove(this);
        }

        /// <summary>No printer is driven without Excel: prints nothing.</summary>
        public void PrintOut(params object[] args)
        {
        }

        private void Write(string path)
        {
            foreach (Worksheet ws in mSheets)
                ws.Sheet.ForceFormulaRecalculation = true;
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                Book.Write(fs, true);
            }
        }
    }

    public class Sheets
    {
        private readonly List<Worksheet> mItems;

        internal Sheets(List<Worksheet> items)
        {
            mItems = items;
        }

        /// <summary>Sheets[1] is the first sheet; a string picks the sheet by name.</summary>
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public dynamic this[object Index]
        {
            get { return get_Item(Index); }
        }

        public object get_Item(object Index)
        {
            if (Index is string)
                return mItems.Find(s => s.Name == (string)Index);
            return mItems[Convert.ToInt32(Index) - 1];
        }

        public int Count { get { return mItems.Count; } }
    }
}
