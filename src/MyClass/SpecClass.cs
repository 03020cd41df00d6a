namespace seltalor.MyClass {
    /// <summary>
    /// A spec value of the goods editor's spec lists (the lists are only emptied so far).
    /// </summary>
    public class SpecClass {
    }
}
