using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The goods category tree tags its items "id-level-issys"; the goods list and the goods picker
    /// take them apart with gFun.SeparateStr.
    /// </summary>
    public class CategoryTagTests
    {
        [Fact]
        public void CategoryTagPartsAndMissingParts()
        {
            Assert.Equal("12", gFun.SeparateStr("12-2-1", 0, '-'));
            Assert.Equal("1", gFun.SeparateStr("12-2-1", 2, '-'));
            Assert.Null(gFun.SeparateStr("12-2-1", 3, '-'));
            Assert.Null(gFun.SeparateStr(null, 0, '-'));
        }
    }
}
