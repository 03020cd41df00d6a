using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;


namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
    }
}
