using System.Collections.ObjectModel;

namespace seltalor.MyClass {
    /// <summary>
    /// The expense categories as an application resource ("KeyExpenseCategory").
    /// </summary>
    public class ExpenseCollection : ObservableCollection<IncomeExpenseClass> {
    }
}
