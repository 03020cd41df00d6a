/*
 * Checks gFun.AmountInWords against amounts written out in Chinese characters, covering negative,
 * zero, inner-zero and hundred-million cases.
 */
using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>The amount in words that the printed documents carry (gFun.AmountInWords).</summary>
    public class AmountInWordsTests
    {
        [Theory]
        [InlineData("1234.5", "壹仟贰佰叁拾肆元伍角整")]
        [InlineData("100205.07", "壹拾万零贰佰零伍元零柒分")]
        [InlineData("-12", "负壹拾贰元整")]
        [InlineData("0", "零元整")]
        [InlineData("300000000", "叁亿元整")]
        public void PrintedAmountInWords(string strAmount, string strExpected)
        {
            // Invariant culture keeps '.' as the decimal point whatever the machine's culture.
            Assert.Equal(strExpected, gFun.AmountInWords(decimal.Parse(strAmount, System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
