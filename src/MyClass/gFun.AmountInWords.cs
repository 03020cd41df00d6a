using System;
using System.Globalization;

namespace seltalor.MyClass
{
    internal partial class gFun
    {
        /// <summary>
        /// The amount in words for printed documents, e.g. 12.5 as 壹拾贰元伍角 (two decimal places
        /// are kept, as AmountInwordsClass reads them).
        /// </summary>
        public static string AmountInWords(decimal decAmount)
        {
            return AmountInwordsClass.ToAmountInwords(Math.Round(decAmount, 2).ToString("0.00", CultureInfo.InvariantCulture));
        }
    }
}
