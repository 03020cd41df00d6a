/*
 * Defines the shared compile-time constants used across this inventory, sales and purchasing
 * program. It covers language selectors, server and update addresses, screen message ids, voucher
 * and status codes, INI section and key names, print-template file names, and numeric limits.
 * Every member is a `const` except `IS_DEBUG`, so the compiler copies these values into each place
 * that uses them, and changing one means rebuilding every assembly that refers to it. `IS_DEBUG`
 * is the only state here that can change while the program runs, and it is shared process-wide
 * because it is static.
 */
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// The class has no access modifier, so it is internal and only visible inside its own
    /// assembly; it holds nothing but static members and is never meant to be instantiated for
    /// state.
    /// </summary>
    class Const
    {
        /// <summary>
        /// This is a `static` field rather than a `const`, so it can be flipped at runtime and is
        /// read live; every other member of this class is fixed at compile time.
        /// </summary>
        public static bool IS_DEBUG = false;
        public const string SW_UPDATE_DATE = " build 2022-5-15";

        /// <summary>
        /// The three language selectors are distinct but not contiguous (0, 777, 888), so they work
        /// only as equality tags and cannot be used as array indexes or looped over as a range.
        /// </summary>
        public const int LANGUAGE_SIMPLIFIED_CHINESE = 0;
        public const int LANGUAGE_TRADITIONAL_CHINESE = 777;
        public const int LANGUAGE_ENGLISH = 888;



        public const string SW_NAME_CN = "尤力克进销存";
        public const string SW_NAME_TC = "尤力克進銷存";    //TC is Traditional Chinese
        public const string SW_NAME_ENG = "jalleTia System";                   //ENG is English

        /// <summary>
        /// Holds the same text as `DNS` below but is declared on its own, so editing `DNS` does not
        /// move the official website address, and the reverse is also true.
        /// </summary>
        public const string URL_OFFICAIL_WEBSITE = "http://www.jalletia.example";
        public const string DNS = "http://www.jalletia.example";
        /// <summary>
        /// The upgrade and license addresses are built by concatenating `DNS` with a path, and the
        /// compiler folds each one into a single string. Changing `DNS` therefore changes all of
        /// them at the next build.
        /// </summary>
        public const string HTTP_UPGRADE_CN = Const.DNS + "/download/upgrade/seltalor/upgrade.xml";
        public const string HTTP_UPGRADE_TRADITIONAL = Const.DNS + "/download/upgrade/seltalor/upgrade_traditional.xml";   //TC is traditional Chinese
        public const string HTTP_UPGRADE_ENGLISH = Const.DNS + "/download/upgrade/seltalor/upgrade_english.xml";
        public const string URL_LICENSE_CN = Const.DNS + "/agreement/license.html";
        public const string URL_LICENSE_EN = Const.DNS + "/agreement/license_en.html";

        /// <summary>
        /// The two invoice kinds use 1 and 2, which leaves 0 free; an int left at its default value
        /// matches neither.
        /// </summary>
        public const int INVOICE_NORMAL = 1;
        public const int INVOICE_PRO = 2;

        /// <summary>
        /// The trade-field codes run from 1 to 10, with "other" placed at 0 on its own line further
        /// down.
        /// </summary>
        public const int FILED_CLOTHES = 1; //服装
        public const int FILED_ELECTRONIC = 2; //电子
        public const int FILED_BUILDING_MATERIALS = 3; //建材
        public const int FILED_FOODS = 4;  //食品
        public const int FILED_MEDICINE = 5;  //药品
        public const int FILED_KIDS = 6;  //母婴
        public const int FILED_SKIN_CARE = 7;  //美妆
        public const int FILED_SPORT = 8;  //运动
        public const int FILED_AUTO_PARTS = 9;     //汽配
        public const int FILED_INDUSTRIAL_MATERIALS = 10;  //工业
        /// <summary>
        /// Because "other" is 0, an int field that was never assigned reads as this category
        /// instead of as an invalid value.
        /// </summary>
        public const int FILED_OTHER = 0;     //其他

        /// <summary>
        /// Two of the connectivity probe addresses use plain http and the English-language one uses
        /// https, so a check that goes through the English address depends on TLS succeeding as
        /// well.
        /// </summary>
        public const string URL_INTERNET_CHECKING1 = "http://www.163.com";
        public const string URL_INTERNET_CHECKING2 = "http://www.baidu.com";
        public const string URL_INTERNET_CHECKING_FOR_ENGLISH = "https://www.bing.com";
        public const string SW_ID = "YOUR_SW_ID";

        /// <summary>
        /// `URL_API` is only a prefix. The verify and registration addresses below repeat the same
        /// path text instead of being built from it, so changing `URL_API` alone does not move
        /// them.
        /// </summary>
        public const string URL_API = Const.DNS + "/api/biz/";
        public const string URL_CHECK_PC = Const.DNS + "/api/biz/verify.php";
        public const string URL_CHECK_PC_V2 = Const.DNS + "/api/biz/verify_v2.php";
        public const string URL_CHECK_PC_V3 = Const.DNS + "/api/biz/verify_v3.php";
        public const string URL_REG = Const.DNS + "/api/biz/reg.php";
        public const string URL_BUY_CN = Const.DNS + "/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";       //中文购买连接,商家版在第12这个ID，价格是588元/2年
        public const string URL_BUY_INTERNATIONAL = Const.DNS + "/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";  //英文购买连接,商家版在第21这个ID，价格是88美元

        /// <summary>
        /// Success is the only positive return code. Every error code is negative, so a caller can
        /// tell failure from success by sign before matching the exact error.
        /// </summary>
        public const int JSON_RETURN_SUCCESS = 1;
        public const int ERR_NO_INTERNET = -1;
        public const int ERR_DATA_TYPE = -2;
        public const int ERR_CAN_NOT_GET_DISK_INFO = -3;
        public const int ERR_SERVER_NO_RESPONSE = -4;

        /// <summary>
        /// `LEN_SWSN` is a fixed length of 16 characters. `MAX_RESEND_HTTP` caps repeated requests
        /// at 3, and `LEN_MIN_PSW` sets a floor of 6 characters for passwords.
        /// </summary>
        public const int LEN_SWSN = 16;
        public const int MAX_RESEND_HTTP = 3;
        public const int LEN_MIN_PSW = 6; //最小密码长度

        public const int DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE = 9;//A4的时候默认的商品行数,初始化icon点了，并且选择A4的时候，导出模板的时候按照 在初始化处读取，当在base_data_settings 设置的时候需要刷新本变量并且要写入到初始化文件中
        public const int EXCEL_ROW_HEIGHT_ADD_FOR_PRINT = 1;  //上下标线的excel高度中要为了标线清晰要比中间的要高一点,这儿设置多高

        //数据库不能连接时的返回值
        public const int INVALID_INT = -1;

        //声明一个 salt (盐), 跟上密码一起 加密,让md5破解不那么容易
        public const string SALT1 = @"SALT1_PLACEHOLDER";
        /// <summary>
        /// These are `const` strings, so their text is copied into every calling assembly at
        /// compile time, just like the first salt above.
        /// </summary>
        public const string SALT2 = @"SALT2_PLACEHOLDER";
        public const string SALT3 = @"SALT3_PLACEHOLDER";
        public const string SALT4 = @"SALT4_PLACEHOLDER";

        /// <summary>
        /// This is the `char` form of the same dash that `SEPARATOR` holds as a string further
        /// down. It exists for APIs that take a `char`, such as splitting.
        /// </summary>
        public const char CHAR_SEPARATOR = '-';
        public const char CHAR_VERTICAL_LINE = '|';

        /// <summary>
        /// Prices and quantities are shown with up to 6 decimal places, while `PERCENT_DP` further
        /// down limits percentages to 2.
        /// </summary>
        public const int MAX_DP = 6; //最大小数点,显示的价格或数量的小数点

        /// <summary>
        /// This is the literal SQL keyword text, not a C# null, meant for building query strings
        /// where a column should be set to NULL.
        /// </summary>
        public const string MYSQL_NULL = @"NULL";

        public const int CMD_TIMEOUT = 0;    //0为不限制指令的超时时长，有的指令执行时间会很长，造成比如PO的时候读取了数据但是不很完成PO间隔超过默认30秒（创建mssql指令对象的默认超时时长）的时候不能保存的问题，把时长改为不限制

        /// <summary>
        /// The combined role 3 numerically equals 1 | 2, so a value of 3 tests true against both
        /// the customer bit and the supplier bit. `TYPE_CUSTOMER`, `TYPE_SUPPLIER` and
        /// `TYPE_CUSTOMER_AND_SUPPLIER` below repeat these same three values.
        /// </summary>
        public const int IS_CUSTOMER = 1;
        public const int IS_SUPPLIER = 2;
        public const int IS_CUSTOMER_AND_SUPPLIER = 3;

        /// <summary>
        /// `MSG_ID_INVALID` and `FAIL_EXEC_SQL` both equal -1, as do `INVALID_INT`, `RETURN_FLAG`
        /// and `STATUS_EMPTY` elsewhere in this class, so a bare -1 cannot show which of these
        /// meanings produced it.
        /// </summary>
        public const int MSG_ID_INVALID = -1;
        public const int FAIL_EXEC_SQL = -1;
        public const int MSG_ID_SQ = 1;
        public const int MSG_ID_SQ_QUERY = 2;

        /// <summary>
        /// The message ids are grouped in numeric bands: sales from 1 to 59, suppliers and
        /// purchasing from 100 to 120, goods in the 200s, money in and out from 250 to 262,
        /// settings from 300 to 304, stock from 350 to 362, and support at 400. A new id should go
        /// into the free part of its band.
        /// </summary>
        public const int MSG_ID_SALE_ORDER = 3;   //销售订单
        public const int MSG_ID_SALE_ORDER_QUERY = 4;    //查询销售订单
        public const int MSG_ID_SALE_ORDER_FOLLOW_UP = 5;  //订单跟踪

        public const int MSG_ID_SALE_BILL = 10;  //销售单
        public const int MSG_ID_SALE_RETURN = 11;  //销售退货
        public const int MSG_ID_SALE_BILL_QUERY = 12;  //销售单查询

        public const int MSG_ID_SALE_INVOICE = 20; //销售开单

        public const int MSG_ID_CUSTOMER = 30;
        /// <summary>
        /// `MSG_ID_EP` (31) and `MSG_ID_EMPLOYEE_PERFORMANCE` (52) carry the same
        /// employee-performance comment but have different values. A comparison against one of them
        /// never matches the other.
        /// </summary>
        public const int MSG_ID_EP = 31;   //员工业绩

        public const int MSG_ID_SALE_STATISTICS_BY_GOODS = 50;    //销售统计-按商品统计
        public const int MSG_ID_SALE_STATISTICS_BY_CUSTOMER = 51;   //销售统计-按客户统计
        public const int MSG_ID_EMPLOYEE_PERFORMANCE = 52;    //员工业绩
        public const int MSG_ID_CUSTOMER_STATEMENT = 53;   //客户对账单
        public const int MSG_ID_GROSS_PROFIT = 54;    //毛利统计
        public const int MSG_ID_CUSTOMER_DUE = 55;    //客户往来欠款统计
        public const int MSG_ID_CUSTOMER_DUE_DETAIL = 56;  //客户往来欠款统计明细
        public const int MSG_ID_SUPPLIER_DUE = 57;    //供应商欠款统计
        public const int MSG_ID_SUPPLIER_DUE_DETAIL = 58;  //供应商欠款统计明细
        public const int MSG_ID_RUNNING_ACCOUNTS = 59;    //流水账报表

        /// <summary>
        /// The supplier base id 100 opens the purchasing band. Its order, inbound and statement ids
        /// follow at 101–103, 105–107 and 120, which leaves gaps inside the band.
        /// </summary>
        public const int MSG_ID_SUPPLIER = 100;

        public const int MSG_ID_PO = 101;   //采购订单
        public const int MSG_ID_PO_QUERY = 102;   //采购订单查询
        public const int MSG_ID_PURCHASE_ADVISER = 103; //采购助手

        public const int MSG_ID_PI = 105;   //采购入库
        public const int MSG_ID_PI_RETURN = 106;   //采购退货
        public const int MSG_ID_PI_QUERY = 107;   //采购出入库查询

        public const int MSG_ID_SUPPLIER_STATEMENT = 120; //供应商对账单

        /// <summary>
        /// The goods ids use 200 for the goods screen and 201, 202 and 203 for add, edit and view.
        /// The order is the same as `OP_TYPE_ADD`, `OP_TYPE_EDIT` and `OP_TYPE_VIEW` (1, 2, 3), but
        /// the values are offset by 200.
        /// </summary>
        public const int MSG_ID_GOODS = 200;
        public const int MSG_ID_GOODS_ADD = 201;
        public const int MSG_ID_GOODS_EDIT = 202;
        public const int MSG_ID_GOODS_VIEW = 203;

        /// <summary>
        /// The money band runs from receipts at 250 to net profit at 262. Ids 254–257 are unused,
        /// and the comment before expense records that `MSG_ID_PI_QUERY` sits in the purchasing
        /// band instead.
        /// </summary>
        public const int MSG_ID_RECEIPT = 250;
        public const int MSG_ID_RECEIPT_QUERY = 251;   //收款列表
        public const int MSG_ID_PAYMENT_BILL = 252; //付款单
        public const int MSG_ID_PAYMENT_BILL_QUERY = 253;   //付款列表
                                                            //MSG_ID_PI_QUERY 在前面
        public const int MSG_ID_EXPENSE = 258; //支出单
        public const int MSG_ID_EXPENSE_QUERY = 259;   //支出列表
        public const int MSG_ID_INCOME = 260;  //收入单
        public const int MSG_ID_INCOME_QUERY = 261;  //收入列表
        public const int MSG_ID_NET_PROFIT = 262;   //净利润统计

        /// <summary>
        /// The settings ids occupy 300 to 304 contiguously.
        /// </summary>
        public const int MSG_ID_USER_SETTINGS = 300;
        public const int MSG_ID_USER_PERMISSION = 301;
        public const int MSG_ID_SYS_PARA_SETTINGS = 302;
        public const int MSG_ID_PRINT_TEMPLATE = 303;
        public const int MSG_ID_START_LETTERS = 304;

        /// <summary>
        /// The stock ids alternate between an action and its query (350/351, 352/353, 354/355,
        /// 356/357), and the stock reports continue at 360–362.
        /// </summary>
        public const int MSG_ID_GOODS_TRANSFER = 350;   //调拨 
        public const int MSG_ID_GOODS_TRANSFER_QUERY = 351;   //调拨查询 
        public const int MSG_ID_STOCK_COUNT = 352;   //库存盘点 
        public const int MSG_ID_STOCK_COUNT_QUERY = 353;   //库存盘点查询 
        public const int MSG_ID_INTERNAL_STOCKIN = 354;   //内部入库
        public const int MSG_ID_INTERNAL_STOCKIN_QUERY = 355;   //内部入库查询
        public const int MSG_ID_INTERNAL_STOCKOUT = 356;   //内部出库
        public const int MSG_ID_INTERNAL_STOCKOUT_QUERY = 357;   //内部出库查询

        public const int MSG_ID_INVENTORY_REPORT = 360;   //库存报表
        public const int MSG_ID_INVENTORY_DETAIL_REPORT = 361;   //库存明细报表
        public const int MSG_ID_IN_OUT_SUMARRY = 362;   //出入库汇总

        public const int MSG_ID_TECH_SUPPORT = 400;

        /// <summary>
        /// The initial password is exactly 6 characters long, which equals `LEN_MIN_PSW`, so it
        /// meets the minimum length with nothing to spare.
        /// </summary>
        public const string INIT_PSW = "123456";

        /// <summary>
        /// The operation-mode codes run from 1 to 6.
        /// </summary>
        public const int OP_TYPE_ADD = 1;  //增加
        public const int OP_TYPE_EDIT = 2;  //编辑
        public const int OP_TYPE_VIEW = 3;  //查看
        public const int OP_TYPE_DELETE = 4; //删除
        public const int OP_TYPE_ADD_FROM_ORDER = 5; //来自订单
        public const int OP_TYPE_ADD_FROM_SO = 6; //来自SO

        /// <summary>
        /// The print actions reuse the values 1, 2 and 3, which are also used by `OP_TYPE_ADD`,
        /// `OP_TYPE_EDIT` and `OP_TYPE_VIEW`. The two sets are separate vocabularies and must not
        /// be compared with each other.
        /// </summary>
        public const int OP_PRINT = 1; //打印
        public const int OP_PREVIEW = 2;   //预览
        public const int OP_EXPORT = 3;  //导出

        //选择商品时候的类型
        public const int SELECT_GOODS_SO = 1;
        /// <summary>
        /// The goods-selection contexts run contiguously from 1 to 10. Stock count is named
        /// `SELECT_STOCK_COUNT` without the `GOODS` part but still belongs to the same series.
        /// </summary>
        public const int SELECT_GOODS_SB = 2;
        public const int SELECT_GOODS_EP = 3;
        public const int SELECT_GOODS_PI = 4;
        public const int SELECT_GOODS_PO = 5;
        public const int SELECT_GOODS_TRANSFER = 6;
        public const int SELECT_STOCK_COUNT = 7;
        public const int SELECT_GOODS_INTERNAL_STOCKIN = 8;
        public const int SELECT_GOODS_INTERNAL_STOCKOUT = 9;
        public const int SELECT_GOODS_SQ = 10;

        public const string MAC_ADDR = "MAC"; //硬件地址

        public const string SEPARATOR = "-"; //seperator 分隔符
        public const string UNDERLINE = "_";   //下划线
        public const string GREATER_THAN_SIGN = ">"; //大于号
        public const string SPACE = " ";   //空格
        /// <summary>
        /// Despite its name, this is four space characters and not a tab character, so text padded
        /// with it stays aligned by spaces.
        /// </summary>
        public const string TAB = "    "; //制表符
        public const string SLASH = "/";  //左斜杠
        public const string SLASH_WITH_SPACES = " / ";  //前后带空格的左斜杠
        public const string DOT = ".";     //点
        public const string COLON = ":";     //冒号
        public const string QUESTION_MARK = "?"; //问号
        public const string COMMA = ",";     //逗号

        /// <summary>
        /// The origin codes start at 0, so an unassigned int origin reads as "from base data".
        /// </summary>
        public const int FROM_BASE_DATA = 0;   //来自基础数据
        public const int FROM_GOODS_EDIT = 1;  //来自编辑商品信息
        public const int FROM_SO_QUERY = 2;    //来自查询销售订单  

        /// <summary>
        /// These strings are the exact section and key names in the INI file, and lookups match
        /// them as text. If one is changed, a value already stored under the old text would not be
        /// found under the new one.
        /// </summary>
        public const string INI_FIELD_LOGIN = "login";
        public const string INI_FIELD_USER_ID_LAST_LOGIN = "user_id_last_login";
        public const string INI_FIELD_REMEMBER_PSW = "remember_psw";
        public const string INI_FIELD_PSW = "kk";
        public const string INI_FIELD_LANGUAGE = "ge"; //language 为了简单取了后支付的两个字母“ge”;
        public const string INI_FIELD_DEFAULT = "default";
        public const string INI_FIELD_PRINT_TEMPLATES = "print_templates";
        public const string INI_FIELD_ALREADY_RENAME = "already_rename_v1";
        public const string INI_FIELD_REMEMBER = "remember";  //后改版
        public const string INI_FIELD_SHOW_DISABLED_WAREHOUSE = "show_disabled_warehouse";
        public const string INI_FIELD_SETTINGS = "settings"; //setting section
        public const string INI_FIELD_IS_INTERNATIONAL_VSERSION = "is_international_version"; //是否为国际版字段
        public const string INI_FIELD_URL = "url";  //后台访问的地址
        public const string INI_FIELD_HELP_PRINT_TEMPLATE = "help_print_tempalte";
        public const string INI_FIELD_HELP_BAIWOBA = "baiwoba";
        public const string INI_FIELD_HELP_TEAMVIEWER_EN = "teamviewer_en";
        public const string INI_FIELD_HELP_TEAMVIEWER_CN = "teamviewer_cn";
        public const string INI_FIELD_QQ = "qq";   //原来有qq了所以是扩展的时候需要加1，同理qq1
        public const string INI_FIELD_QQ1 = "qq1";  //现在扩展到3个qq了，要加2
        /// <summary>
        /// `INI_FIELD_SQ` has the same text "sq" as `INI_FIELD_SALES_QUOTATION` below, so both
        /// constants name one and the same INI key.
        /// </summary>
        public const string INI_FIELD_SQ = "sq";
        public const string INI_FIELD_TAX_RATE = "tax_rate";
        public const string INI_FIELD_DELIVERY_TYPE = "delivery_type"; //配送方式，物流，送货上门，自提
        //要进行检查的一些项目，用这些来进行软件版本扩展
        public const string INI_FIELD_SALES_BILL = "sb";
        /// <summary>
        /// These entries name the checked features by short keys ("sb", "so", "sq", "pi", "po") or
        /// by longer snake_case names.
        /// </summary>
        public const string INI_FIELD_SALES_ORDER = "so";
        public const string INI_FIELD_SALES_QUOTATION = "sq";
        public const string INI_FIELD_PI = "pi";
        public const string INI_FIELD_PO = "po";
        public const string INI_FIELD_INTERNAL_STOCKIN = "internal_stockin";
        public const string INI_FIELD_INTERNAL_STOCKOUT = "internal_stockout";
        public const string INI_FIELD_GOODS_TRANSFER = "goods_tranfer";
        public const string INI_FIELD_STOCK_COUNT = "stock_count";
        public const string INI_FIELD_CUSTOMER_STATEMENT = "customer_statement";
        public const string INI_FIELD_SUPPLIER_STATEMENT = "supplier_statement";
        public const string INI_FIELD_ACTIVE_PRINTER = "active_printer";//当前选定的打印机
        /// <summary>
        /// This is stored as a boolean text value: true selects A4 paper and false selects the
        /// narrow receipt paper.
        /// </summary>
        public const string INI_FIELD_IS_A4 = "is_a4";//是否打印的A4还是香口纸 A4是true,香口是false;
        public const string INI_FIELD_TITLE_ROW_NO = "print_template_title_row_no"; //打印模板中商品信息的标题行的行号
        public const string INI_FIELD_DEFAULT_COLLECT_FULL_PAYMENT = "default_collect_full_payment";
        public const string INI_FIELD_DEFAULT_PAY_FULL_PAYMENT = "default_pay_full_payment";
        public const string INI_FIELD_DEFAULT_WAREHOUSE_ID_FOR_PI = "default_warehouse_id_for_pi";
        public const string INI_FIELD_DEFAULT_WAREHOUSE_ID_FOR_PO = "default_warehouse_id_for_po";
        public const string INI_FIELD_MERGE_OUTPUT_PO = "marge_output_po";
        public const string INI_FIELD_URL_INTERNET = "url_internet";
        public const string INI_FIELD_FIRST_URL = "first_url";
        public const string INI_FIELD_SECOND_URL = "second_url";
        public const string INI_FIELD_ENGLISH_URL = "english_url";
        //试用和正式版的数据库配置
        public const string INI_FIELD_TRIAL = "trial";
        /// <summary>
        /// The trial and official keys each name a separate set of database settings in the INI
        /// file.
        /// </summary>
        public const string INI_FIELD_OFFICIAL = "official";

        //公司名称或Id
        public const string INI_FIELD_COMPANY_NAME = "company_name";
        /// <summary>
        /// The company may be identified either by name or by id, and each has its own key.
        /// </summary>
        public const string INI_FIELD_COMPANY_ID = "company_id";
        //是否需要文件显示购买
        public const string INI_FIELD_NEED_SHOW_BUY_NOW = "need_show_buy_now";

        //打印行数修改相关的今天定义
        public const string INI_FIELD_PRINT_ROWS_OF_GOODS_EACH_PAGE = "print_rows_of_goods_each_page"; //A4的时候默认的商品行数,初始化icon点了，并且选择A4的时候，导出模板的时候按照 在初始化处读取，当在base_data_settings 设置的时候需要刷新本变量并且要写入到初始化文件中
        public const string INI_FIELD_ROW_AUTO_FIT = "row_auto_fit";   //是否自动fit的excel中的行高，现在需求控制在1-3行以内，即初始化导出是如果没达到1行就显示1行，达到3行就按实际行数显示，超过 3行后以显示3行为准
        /// <summary>
        /// Each language has its own template folder. The file names below are looked up inside
        /// whichever folder the current language selects.
        /// </summary>
        public const string PRINT_TEMPLATE_FOLDER_CN = "PrintTemplate";
        public const string PRINT_TEMPLATE_FOLDER_TCN = "PrintTemplateTraditionalChinese";
        public const string PRINT_TEMPLATE_FOLDER_EN = "PrintTemplateEnglish";

        /// <summary>
        /// Several templates come in V1/V2 pairs. The trailing comments tie V1 names to Simplified
        /// Chinese and V2 names to traditional-Chinese regional layouts, so the same document type
        /// can have a different file name for each language.
        /// </summary>
        public const string PRINT_TEMPLATE_SQ_V1 = "quotation.xlsx";    //报价单
        public const string PRINT_TEMPLATE_SQ_V2 = "price_quote.xlsx";    //报价单     
        public const string PRINT_TEMPLATE_SALES_BILL_V1 = "sales_bill.xlsx"; //简体用的
        public const string PRINT_TEMPLATE_SALES_BILL_V2 = "bill_of_sale.xlsx"; //香港繁体用的
        public const string PRINT_TEMPLATE_RECEIPT = "receipt.xlsx";
        public const string PRINT_TEMPLATE_SALES_ORDER = "sales_order.xlsx";
        public const string PRINT_TEMPLATE_PI_V1 = "purchase_stock_in.xlsx";   //采购入库单 简体
        public const string PRINT_TEMPLATE_PI_V2 = "warehouse_receipt.xlsx";   //采购入库单 台湾繁体
        public const string PRINT_TEMPLATE_PO = "purchase_order.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_STATEMENT = "customer_statement.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_V1 = "customer_due.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_V2 = "account_receivable.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_DETAIL_V1 = "customer_due_detail.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_DETAIL_V2 = "account_receivable_detail.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_STATEMENT = "supplier_statement.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_V1 = "supplier_due.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_V2 = "accounts_payable.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_DETAIL_V1 = "supplier_due_detail.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_DETAIL_V2 = "accounts_payable_detail.xlsx";
        public const string PRINT_TEMPLATE_GROSS_PROFIT = "gross_profit.xlsx";
        public const string PRINT_TEMPLATE_NET_PROFIT = "net_profit.xlsx";
        public const string PRINT_TEMPLATE_GOODS_TRANSFER_V1 = "goods_transfer.xlsx";
        public const string PRINT_TEMPLATE_GOODS_TRANSFER_V2 = "inventory_transfer.xlsx";
        public const string PRINT_TEMPLATE_INTERNAL_STOCKIN_V1 = "internal_stock_in.xlsx";
        public const string PRINT_TEMPLATE_INTERNAL_STOCKIN_V2 = "employee_returns_goods.xlsx";
        public const string PRINT_TEMPLATE_INTERNAL_STOCKOUT_V1 = "internal_stock_out.xlsx";
        public const string PRINT_TEMPLATE_INTERNAL_STOCKOUT_V2 = "goods_requisition.xlsx";
        public const string PRINT_TEMPLATE_SALES_PERFORMANCE = "sales_performance.xlsx";
        public const string PRINT_TEMPLATE_SALES_BILL_QUERY_V1 = "sales_bill_query.xlsx";
        public const string PRINT_TEMPLATE_SALES_BILL_QUERY_V2 = "bill_of_sale_history.xlsx";
        public const string PRINT_TEMPLATE_SALES_STATISTICS_BY_GOODS = "sales_statistics_by_goods.xlsx";
        public const string PRINT_TEMPLATE_RUNNING_ACCOUNT_V1 = "running_account.xlsx";
        public const string PRINT_TEMPLATE_RUNNING_ACCOUNT_V2 = "journal_account.xlsx";
        public const string PRINT_TEMPLATE_INVENTORY_REPORT = "inventory_report2.xlsx";
        public const string PRINT_TEMPLATE_INVENTORY_DETAIL_REPORT = "inventory_report_detail2.xlsx";
        //导入
        public const string PRINT_TEMPLATE_GOODS_IMPORT_CHN = "商品资料导入模板.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_IMPORT_CHN = "客户导入模板.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_IMPORT_CHN = "供应商导入模板.xlsx";
        public const string PRINT_TEMPLATE_EXLUSIVE_PRICE_IMPORT_CHN = "客户专属价导入模板.xlsx";
        /// <summary>
        /// The English import templates parallel the four Chinese ones above. They match by
        /// document kind, not by their position in the list.
        /// </summary>
        public const string PRINT_TEMPLATE_GOODS_IMPORT_ENG = "template_goods_import.xlsx";
        public const string PRINT_TEMPLATE_CUSTOMER_IMPORT_ENG = "template_customer_import.xlsx";
        public const string PRINT_TEMPLATE_SUPPLIER_IMPORT_ENG = "template_supplier_import.xlsx";
        public const string PRINT_TEMPLATE_EXLUSIVE_PRICE_IMPORT_ENG = "template_personalised_price_import.xlsx";
        /// <summary>
        /// The import kinds are numbered 1 to 4 in a different order from the template file lists
        /// above (customer, supplier, personalised price, goods).
        /// </summary>
        public const int TEMPLATE_IMPORT_CUSTOMER = 1;
        public const int TEMPLATE_IMPORT_SUPPLIER = 2;
        public const int TEMPLATE_IMPORT_PERSONALISED_PRICE = 3; //个性化定价
        public const int TEMPLATE_IMPORT_GOODS = 4;

        //规格属性种类，目前允许最多3种，第4种开始不允许显示
        public const int MAX_ALLOWED_QTY_SPEC_TYPE = 3;

        //商品分类的级数
        public const int MAX_CATEGORY_LEVEL = 4;
        //大图片、小图片缩略图的最大尺寸
        public const int MAX_BIG_PIC_DIMENSION = 800;
        /// <summary>
        /// Big pictures are capped at 800 pixels per side and thumbnails at 100. An image 1600 wide
        /// therefore has to be halved to fit the big size, and reduced by a factor of 16 to fit the
        /// thumbnail size.
        /// </summary>
        public const int MAX_SMALL_PIC_DIMENSION = 100;

        public const int PERCENT_DP = 2; //百分比小数点的位数

        //仓库中的全部仓库标识符
        public const int ID_FOR_ALL_WAREHOUSE = 0;

        //删除销售时候用，销售单退货，需要原数据根据跟单号查询
        public const int RETURN_FLAG = -1;

        /// <summary>
        /// Barcode and SKU values are limited to 30 characters.
        /// </summary>
        public const int MAX_LEN_CS_CODE = 30;  //BarCode 和Sku的最大虚拟长度

        /// <summary>
        /// The price levels run contiguously from 0 to 8, giving nine levels. Purchase is 0, the
        /// named sale prices are 1 to 3, and the five user-defined prices are 4 to 8.
        /// </summary>
        public const int PRICE_LEVEL_PURCHASE = 0; //采购价
        public const int PRICE_LEVEL_RETAIL = 1;         //零售价
        public const int PRICE_LEVEL_WHOLESALE = 2;      //批发价
        public const int PRICE_LEVEL_PERSONALISED = 3;   //个性化
        public const int PRICE_LEVEL_UDF1 = 4; //自定义价格1
        public const int PRICE_LEVEL_UDF2 = 5; //自定义价格2
        public const int PRICE_LEVEL_UDF3 = 6; //自定义价格3
        public const int PRICE_LEVEL_UDF4 = 7; //自定义价格4
        public const int PRICE_LEVEL_UDF5 = 8; //自定义价格5

        /// <summary>
        /// The reserved customer ids put retail at 2 and wholesale at 1, which is the reverse of
        /// `PRICE_LEVEL_RETAIL` (1) and `PRICE_LEVEL_WHOLESALE` (2). A customer id must not be used
        /// directly as a price level.
        /// </summary>
        public const int RESERVED_CUSTOMER_RETAIL = 2;  //保留客户（零售客户）
        public const int RESERVED_CUSTOMER_WHOLESALE = 1;  //保留客户（批发客户）

        public const int TYPE_CUSTOMER = 1;    //客户
        public const int TYPE_SUPPLIER = 2;    //供应商
        public const int TYPE_CUSTOMER_AND_SUPPLIER = 3;  //供应商+客户

        /// <summary>
        /// The three goods-import stages add up to 65 + 5 + 30 = 100, so the progress bar reaches
        /// exactly 100 only if all three stages report their full share.
        /// </summary>
        public const int PROGRESS_MAX_IMPORT_FROM_EXCEL_GOODS_IMPORT = 65;  //商品导入进度条关中的“从EXCEL中导入数据”步骤占全进度条的百分比
        public const int PROGRESS_MAX_CHECK_VALID_GOODS_IMPORT = 5;  //商品导入进度条关中的“检查数据有效性”步骤占全进度条的百分比
        public const int PROGRESS_MAX_INSERT_TO_DB_GOODS_IMPORT = 30;  //商品导入进度条关中的“写入数据库”步骤占全进度条的百分比

        /// <summary>
        /// The text is already formatted as a parenthesised, quoted SQL value list, ready to be
        /// placed after IN or NOT IN without any more quoting.
        /// </summary>
        public const string MYSQL_SYS_DB_NAME = @"('information_schema','mysql','performance_schema','sys')";  //系统数据库名，太围观

        /// <summary>
        /// This is the default database name used when no other name is set.
        /// </summary>
        public const string DEFAULT_DB_NAME = "seltalor";

        /// <summary>
        /// The voucher types are grouped in bands: sales from 1 to 5, purchasing and internal stock
        /// from 10 to 15, money from 20 to 25, and stock moves at 30 and 31.
        /// </summary>
        public const int VOUCHER_TYPE_INITIAL_DATA = 1; //期初数据
        public const int VOUCHER_TYPE_SO = 2;   //销售订单
        public const int VOUCHER_TYPE_SB = 3;   //销售单
        public const int VOUCHER_TYPE_SB_RETURN = 4;  //销售退货
        public const int VOUCHER_TYPE_SQ = 5; //报价单

        public const int VOUCHER_TYPE_PO = 10;   //采购订单
        public const int VOUCHER_TYPE_PO_RETURN = 11;    //采购退款
        public const int VOUCHER_TYPE_PI = 12;   //采购出入库
        public const int VOUCHER_TYPE_PI_RETURN = 13;   //采购退货

        public const int VOUCHER_TYPE_INTERNAL_STOCKIN = 14;   //内部入库
        public const int VOUCHER_TYPE_INTERNAL_STOCKOUT = 15;   //内部出库

        /// <summary>
        /// Receipts and payments are general money vouchers. The deposit types at 22 and 23 let
        /// order deposits be told apart from ordinary customer and supplier payments.
        /// </summary>
        public const int VOUCHER_TYPE_RECEIPT = 20;   //收款:目前来源只是销售订单定金,客户付款也是此类
        public const int VOUCHER_TYPE_PAYMENT = 21;   //付款:目前来源 采购订单定金,和供应商付款
        public const int VOUCHER_TYPE_PO_DEPOSITE = 22;   //采购订单定金
        public const int VOUCHER_TYPE_SO_DEPOSITE = 23;   //销售订单定金
        public const int VOUCHER_TYPE_EXPENSE = 24;   //其他支出，支出单
        public const int VOUCHER_TYPE_INCOME = 25;   //其他收入，收入单

        public const int VOUCHER_TYPE_GOODS_TRANSFER = 30;   //商品调拨
        public const int VOUCHER_TYPE_STOCK_COUNT = 31;   //库存盘点

        //简介，保存在了brief中.
        public const string BRIEF_PO_DEPOSITE = "支付采购订单定金";
        /// <summary>
        /// These brief texts are fixed Simplified Chinese strings. Unlike the templates and
        /// software names, they have no per-language variant, so stored briefs stay in Chinese
        /// whatever language is selected.
        /// </summary>
        public const string BRIEF_SO_DEPOSITE = "收到销售订单定金";
        public const string BRIEF_PAYMENT_BILL = "供应商付款";
        public const string BRIEF_RECEIPT = "客户收款";
        public const string BRIEF_PI = "采购支出";
        public const string BRIEF_PI_RETURN = "采购退货退款";
        public const string BRIEF_SB = "销售收入";
        public const string BRIEF_SB_RETURN = "销售退货退款";
        public const string BRIEF_EXPENSE = "其他支出";
        public const string BRIEF_INCOME = "其他收入";

        /// <summary>
        /// The voucher separator has the same text as `DOT`, but it is declared on its own and can
        /// be changed independently.
        /// </summary>
        public const string VOUCHER_SEPERATE_STR = ".";

        /// <summary>
        /// A page holds 10 rows unless a caller chooses another size.
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 10;

        /// <summary>
        /// The progress statuses increase from not started (0) through partly done and not done to
        /// done (3). The value -1 is kept to mean that no status is set.
        /// </summary>
        public const int STATUS_EMPTY = -1;
        public const int STATUS_NOT_STARTED_YET = 0; //未开始的
        public const int STATUS_PARTLY_DONE = 1;    //整体未完成各商品完成了一部分
        public const int STATUS_NOT_DONE = 2;
        public const int STATUS_DONE = 3;

        //销售报价单单据状态
        public const int SQ_STATUS_IN_THE_QUOTATION = 0; //报价中
        /// <summary>
        /// The quotation statuses put cancel at 10, apart from the active states 0 and 1, which
        /// leaves room for more active states between them.
        /// </summary>
        public const int SQ_STATUS_DEAL = 1;      //成交
        public const int SQ_STATUS_CANCEL = 10;   //取消

        /// <summary>
        /// The goods-status filters run contiguously from 0, with 0 meaning all goods. They can
        /// therefore act as positions in a three-item choice list.
        /// </summary>
        public const int GOODS_STATUS_ALL_INDEX = 0;
        public const int GOODS_STATUS_NORMAL_INDEX = 1;
        public const int GOODS_STATUS_DISABLED_INDEX = 2;
    }
}
