using System.Collections.ObjectModel;

namespace seltalor.MyClass {
    /// <summary>
    /// The income categories as an application resource ("KeyIncomeCategory").
    /// </summary>
    public class IncomeCollection : ObservableCollection<IncomeExpenseClass> {
    }
}
