using System;
using System.Collections.Generic;

namespace seltalor.MyClass
{
    class AmountInwordsClass
    {
         public static string ToAmountInwords(string strAmount)
        {
            string strRet = null;
            bool blnNegative = false;
            if (strAmount.Trim().Substring(0, 1) == "-")
            {
                strAmount = strAmount.Trim().Remove(0, 1);
                blnNegative = true;
            }                       
            string D = null, DD = null, V = null;
            int K = 0;
            D = strAmount;
            K = 1;
            V = "";

            while (K <= D.Length)
            {
                switch ((D.Substring(D.Length - K, 1)))
                {
                    case ".":
                        DD = "元";
                        break;
                    case "0":
                        DD = "零";
                        break;
                    case "1":
                        DD = "壹";
                        break;
                    case "2":
                        DD = "贰";
                        break;
                    case "3":
                        DD = "叁";
                        break;
                    case "4":
                        DD = "肆";
                        break;
                    case "5":
                        DD = "伍";
                        break;
                    case "6":
                        DD = "陆";
                        break;
                    case "7":
                        DD = "柒";
                        break;
                    case "8":
                        DD = "捌";
                        break;
                    case "9":
                        DD = "玖";
                        break;
                }

                switch (K)
                {
                    case 1:
                        DD = DD + "分";
                        break;
                    case 2:
                        DD = DD + "角";
                        break;
                    case 3:
                        DD = DD + "" ?? "";
                        break;
                    case 4:
                        DD = DD + "" ?? "";
                        break;
                    case 5:
                        DD = DD + "拾";
                        break;
                    case 6:
                        DD = DD + "佰";
                        break;
                    case 7:
                        DD = DD + "仟";
                        break;
                    case 8:
                        DD = DD + "万";
                        break;
                    case 9:
                        DD = DD + "拾";
                        break;
                    case 10:
                        DD = DD + "佰";
                        break;
                    case 11:
                        DD = DD + "仟";
                        break;
                    case 12:
                        DD = DD + "亿";
                        break;
                    case 13:
                        DD = DD + "拾";
                        break;
                    case 14:
                        DD = DD + "佰";
                        break;
                    case 15:
                        DD = DD + "仟";
                        break;
                    case 16:
                        DD = DD + "万";
                        break;
                    default:
                        DD = DD + "" ?? "";
                        break;
                }
                V = DD + V;
                K = K + 1;
            }
            V = V.Replace("零拾", "零");
            V = V.Replace("零佰", "零");
            V = V.Replace("零仟", "零");
            V = V.Replace("零零零", "零");
            V = V.Replace("零零", "零");
            V = V.Replace("零角零分", "整");
            V = V.Replace("零分", "整");
            V = V.Replace("零角", "零");
            V = V.Replace("零亿零万零元", "亿元");
            V = V.Replace("亿零万零元", "亿元");
            V = V.Replace("零亿零万", "亿");
            V = V.Replace("零万零元", "万元");
            V = V.Replace("零亿", "亿");
            V = V.Replace("零万", "万");
            V = V.Replace("零元", "元");
            V = V.Replace("零零", "零");
            //* 对付那些特殊专用token的   
            if ((V.Substring(0, 1) == "元"))
                V = V.Substring(1, V.Length - 1);
            if ((V.Substring(0, 1) == "零"))
                V = V.Substring(1, V.Length - 1);
            if ((V.Substring(0, 1) == "角"))
                V = V.Substring(1, V.Length - 1);
            if ((V.Substring(0, 1) == "分"))
                V = V.Substring(1, V.Length - 1);
            if ((V.Substring(0, 1) == "整"))
                V = "零元整";

            strRet = V;
            if (blnNegative)
            {
                return "负" + strRet;
            }
            else
            {
                return strRet;
            }
     
        }
    }

}
