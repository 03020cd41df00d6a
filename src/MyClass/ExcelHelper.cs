/*
 * Describes the fixed layout of the goods-import Excel sheet and provides helpers for working with
 * Excel. It defines column letters, whole-column ranges, one numeric start column and the title
 * row number. It also holds bracketed field tokens with five plain user-defined titles, a Win32
 * import that maps a window handle to its process id, and a static converter from a 1-based column
 * number to Excel letters. The converter links the two kinds of column constant: passing 28 yields
 * "AB", the column right after the last user-defined column "AA". Only constants and static
 * members appear here, so no instance state is shared.
 */
using AutoUpdaterDotNET;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace seltalor.MyClass {
    partial class ExcelHelper {
        //首页Excel导入商品信息定义
        public const string COLUMN_SINGLE_SPEC_GOODS_IMPORT = "G:G";  //单一规格整列区间
        public const string COLUMN_MULTI_SPEC_GOODS_IMPORT = "H:J";  //多规格整列区间
        public const string COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT = "H:H";  //规格一整列区间
        public const string COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT = "I:I";   //规格二整列区间
        public const string COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT = "J:J";  //规格三整列区间

        /// <summary>
        /// A plain letter names one column, and the matching "X:X" form names that same column as a
        /// whole-column range. Barcode, for example, has both "B" and "B:B", while goods code,
        /// category, brand, name and model have only the plain letter.
        /// </summary>
        public const string COLUMN_GOODS_CODE_GOODS_IMPORT = "A";    //商品编号
        public const string COLUMN_BARCODE_RANGE_GOODS_IMPORT = "B:B"; //条码整列区间
        public const string COLUMN_BARCODE_GOODS_IMPORT = "B";   //条码
        public const string COLUMN_CATEGORY_GOODS_IMPORT = "C";   //分类
        public const string COLUMN_BRAND_NAME_GOODS_IMPORT = "D";    //品牌名称
        public const string COLUMN_GOODS_NAME_GOODS_IMPORT = "E";    //商品名
        public const string COLUMN_MODEL_GOODS_IMPORT = "F";  //型号
        public const string COLUMN_SPEC_GOODS_IMPORT = "G";   // 规格
        public const string COLUMN_MULTI_SPEC1_GOODS_IMPORT = "H";  //多规格一
        public const string COLUMN_MULTI_SPEC2_GOODS_IMPORT = "I";   //多规格二
        public const string COLUMN_MULTI_SPEC3_GOODS_IMPORT = "J";   //多规格三
        /// <summary>
        /// Production place, grade and remark occupy T to V, after the unit and price block K to S
        /// that is declared below. The order of these declarations does not follow the order of the
        /// columns on the sheet.
        /// </summary>
        public const string COLUMN_PRODUCTION_PLACE_GOODS_IMPORT = "T";  //产地
        public const string COLUMN_GRADE_GOODS_IMPORT = "U";   //等级
        public const string COLUMN_REMARK_GOODS_IMPORT = "V";  //备注
        /// <summary>
        /// Columns K to S form the unit block: small unit K, big unit L, conversion rate M, the
        /// three small-unit prices N to P, then the three big-unit prices Q to S.
        /// </summary>
        public const string COLUMN_SMALL_UNIT_GOODS_IMPORT = "K";   //小单位
        public const string COLUMN_BIG_UNIT_GOODS_IMPORT = "L";  //大单位
        public const string COLUMN_CONVERSION_RATE_GOODS_IMPORT = "M";  //换算率
        public const string COLUMN_PURCHASING_PRICE_GOODS_IMPORT = "N";  //采购价小单位
        public const string COLUMN_RETAIL_PRICE_GOODS_IMPORT = "O"; //零售价小单位
        public const string COLUMN_WHOLESALE_PRICE_GOODS_IMPORT = "P";  //批发价小单位
        public const string COLUMN_PURCHASING_PRICE_BIG_UNIT_GOODS_IMPORT = "Q"; //采购价大单位
        public const string COLUMN_RETAIL_PRICE_BIG_UNIT_GOODS_IMPORT = "R"; //零售价大单位
        public const string COLUMN_WHOLESALE_PRICE_BIG_UNIT_GOODS_IMPORT = "S"; //批发价大单位
        /// <summary>
        /// Unlike the other column constants, this one is a 1-based column number rather than a
        /// letter. NumberToExcelColLetter(28) returns "AB", which is the first column after the
        /// user-defined block that ends at AA, the 27th column.
        /// </summary>
        public const int COLUMN_START_NO_INITIAL_DATA_GOODS_IMPORT = 28; //当填写库存或期初应收/应付时，商品导入界面字段开始占用列号
        /// <summary>
        /// Big unit L and conversion rate M are adjacent, so one range covers both columns.
        /// </summary>
        public const string COLUMN_RANGE_BIG_UNIT_GOODS_IMPORT = "L:M";  //大单位区间
        /// <summary>
        /// Q:S covers the big-unit purchasing, retail and wholesale prices, which mirror the
        /// small-unit prices in N:P.
        /// </summary>
        public const string COLUMN_RANGE_PRICE_OF_BIG_UNIT_GOODS_IMPORT = "Q:S";  //大单位价格区间
        /// <summary>
        /// This is a row number, not a column, and it counts from 1 as Excel rows do.
        /// </summary>
        public const int ROW_NO_TITLE_GOODS_IMPORT = 4; //excel模板中标题头出现的行号
        /// <summary>
        /// W:AA spans the five user-defined columns, and each of them also has its own one-column
        /// range and plain letter below. AA is the 27th column, which places the two-letter case
        /// directly before the numeric start column 28.
        /// </summary>
        public const string COLUMN_RANGE_UDF_GOODS_IMPORT = "W:AA"; //自定义区间
        public const string COLUMN_RANGE_UDF1_GOODS_IMPORT = "W:W"; //自定义区间
        public const string COLUMN_RANGE_UDF2_GOODS_IMPORT = "X:X"; //自定义区间
        public const string COLUMN_RANGE_UDF3_GOODS_IMPORT = "Y:Y"; //自定义区间
        public const string COLUMN_RANGE_UDF4_GOODS_IMPORT = "Z:Z"; //自定义区间
        public const string COLUMN_RANGE_UDF5_GOODS_IMPORT = "AA:AA"; //自定义区间
        public const string COLUMN_UDF1_GOODS_IMPORT = "W";  //自定义一
        public const string COLUMN_UDF2_GOODS_IMPORT = "X";  //自定义二
        public const string COLUMN_UDF3_GOODS_IMPORT = "Y";  //自定义三
        public const string COLUMN_UDF4_GOODS_IMPORT = "Z";  //自定义四
        public const string COLUMN_UDF5_GOODS_IMPORT = "AA";  //自定义五

        //字段清单
        private const string FIELD_COMPANY_NAME = "[company_name]"; //企业名称
        /// <summary>
        /// Each token is a snake_case field name wrapped in square brackets. Because the tokens are
        /// private, only code inside ExcelHelper can use them, including code in its other partial
        /// parts.
        /// </summary>
        private const string FIELD_COMPANY_ADDRESS = "[company_address]";  //企业地址
        private const string FIELD_COMPANY_MOBILE = "[company_mobile]";  //企业手机
        private const string FIELD_COMPANY_TEL = "[company_tel]";  //企业电话
        private const string FIELD_CUSTOMER_NAME = "[customer_name]";  //客户名称
        private const string FIELD_CUSTOMER_CONTACT = "[customer_contact]";  //客户联系人
        private const string FIELD_CUSTOMER_TEL = "[customer_tel]";  //客户电话
        private const string FIELD_CUSTOMER_MOBILE = "[customer_mobile]";  //客户手机
        private const string FIELD_CUSTOMER_ADDRESS = "[customer_address]";  //客户地址
        private const string FIELD_CUSTOMER_EMAIL = "[customer_email]";  //客户邮件
        private const string FIELD_VOUCHER_NO = "[voucher_no]";  //单号
        private const string FIELD_TOTAL_VOUCHER = "[total_voucher]";  //单据数量
        private const string FIELD_VOUCHER_NO_OF_SALES_ORDER = "[voucher_no_of_sales_order]";  //销售订单号
        private const string FIELD_VOUCHER_DATE = "[voucher_date]";  //单据日期
        private const string FIELD_VOUCHER_DATE_RANGE = "[voucher_date_range]";  //单据日期区间
        private const string FIELD_VOUCHER_TYPE = "[voucher_type]";  //单别
        private const string FIELD_SALESMAN = "[salesman]";  //销售员
        private const string FIELD_SALES_MOBILE = "[sales_mobile]";  //销售员手机
        private const string FIELD_SALES_EMAIL = "[sales_email]";    //销售员邮箱
        private const string FIELD_INCLUDED_TAX = "[included_tax]";  //含税
        private const string FIELD_TAX_RATE = "[tax_rate]";  //税率
        private const string FIELD_TAX = "[tax]";  //税额
        private const string FIELD_INVOICE_TYPE = "[invoice_type]";  //发票种类
        private const string FIELD_DELIVERY_TYPE = "[delivery_type]";  //发货方式
        private const string FIELD_DELIVERY_DATE = "[delivery_date]";    //发货日期
        private const string FIELD_SN = "[sn]";  //序列号
        private const string FIELD_BRAND = "[brand]";  //品牌
        private const string FIELD_GOODS_CODE = "[goods_code]";  //商品编号
        private const string FIELD_GOODS_INFO = "[goods_info]";  //商品信息
        private const string FIELD_BARCODE = "[barcode]";  //条码
        private const string FIELD_GOODS_NAME = "[goods_name]";  //商品名
        private const string FIELD_MODEL = "[model]";  //型号
        private const string FIELD_SPEC = "[spec]";  //规格
        private const string FIELD_CATEGORY = "[category]";  //分类
        private const string FIELD_WAREHOUSE = "[warehouse]";  //仓库
        private const string FIELD_CURRENT_WAREHOUSE = "[current_warehouse]";  //当前选中的仓库名称
        private const string FIELD_WAREHOUSE_FROM = "[warehouse_from]";  //出库仓库
        private const string FIELD_WAREHOUSE_TO = "[warehouse_to]";  //入库仓库
        private const string FIELD_UNIT = "[unit]";  //单位
        private const string FIELD_QTY = "[qty]";  //数量
        private const string FIELD_UNIT_PRICE = "[unit_price]";  //单价
        private const string FIELD_AMOUNT = "[amount]";  //金额
        private const string FIELD_AMOUNT_DIS = "[amount_dis]";  //优惠后金额
        private const string FIELD_BIG_UNIT = "[big_unit]";  //大单位
        private const string FIELD_CONVERSION_RATE = "[conversion_rate]";  //换算率
        private const string FIELD_QTY_FOR_BIG_UNIT = "[qty_for_big_unit]";  //大单位数量
        private const string FIELD_BRIEF = "[brief]";  //摘要
        private const string FIELD_RELATED_UNIT = "[related_unit]";  //往来单位
        private const string FIELD_ACCOUNT = "[account]";  //账户
        private const string FIELD_INCOME = "[income]";  //收入
        private const string FIELD_EXPENSE = "[expense]";  //支出
        private const string FIELD_TOTAL_INCOME = "[total_income]";  //收入合计
        private const string FIELD_TOTAL_EXPENSE = "[total_expense]";  //支出合计
        private const string FIELD_TOTAL_BALANCE = "[total_balance]";  //结余合计
        private const string FIELD_UNIT_COST = "[unit_cost]";  //商品单位成本
        private const string FIELD_COST_AMOUNT = "[cost_amount]";  //成本金额
        private const string FIELD_GROSS_PROFIT = "[gross_profit]";    //毛利
        private const string FIELD_GROSS_PROFIT_RATE = "[gross_profit_rate]";  //毛利率
        private const string FIELD_TOTAL_COST = "[total_cost]";  //成本合计
        private const string FIELD_TOTAL_GROSS_PROFIT = "[total_gross_profit]";  //毛利合计
        private const string FIELD_TOTAL_GROSS_PROFIT_RATE = "[total_gross_profit_rate]";  //总毛利率
        private const string FIELD_TOTAL_NET_PROFIT = "[total_net_profit]";  //净利合计
        private const string FIELD_GOODS_LOCATION = "[goods_location]";  //商品位置
        private const string FIELD_REMARK = "[remark]";  //备注
        private const string FIELD_UDF1 = "[udf1]";  //自定义一
        private const string FIELD_UDF2 = "[udf2]";  //自定义二
        private const string FIELD_UDF3 = "[udf3]";  //自定义三
        private const string FIELD_UDF4 = "[udf4]";  //自定义四
        private const string FIELD_UDF5 = "[udf5]";  //自定义五
        /// <summary>
        /// These five titles, unlike the bracketed tokens around them, are plain text without
        /// brackets. There is one title for each of the tokens UDF1 to UDF5.
        /// </summary>
        private const string FIELD_UDF1_TITLE = "自定义1";  //自定义一
        private const string FIELD_UDF2_TITLE = "自定义2";  //自定义二
        private const string FIELD_UDF3_TITLE = "自定义3";  //自定义三
        private const string FIELD_UDF4_TITLE = "自定义4";  //自定义四
        private const string FIELD_UDF5_TITLE = "自定义5";  //自定义五
        private const string FIELD_TOTAL_QTY = "[total_qty]";  //数量合计
        private const string FIELD_TOTAL_NUMBER = "[total_number]";  //种类合计
        private const string FIELD_DISCOUNT_RATE = "[discount_rate]";  //整单折扣率 
        private const string FIELD_SUBTOTAL = "[subtotal]";  //合计
        private const string FIELD_OTHER_FEES = "[other_fees]";  //其他费用
        private const string FIELD_TOTAL_AMOUNT_DIS = "[total_amount_dis]";  //优惠后总金额
        private const string FIELD_TOTAL_AMOUNT = "[total_amount]";  //总金额
        private const string FIELD_AMOUNT_IN_WORDS = "[amount_in_words]";  //大写总金额 
        private const string FIELD_THIS_COLLECTION = "[this_collection]";  //本次收款/介入预收款
        private const string FIELD_THIS_PAYMENT = "[this_payment]";  //本次付款
        private const string FIELD_DUE_ADDED = "[due_added]";  //新增欠款
        private const string FIELD_DUE_INITIAL = "[due_initial]";  //期初欠款
        private const string FIELD_DUE_END = "[due_end]";  //期末欠款
        private const string FIELD_TOTAL_DUE = "[total_due]";  //累计欠款
        private const string FIELD_DEPOSIT = "[deposit]";  //上期预交款
        private const string FIELD_SETTLEMENT_ACCOUNT = "[settlement_account]";  //结算账户
        private const string FIELD_TRANSACTION_TIME = "[transaction_time]";  //交易时间
        private const string FIELD_THIS_DEBT = "[this_debt]";  //本次欠款
        private const string FIELD_TOTAL_DEBT = "[total_debt]";  //累计欠款
        private const string FIELD_DESC = "[desc]";  //详情
        private const string FIELD_LENGTH = "[length]";  //长
        private const string FIELD_WIDTH = "[width]";  //宽
        private const string FIELD_HEIGHT = "[height]";  //高
        private const string FIELD_CREATED_BY = "[created_by]";  //创建者
        private const string FIELD_HANDLED_BY = "[handled_by]";  //经手人
        private const string FIELD_MODIFIED_BY = "[modified_by]";  //更正者
        private const string FIELD_STATEMENT_DATE = "[statement_date]";  //对账日期
        private const string FIELD_SUPPLIER_NAME = "[supplier_name]";  //供应商名称
        private const string FIELD_SUPPLIER_CONTACT = "[supplier_contact]";    //供应商联系人
        private const string FIELD_SUPPLIER_TEL = "[supplier_tel]";  //供应商电话
        private const string FIELD_SUPPLIER_MOBILE = "[supplier_mobile]";  //供应商手机
        private const string FIELD_SUPPLIER_ADDRESS = "[supplier_address]";  //供应商地址
        private const string FIELD_SHIP_DATE = "[ship_date]";  //出货日期
        private const string FIELD_BUYER = "[buyer]";  //采购与员/客户
        private const string FIELD_TOTAL_RECORDS = "[total_records]";    //对账记录合计
        private const string FIELD_INVENTORY = "[inventory]";  //库存
        private const string FIELD_INVENTORY_OF_BIG_UNIT = "[inventory_of_big_unit]";  //大单位库存
        private const string FIELD_INVENTORY1 = "[inventory1]"; //库存1
        private const string FIELD_INVENTORY2 = "[inventory2]";  //库存2
        private const string FIELD_INVENTORY3 = "[inventory3]";  //库存3
        private const string FIELD_INVENTORY4 = "[inventory4]";  //库存4
        private const string FIELD_INVENTORY5 = "[inventory5]";  //库存5
        private const string FIELD_CORRESPONDING_UNIT = "[corresponding_unit]";  //对应单位
        private const string FIELD_INCREASED_QTY = "[increased_qty]";  //新增数量
        private const string FIELD_BALANCE = "[balance]";  //结余

        /// <summary>
        /// The stock-ledger tokens repeat one pattern of quantity, unit cost and amount for four
        /// stages: beginning, in, out and end. Quantity totals follow for in, out and end.
        /// </summary>
        private const string FIELD_BEGINNING_QTY = "[beginning_qty]"; //期初数量
        private const string FIELD_BEGINNING_COST = "[beginning_unit_cost]";  //期初单位成本
        private const string FIELD_BEGINNING_AMOUNT = "[beginning_amount]";  //期初金额
        private const string FIELD_IN_QTY = "[in_qty]";  //收入数量
        private const string FIELD_IN_COST = "[in_unit_cost]";  //收入单位成本
        private const string FIELD_IN_AMOUNT = "[in_amount]";  //收入金额
        private const string FIELD_OUT_QTY = "[out_qty]";  //发出数量
        private const string FIELD_OUT_COST = "[out_unit_price]";  //发出单位成本
        private const string FIELD_OUT_AMOUNT = "[out_amount]";  //发出金额
        private const string FIELD_END_QTY = "[end_qty]";  //期末数量
        private const string FIELD_END_COST = "[end_unit_cost]";  //期末单位成本
        private const string FIELD_END_AMOUNT = "[end_amount]";  //期末金额
        private const string FIELD_TOTAL_IN_QTY = "[total_in_qty]";  //收入数量合计
        private const string FIELD_TOTAL_OUT_QTY = "[total_out_qty]";  //数量合计
        private const string FIELD_TOTAL_END_QTY = "[total_end_qty]";  //期末数量合计

        /// <summary>
        /// This is the Win32 function from User32. It returns the id of the thread that created the
        /// window Hwnd and writes the id of the owning process to PID.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr Hwnd, out int PID);

        //将数字列号转化为excel的字母列号
        public static string NumberToExcelColLetter(int intColNumber) {
            // The loop produces the lowest letter first, so each new letter is inserted at index 0
            // to keep the most significant letter at the front.
            List<string> lstLetter = new List<string>();

            try {
                // The input is shifted to zero-based so that column 1 maps to remainder 0, which
                // is 'A'. The method expects a 1-based column number of at least 1.
                intColNumber = intColNumber - 1;
                while (true) {
                    // Excel column letters count in base 26 with no zero digit. After the first
                    // letter, each higher digit is therefore taken one lower. For input 27: the
                    // value becomes 26, which gives 'A' with carry 1; here the carry drops to 0,
                    // which gives the leading 'A' of "AA".
                    if (lstLetter.Count > 0) {
                        intColNumber = intColNumber - 1;
                    }

                    // 65 is the character code of 'A', so remainders 0 to 25 map to 'A' to 'Z'.
                    lstLetter.Insert(0, Convert.ToChar(intColNumber % 26 + 65).ToString());
                    // For non-negative values, subtracting the remainder before dividing equals
                    // integer division by 26. For input 52: the value 51 gives remainder 25 ('Z')
                    // and carry 1, and the carry then becomes 'A', so the result is "AZ".
                    intColNumber = (intColNumber - intColNumber % 26) / 26;
                    // A carry of 0 or less ends the loop, because the next pass would subtract one
                    // more and there is no digit left to emit. The first letter is written before
                    // this check, so at least one character is always returned.
                    if (intColNumber <= 0) {
                        break;
                    }
                }
            } catch (Exception ex) {
                // Any exception is shown to the user in a message box and not rethrown. Execution
                // then falls through to the return, which yields whatever letters were gathered.
                MessageBox.Show(ex.Message);
            }

            // The letters are joined in list order. For input 28: the value 27 gives 'B' with
            // carry 1, the carry gives 'A', and the result is "AB".
            return string.Join(string.Empty, lstLetter.ToArray());
        }
    }
}
