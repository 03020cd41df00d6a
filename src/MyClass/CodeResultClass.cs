/*
 * Holds a found flag paired with a code string.
 */
namespace seltalor.MyClass
{
    class CodeResultClass
    {
        public bool IsFound { get; set; }
        public string Code { get; set; }
    }
}
