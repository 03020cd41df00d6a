using System.Collections.ObjectModel;

namespace seltalor.MyClass {
    /// <summary>
    /// A named subclass so the warehouse list can be looked up as a typed application resource
    /// ("WarehouseSource").
    /// </summary>
    public class WarehouseCollection : ObservableCollection<WarehouseClass> {
    }
}
