namespace seltalor.MyClass
{
    /// <summary>
    /// One id/text pair for combo boxes and lists (bound by "id" and "text").
    /// </summary>
    public class IDTextClass
    {
        public string id { get; set; }
        public string text { get; set; }
    }
}
