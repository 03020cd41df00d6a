// Stand-in for Excel's Application, Workbooks and Dialogs (Microsoft.Office.Interop.Excel).
// Excel is a host program and is not available here. This Application opens workbooks through
// NPOI (Workbooks.Open), keeps their cells in memory, and shows and prints nothing: Visible,
// DisplayAlerts and the dialogs only store or accept what the program sets.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application : _Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            Dialogs = new Dialogs();
        }
    }

    /// <summary>The members of an Excel application (Application derives from it, as in Excel).</summary>
    public class _Application
    {

        public Workbooks Workbooks { get; protected set; }

        public Dialogs Dialogs { get; protected set; }

        /// <summary>The application itself, as Range.Application and Application.Application give it.</summary>
        public Application Application { get { return (Application)this; } }

        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; } = true;

        /// <summary>No Excel window exists: 0.</summary>
        public int Hwnd { get { return 0; } }

        /// <summary>Closes the workbooks without saving.</summary>
        public void Quit()
        {
            Workbooks.Items.Clear();
        }
    }

    public class Workbooks
    {
        private readonly Application mApp;
        internal readonly List<Workbook> Items = new List<Workbook>();

        internal Workbooks(Application app)
        {
            mApp = app;
        }

        /// <summary>
        /// Reads the .xlsx/.xls file through NPOI. The further Excel options (update links, read
        /// only, format, password ...) are accepted and ignored.
        /// </summary>
        public Workbook Open(string Filename, params object[] options)
        {
            Workbook wb = new Workbook(mApp, Filename);
            Items.Add(wb);
            return wb;
        }

        public int Count { get { return Items.Count; } }
    }

    public class Dialogs
    {
        public Dialog this[XlBuiltInDialog index]
        {
            get { return new Dialog(); }
        }
    }

    public class Dialog
    {
        /// <summary>No dialog can be shown without Excel: returns true as if confirmed.</summary>
        public bool Show(params object[] args)
        {
            return true;
        }
    }
}
