/*
 * Observable list type that YesNoClass stores as the YesNoSource resource.
 */
using System.Collections.ObjectModel;

namespace seltalor.MyClass {
    public class YesNoCollection : ObservableCollection<YesNoClass> {
    }
}
