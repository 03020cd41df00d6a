// Stand-in for the enumerations of the Microsoft Excel object library (Microsoft.Office.Interop.Excel).
// Excel is a host program and is not available here; only the values the program uses are listed,
// with Excel's numbers.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
    }

    public enum XlDeleteShiftDirection
    {
        xlShiftUp = -4162,
    }

    public enum XlInsertShiftDirection
    {
        xlShiftDown = -4121,
    }

    public enum XlBuiltInDialog
    {
        xlDialogPrintPreview = 222,
    }

    public enum XlPageBreak
    {
        xlPageBreakManual = -4135,
        xlPageBreakNone = -4142,
    }

    public enum XlSearchDirection
    {
        xlNext = 1,
    }
}
