/*
 * Converts a decimal amount string into Chinese uppercase financial numerals. A single loop reads
 * the string from its last character backwards, turns each digit into its numeral and adds the
 * unit for that position. A fixed chain of replacements then collapses runs of zeros and redundant
 * units, and a few checks tidy the first character. A minus sign is stripped first and expressed
 * again at the end.
 */
using System;
using System.Collections.Generic;

namespace seltalor.MyClass
{
    class AmountInwordsClass
    {
         /// <summary>
         /// Expects exactly two decimal places, as in "1234.50", because units are assigned by
         /// position from the right: positions 1 and 2 are the fractional digits, and position 3
         /// must be the point. Digits beyond position 16 get no unit.
         /// </summary>
         public static string ToAmountInwords(string strAmount)
        {
            bool blnNegative = false;
            // An empty or all-blank string throws here, since Substring(0, 1) needs at least one
            // character.
            if (strAmount.Trim().Substring(0, 1) == "-")
            {
                strAmount = strAmount.Trim().Remove(0, 1);
                blnNegative = true;
            }                       
            string strWord = null, strWords = null;
            int intPos = 0;
            intPos = 1;
            strWords = "";

            while (intPos <= strAmount.Length)
            {
                switch ((strAmount.Substring(strAmount.Length - intPos, 1)))
                {
                    case ".":
                        strWord = "元";
                        break;
                    case "0":
                        strWord = "零";
                        break;
                    case "1":
                        strWord = "壹";
                        break;
                    case "2":
                        strWord = "贰";
                        break;
                    case "3":
                        strWord = "叁";
                        break;
                    case "4":
                        strWord = "肆";
                        break;
                    case "5":
                        strWord = "伍";
                        break;
                    case "6":
                        strWord = "陆";
                        break;
                    case "7":
                        strWord = "柒";
                        break;
                    case "8":
                        strWord = "捌";
                        break;
                    case "9":
                        strWord = "玖";
                        break;
                }

                // The point at position 3 already became 元 above, and the ones digit at position 4
                // needs no unit. Positions 8 and 16 add 万 and 12 adds 亿, so each group of four
                // integer digits repeats 拾, 佰, 仟.
                switch (intPos)
                {
                    case 1:
                        strWord = strWord + "分";
                        break;
                    case 2:
                        strWord = strWord + "角";
                        break;
                    case 3:
                        strWord = strWord + "" ?? "";
                        break;
                    case 4:
                        strWord = strWord + "" ?? "";
                        break;
                    case 5:
                        strWord = strWord + "拾";
                        break;
                    case 6:
                        strWord = strWord + "佰";
                        break;
                    case 7:
                        strWord = strWord + "仟";
                        break;
                    case 8:
                        strWord = strWord + "万";
                        break;
                    case 9:
                        strWord = strWord + "拾";
                        break;
                    case 10:
                        strWord = strWord + "佰";
                        break;
                    case 11:
                        strWord = strWord + "仟";
                        break;
                    case 12:
                        strWord = strWord + "亿";
                        break;
                    case 13:
                        strWord = strWord + "拾";
                        break;
                    case 14:
                        strWord = strWord + "佰";
                        break;
                    case 15:
                        strWord = strWord + "仟";
                        break;
                    case 16:
                        strWord = strWord + "万";
                        break;
                    default:
                        strWord = strWord + "" ?? "";
                        break;
                }
                // Prepending keeps the output in reading order although digits are visited right
                // to left. For "10.05" the passes give 伍分, 零角, 元, 零 and 壹拾, so the text before
                // cleanup is 壹拾零元零角伍分.
                strWords = strWord + strWords;
                intPos = intPos + 1;
            }
            // Order matters: zero-plus-unit pairs become bare zeros first so the later patterns
            // can match. Continuing "10.05", 零角 becomes 零 and 零元 becomes 元, yielding 壹拾元零伍分.
            strWords = strWords.Replace("零拾", "零");
            strWords = strWords.Replace("零佰", "零");
            strWords = strWords.Replace("零仟", "零");
            strWords = strWords.Replace("零零零", "零");
            strWords = strWords.Replace("零零", "零");
            strWords = strWords.Replace("零角零分", "整");
            strWords = strWords.Replace("零分", "整");
            strWords = strWords.Replace("零角", "零");
            strWords = strWords.Replace("零亿零万零元", "亿元");
            strWords = strWords.Replace("亿零万零元", "亿元");
            strWords = strWords.Replace("零亿零万", "亿");
            strWords = strWords.Replace("零万零元", "万元");
            strWords = strWords.Replace("零亿", "亿");
            strWords = strWords.Replace("零万", "万");
            strWords = strWords.Replace("零元", "元");
            strWords = strWords.Replace("零零", "零");
            //* 对付那些特殊专用token的   
            if ((strWords.Substring(0, 1) == "元"))
                strWords = strWords.Substring(1, strWords.Length - 1);
            if ((strWords.Substring(0, 1) == "零"))
                strWords = strWords.Substring(1, strWords.Length - 1);
            if ((strWords.Substring(0, 1) == "角"))
                strWords = strWords.Substring(1, strWords.Length - 1);
            if ((strWords.Substring(0, 1) == "分"))
                strWords = strWords.Substring(1, strWords.Length - 1);
            // Only a zero amount reduces to a lone 整. For "0.00", 零元零角零分 becomes 零元整, then 元整,
            // then 整 once the leading 元 is dropped, and is rewritten to the fixed zero phrase.
            if ((strWords.Substring(0, 1) == "整"))
                strWords = "零元整";

            if (blnNegative)
            {
                // The sign was removed before conversion, so 负 is prepended to the finished words.
                return "负" + strWords;
            }
            else
            {
                return strWords;
            }
     
        }
    }

}
