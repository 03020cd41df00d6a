/*
 * Holds five names paired by number with five visibility flags; names start as null and flags as
 * false, so nothing is shown until set.
 */
namespace seltalor.MyClass
{
    public class CustomFiledNameAndVisible
    {
        public string name1 { get; set; } = null;
        public string name2 { get; set; } = null;
        public string name3 { get; set; } = null;
        public string name4 { get; set; } = null;
        public string name5 { get; set; } = null;
        public bool is_visible1 { get; set; } = false;
        public bool is_visible2 { get; set; } = false;
        public bool is_visible3 { get; set; } = false;
        public bool is_visible4 { get; set; } = false;
        public bool is_visible5 { get; set; } = false;
    }
}
