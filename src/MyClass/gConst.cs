/*
 * Collects the program's shared compile-time constants in one class. It holds integer codes for
 * languages, editions, menu modules, document types, statuses and date ranges; key and section
 * names for INI settings and licence files; folder and file names for print and import templates;
 * server endpoints; and numeric limits for lengths, prices and amounts. Every member is a const,
 * so other code reads it as gConst.NAME without an instance. The C# compiler copies each value
 * into the code that uses it, so a changed value only takes effect where that code is rebuilt.
 * Many groups are bare numbers whose meaning comes only from the name, so renumbering one changes
 * its meaning wherever it is used.
 */
namespace seltalor.MyClass
{
    partial class gConst
    {
        //币种ID
        public const int CURRENCY_ID_UNSPECIFIED = -1;
        /// <summary>
        /// Codes are text. CNY, HKD, MOP and TWD are ISO 4217 alphabetic codes for the Chinese
        /// yuan, Hong Kong dollar, Macanese pataca and New Taiwan dollar. RMB and HK are common
        /// short forms that are not ISO codes, so CNY and RMB both name the yuan. A lookup that
        /// must accept either form has to test both strings. CURRENCY_ID_UNSPECIFIED above is an
        /// integer id, not one of these codes.
        /// </summary>
        public const string CURRENCY_CODE_CNY = "CNY";
        public const string CURRENCY_CODE_RMB = "RMB";
        public const string CURRENCY_CODE_HKD = "HKD";
        public const string CURRENCY_CODE_HK = "HK";
        public const string CURRENCY_CODE_MOP = "MOP";
        public const string CURRENCY_CODE_TWD = "TWD";

        //语言 - 支持的语言和ID必须连续
        public const int LANGUAGE_SIMPLIFIED_CHINESE = 0;
        /// <summary>
        /// Language ids are plain ints starting at 0 for Simplified Chinese. Hong Kong/Macau (1)
        /// and Taiwan (14) have separate ids, so the two traditional-script locales are told apart
        /// by id and not by script.
        /// </summary>
        public const int LANGUAGE_HK_MACAU = 1;
        public const int LANGUAGE_ENGLISH = 2;
        public const int LANGUAGE_INDONESIAN = 3;
        public const int LANGUAGE_THAI = 4;
        public const int LANGUAGE_VIETNAMESE = 5;
        public const int LANGUAGE_FRENCH = 6;
        public const int LANGUAGE_SPANISH = 7;
        public const int LANGUAGE_PORTUGUESE_Brazil = 8;
        public const int LANGUAGE_GERMAN = 9;
        public const int LANGUAGE_RUSSIAN = 11;
        public const int LANGUAGE_JAPANESE = 12;
        public const int LANGUAGE_KHMER = 13;
        public const int LANGUAGE_TAIWAN = 14;
        /// <summary>
        /// MAX_LANGUAGE_NO equals the highest language id here, LANGUAGE_TAIWAN = 14. A new
        /// language given id 15 would need this raised to 15 to stay the largest.
        /// </summary>
        public const int MAX_LANGUAGE_NO = 14; //最大语言序号，用于新版区分明细/统计报表使用

        //应用标志符
        public const string AI_OF_EXPIRATION_DATE = "(17)"; //有效期
        /// <summary>
        /// These follow the GS1 human-readable form of two digits in parentheses: (17) precedes an
        /// expiry date written YYMMDD, (10) a batch or lot number, and (01) a 14-digit GTIN.
        /// Because the parentheses are part of each string, searching barcode text for "(10)" finds
        /// where the batch field starts, not a stray "10" inside another field.
        /// </summary>
        public const string AI_OF_BATCH_NO = "(10)"; //批次号
        public const string AI_OF_GTIN = "(01)"; //GTIN
        
        //翻页
        public const int FIRST_PAGE = 1;
        /// <summary>
        /// Paging actions are numbered 1 to 5. The first four keep the order first, previous, next,
        /// last, and CURRENT_PAGE = 5 comes after them rather than between the moves.
        /// </summary>
        public const int PREV_PAGE = 2;
        public const int NEXT_PAGE = 3;
        public const int LAST_PAGE = 4;
        public const int CURRENT_PAGE = 5;

        //控件类型
        public const int CTRL_TEXTBOX = 0;
        /// <summary>
        /// Control kinds are numbered 0 to 5 with no repeats, so a single int can say which kind of
        /// control is meant.
        /// </summary>
        public const int CTRL_POPUP = 1;
        public const int CTRL_DATAGRID = 2;
        public const int CTRL_LISTVIEW = 3;
        public const int CTRL_STACKPANEL = 4;
        public const int CTRL_TEXTBLOCK = 5;

        //字符信息
        public const string STR_YES = "YES";
        /// <summary>
        /// These are uppercase words. They are separate from the integer YES = 1 and NO = 0 flags
        /// further down, and the two pairs are of different types.
        /// </summary>
        public const string STR_NO = "NO";

        //料号类型
        public const int ITEM_TYPE_PRODUCT = 0;
        /// <summary>
        /// Item type 0 marks a product and 1 a service. Because default(int) is 0, an item whose
        /// type was never set counts as a product.
        /// </summary>
        public const int ITEM_TYPE_SERVICE = 1;

        //公用
        public const string NA = "N/A";
        /// <summary>
        /// NA is a display string. The NUMBER_FORMAT codes 0 to 4 each name a separator convention.
        /// For one thousand and a half, English style writes 1,000.5, German and Spanish styles
        /// write 1.000,5, Russian style writes 1 000,5, and Swiss style commonly writes 1'000.5.
        /// </summary>
        public const int NUMBER_FORMAT_ENGLISH = 0;
        public const int NUMBER_FORMAT_GERMAN = 1;
        public const int NUMBER_FORMAT_RUSSIA = 2;
        public const int NUMBER_FORMAT_SPAIN = 3;
        public const int NUMBER_FORMAT_SWITZERLAND=4;
        public const string LICENCE_CODE_FOR_PELVEBEX = "LICENCE_CODE_PLACEHOLDER";

        //返回码
        public const int RESULT_CODE_FOUND = 1;
        /// <summary>
        /// Lookup results use 1 for found, 0 for not found and -1 for error. A caller can therefore
        /// test result &gt; 0 for a hit and result &lt; 0 for a failure, and 0 is the only "no
        /// match" value.
        /// </summary>
        public const int RESULT_CODE_NOT_FOUND = 0;
        public const int RESULT_CODE_ERROR = -1;

        //路径相关
        public const string DIR_PROGRAM_DATA = @"C:\ProgramData";
        /// <summary>
        /// The MySQL bin folder and service name are fixed defaults. The path names the 5.7 server
        /// folder, so a machine with another server version or install folder has a different path.
        /// The INI keys dir_mysql_bin and service_name_mysql further down carry settings with
        /// matching names.
        /// </summary>
        public const string DIR_MYSQL_BIN = @"C:\Program Files\MySQL\MySQL Server 5.7\bin";
        public const string SERVICE_NAME_MYSQL = "MySQL";
        /// <summary>
        /// These folder names are the segments joined into DIR_LOCAL_MS_STORE and DIR_TEMP_MS_STORE
        /// below. FOLDER_NAME_AUTH is not part of either path.
        /// </summary>
        public const string FOLDER_NAME_JALLETIA = @"jalleTia";
        public const string FOLDER_NAME_JALLETIA_SYSTEM = @"jalleTia System";
        public const string FOLDER_NAME_LOCAL = @"Local";
        public const string FOLDER_NAME_TEMP = @"Temp";
        public const string FOLDER_NAME_AUTH = @"Auth";
        /// <summary>
        /// The path is joined at compile time, for example C:\ProgramData + \jalleTia + \jalleTia
        /// System + \Local gives C:\ProgramData\jalleTia\jalleTia System\Local. It only changes if
        /// one of the parts above changes.
        /// </summary>
        public const string DIR_LOCAL_MS_STORE = DIR_PROGRAM_DATA + @"\" + FOLDER_NAME_JALLETIA + @"\" + FOLDER_NAME_JALLETIA_SYSTEM + @"\" + FOLDER_NAME_LOCAL;
        /// <summary>
        /// This is built the same way as the local store path but ends in \Temp, so both folders
        /// share the parent C:\ProgramData\jalleTia\jalleTia System.
        /// </summary>
        public const string DIR_TEMP_MS_STORE = DIR_PROGRAM_DATA + @"\" + FOLDER_NAME_JALLETIA + @"\" + FOLDER_NAME_JALLETIA_SYSTEM + @"\" + FOLDER_NAME_TEMP;

        //文件名
        public const string FILE_NAME_MAC = "ma.cert";
        public const string FILE_NAME_LICENSE = "li.cert"; //Key - Value
        public const string FILE_NAME_AUTH = "au.cert"; //正文
        public const string FILE_NAME_AUTH_COMPANY = "co.cert"; //授权公司名
        public const string FILE_NAME_AUTH_DATE = "dt.cert";
        /// <summary>
        /// Unlike the licence files above, which share the .cert extension, the trial file is an
        /// INI file.
        /// </summary>
        public const string FILE_NAME_TRIAL = "trial.ini";
        /// <summary>
        /// Licence keys are mostly two letters (SN, AT, OF, ED, PS, TP, PK, IA, MP), with three
        /// longer ones: SMALL_CHANGE, AT_DATE and ET_DATE. AT and AT_DATE share a prefix, so a
        /// lookup must match the whole key; a prefix match on "AT" would also hit AT_DATE.
        /// </summary>
        public const string KEY_NAME_SN = "SN";
        public const string KEY_NAME_ACTIVATED = "AT";
        public const string KEY_NAME_OFFLINE = "OF";
        public const string KEY_NAME_EDITION = "ED";
        public const string KEY_NAME_PURCHASE_SHIPPING = "PS";
        public const string KEY_NAME_TAXED_PRICE = "TP";
        public const string KEY_NAME_PICKING = "PK";
        public const string KEY_NAME_INVENTORY_ALERT = "IA";
        public const string KEY_NAME_MULTI_PIC = "MP";
        public const string KEY_NAME_SMALL_CHANGE = "SMALL_CHANGE";
        public const string KEY_NAME_ACTIVATED_DATE = "AT_DATE";
        public const string KEY_NAME_EXPIRED_DATE_AFTER_SALES_SERVICE= "ET_DATE";

        //安装包名称
        public const string SW_NAME_CN = "尤力克进销存";
        /// <summary>
        /// The first installer name is in Chinese for the domestic build and the second is in
        /// English for the international build.
        /// </summary>
        public const string SW_NAME_INTL = "jalleTia System";

        //版本
        public const int EDITION_FREE = 0;
        /// <summary>
        /// Editions are numbered 0 to 5. The domestic tiers free, micro, pro and ultimate take 0 to
        /// 3, and the international pro and ultimate take 4 and 5. A range test such as edition
        /// &gt;= EDITION_PRO therefore also matches both international editions.
        /// </summary>
        public const int EDITION_MICRO = 1;
        public const int EDITION_PRO = 2;
        public const int EDITION_ULTIMATE = 3;
        public const int EDITION_INTERNATIONAL_PRO = 4;
        public const int EDITION_INTERNATIONAL_ULTIMATE = 5;

        //激活失败错误代码
        public const int ACTIVATE_ERR_CODE_400 = 400; //序列号不可为空
        /// <summary>
        /// Activation error codes reuse the numbers of HTTP 4xx client errors but carry their own
        /// meanings, given in the comment on each line. For example, 404 here means the limit of
        /// licensed computers was reached, not a missing page, and 412 marks a failed HTTP request.
        /// So a returned 404 must not be read as an HTTP status.
        /// </summary>
        public const int ACTIVATE_ERR_CODE_401 = 401; //序列号不存在
        public const int ACTIVATE_ERR_CODE_402 = 402; //未授权
        public const int ACTIVATE_ERR_CODE_403 = 403; //已激活
        public const int ACTIVATE_ERR_CODE_404 = 404; //达到授权电脑数上限
        public const int ACTIVATE_ERR_CODE_405 = 405; //授权失败
        public const int ACTIVATE_ERR_CODE_408 = 408; //未过安装有效期
        public const int ACTIVATE_ERR_CODE_409 = 409; //数据连接错误
        public const int ACTIVATE_ERR_CODE_410 = 410; //数据关闭错误
        public const int ACTIVATE_ERR_CODE_412 = 412; //Http请求时错误
        public const int ACTIVATE_ERR_CODE_415 = 415; //机器码重复
        public const int ACTIVATE_ERR_CODE_416 = 416; //无可用商业许可
        public const int ACTIVATE_ERR_CODE_417 = 417; //服务器未知错误
        public const int ACTIVATE_ERR_CODE_418 = 418; //无可用安装
        public const int ACTIVATE_ERR_CODE_419 = 419; //可用安装数不足
        public const int ACTIVATE_ERR_CODE_422 = 422; //请求缺少必要参数

        //行业领域
        public const int FIELD_OTHER = 0;
        /// <summary>
        /// Industry fields are numbered 0 to 10, with 0 as the catch-all "other" value, which is
        /// also default(int).
        /// </summary>
        public const int FIELD_CLOTHING = 1;
        public const int FIELD_ELECTRONIC = 2;
        public const int FIELD_BUILDING_MATERIALS = 3;
        public const int FIELD_FOOD = 4;
        public const int FIELD_MEDICINE = 5;
        public const int FIELD_BABY_CARE = 6;
        public const int FIELD_BEAUTY_CARE = 7;
        public const int FIELD_SPORT = 8;
        public const int FIELD_AUTO_PARTS = 9;
        public const int FIELD_INDUSTRIAL_MATERIALS = 10;

        //官网下载链接
        public const string URL_OFFICAIL_WEBSITE = "http://www.jalletia.example";

        //常量
        public const string DNS = "http://www.jalletia.example";
        /// <summary>
        /// The four upgrade manifests are XML files in the same download folder and differ only in
        /// file name: simplified Chinese, traditional Chinese, English and a debug feed.
        /// </summary>
        public const string HTTP_UPGRADE_CN = "http://www.jalletia.example/download/upgrade/seltalor/upgrade.xml";
        public const string HTTP_UPGRADE_TRADITIONAL = "http://www.jalletia.example/download/upgrade/seltalor/upgrade_traditional.xml";
        public const string HTTP_UPGRADE_ENGLISH = "http://www.jalletia.example/download/upgrade/seltalor/upgrade_english.xml";
        public const string HTTP_UPGRADE_DEBUG = "http://www.jalletia.example/download/upgrade/seltalor/upgrade_debug.xml";

        //URL
        public const string URL_LICENSE_CN = "http://www.jalletia.example/agreement/license.html";
        /// <summary>
        /// The licence agreement page comes in a Chinese and an English version at the same path,
        /// differing only in the _en suffix.
        /// </summary>
        public const string URL_LICENSE_EN = "http://www.jalletia.example/agreement/license_en.html";

        //发票模版ID
        public const int INVOICE_NORMAL = 1;
        /// <summary>
        /// The invoice template ids start at 1, so 0 is not a template id here.
        /// </summary>
        public const int INVOICE_PRO = 2;

        //适用版本
        public const int FOR_EDITION_ALL = 0;
        /// <summary>
        /// 0 means a feature applies to every edition, and 1 limits it to the ultimate edition.
        /// </summary>
        public const int FOR_EDITION_ALTIMATE_ONLY = 1;

        //料号所属领域
        public const int FILED_OTHER = 0;
        /// <summary>
        /// The FILED codes carry the same numbers, in the same order, as the FIELD codes above; for
        /// example, both use 5 for medicine and 9 for auto parts. A number written with one set
        /// maps to the matching entry of the other.
        /// </summary>
        public const int FILED_CLOTHES = 1;
        public const int FILED_ELECTRONIC = 2;
        public const int FILED_BUILDING_MATERIALS = 3;
        public const int FILED_FOODS = 4;
        public const int FILED_MEDICINE = 5;
        public const int FILED_KIDS = 6;
        public const int FILED_SKIN_CARE = 7;
        public const int FILED_SPORT = 8;
        public const int FILED_AUTO_PARTS = 9;
        public const int FILED_INDUSTRIAL_MATERIALS = 10;

        //免费更新系统，使用回调时的默认页面
        public const string URL_DEFAULT_CN = "http://www.baidu.com";
        /// <summary>
        /// Two fallback pages for the update callback: the first for the domestic build and the
        /// second for the international build.
        /// </summary>
        public const string URL_DEFAULT_INTL = "http://www.bing.com";

        //授权公司ID，硬编码
        public const string SW_ID = "SW_ID_PLACEHOLDER";
        /// <summary>
        /// URL_API is the base folder of the business API. Each of the four PHP endpoints after it
        /// equals URL_API followed by a script name. They are written out in full rather than built
        /// from URL_API, so moving the API means changing all five strings.
        /// </summary>
        public const string URL_API = "http://www.jalletia.example/api/biz/";
        public const string URL_CHECK_PC_V13 = "http://www.jalletia.example/api/biz/verify_v13.php";
        public const string URL_REG = "http://www.jalletia.example/api/biz/reg.php";
        public const string URL_CAN_ADD_COMPANY = "http://www.jalletia.example/api/biz/can_add_company.php";
        public const string URL_DISABLE_ADD_COMPANY = "http://www.jalletia.example/api/biz/disable_add_company.php";
        /// <summary>
        /// The two purchase pages differ only in their item ids: one for the domestic build and one
        /// for the international build.
        /// </summary>
        public const string URL_BUY_CN = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";
        public const string URL_BUY_INTERNATIONAL = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";

        //json返回结果
        public const int JSON_RETURN_SUCCESS = 1;
        /// <summary>
        /// Success is 1, not 200, so these are server result codes rather than HTTP statuses.
        /// JSON_RETURN_NOT_ACTIVATED has the same value, 402, as ACTIVATE_ERR_CODE_402.
        /// </summary>
        public const int JSON_RETURN_NOT_ACTIVATED = 402;

        //错误代码 - 非http返回码
        public const int ERR_NO_INTERNET = -1;
        /// <summary>
        /// Local error codes are negative, so they cannot clash with HTTP status codes, which are
        /// all positive three-digit numbers. ERR_NO_INTERNET has the same value, -1, as
        /// RESULT_CODE_ERROR and INVALID_INT.
        /// </summary>
        public const int ERR_DATA_TYPE = -2;
        public const int ERR_CAN_NOT_GET_DISK_INFO = -3;
        public const int ERR_SERVER_NO_RESPONSE = -4;

        //数据相关常量
        public const int LEN_SWSN = 16;
        /// <summary>
        /// LEN_SWSN is a fixed length of 16. The HTTP resend limit is 3, item pictures are capped
        /// at 16, and SQL statements per batch at 500.
        /// </summary>
        public const int MAX_RESEND_HTTP = 3;
        public const int MAX_ITEM_PICS = 16;
        public const int MAX_NUMBER_OF_SQL = 500;
        /// <summary>
        /// The minimum password length is 6. INIT_PSW further down is exactly six characters long,
        /// so it meets this minimum with nothing to spare.
        /// </summary>
        public const int LEN_MIN_PSW = 6;
        /// <summary>
        /// Sixteen goods rows per printed page is the default. EXCEL_ROW_HEIGHT_ADD_FOR_PRINT is
        /// added to a row height for printing, so a row of height 15 becomes 18.
        /// </summary>
        public const int DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE = 16;
        public const int EXCEL_ROW_HEIGHT_ADD_FOR_PRINT = 3;

        //常用数据
        public const int INVALID_INT = -1;
        /// <summary>
        /// INVALID_INT uses -1, like the other "no value" markers in this class. Description and
        /// note texts are each capped at 100 characters, a tenth of the MAX_LEN_DESC limit of 1000
        /// further down.
        /// </summary>
        public const int MAX_LEN_SHOW_DESC = 100;
        public const int MAX_LEN_NOTE = 100;

        public const int MIN_GRID_HEIGHT = 450;

        ///加盐值
        public const string SALT1 = "SALT1_PLACEHOLDER";
        public const string SALT2 = "SALT2_PLACEHOLDER";
        public const string SALT3 = "SALT3_PLACEHOLDER";
        public const string SALT4 = "SALT4_PLACEHOLDER";
        /// <summary>
        /// MAX_DP = 6 matches the six digits after the decimal point in MAX_PRICE and MAX_AMOUNT at
        /// the end of the class. A value rounded to MAX_DP places therefore never has more fraction
        /// digits than those limits allow.
        /// </summary>
        public const int MAX_DP = 6;
        /// <summary>
        /// The connection timeout is 10. The command timeouts below are in seconds, as their
        /// comment says: 100 for ordinary commands and 5 for quick ones, so a quick command is
        /// given a twentieth of the ordinary wait.
        /// </summary>
        public const int TIMEOUT_CNN = 10;
        //数据库命令时间，单位为秒
        public const int TIMEOUT_CMD = 100;
        //可快速执行的命令用的超时时间
        public const int TIMEOUT_CMD_FAST = 5;

        //信用管理相关
        public const decimal ERROR_RANGE = 1M;
        /// <summary>
        /// ERROR_RANGE is the decimal value 1, used as a tolerance for credit checks. IS_CUSTOMER 1
        /// and IS_SUPPLIER 2 match TYPE_CUSTOMER and TYPE_SUPPLIER further down. There, 3 equals 1
        /// | 2, so (type &amp; TYPE_SUPPLIER) != 0 holds for both 2 and 3.
        /// </summary>
        public const int IS_CUSTOMER = 1;
        public const int IS_SUPPLIER = 2;

        //模块功能菜单ID - 历史遗留问题：销售单据 和 进货单据的模块ID混用了
        //  客户报表
        public const int MSG_ID_INVALID = -1;
        /// <summary>
        /// FAIL_EXEC_SQL shares -1 with MSG_ID_INVALID above. The module ids below fall into number
        /// ranges: sales and customers 1–53, purchasing and suppliers 99–122, item records 199–206,
        /// staff, routes and barcodes 210–212, finance 249–282, settings 299–305, inventory
        /// 348–365, and other tools 400–401. Most ranges open with a group id just below their
        /// members; for example, MSG_ID_PURCHASE = 99 comes before 100–122.
        /// </summary>
        public const int FAIL_EXEC_SQL = -1;
        public const int MSG_ID_QTN = 1;
        public const int MSG_ID_QTN_LIST = 2;
        public const int MSG_ID_SO = 3;
        public const int MSG_ID_SO_LIST = 4;
        public const int MSG_ID_SO_FOLLOW_UP = 5;
        public const int MSG_ID_CREATE_SO_FROM_QTN = 6;
        public const int MSG_ID_SALE = 8;
        public const int MSG_ID_POS = 9;
        public const int MSG_ID_SB = 10;
        public const int MSG_ID_SR = 11;
        public const int MSG_ID_INVOICE_LIST = 12; //这两个是单据列表功能
        public const int MSG_ID_PICKING = 13;
        public const int MSG_ID_CREATE_INVOICE_FROM_SO = 14;
        public const int MSG_ID_CREATE_INVOICE_FROM_MULTIPLE_SO = 15;
        public const int MSG_ID_DN = 16;
        public const int MSG_ID_INVOICE = 20;
        public const int MSG_ID_CUSTOMER = 30;
        public const int MSG_ID_CUSTOMER_EDIT = 31;
        public const int MSG_ID_CUSTOMER_IMPORT = 32;
        public const int MSG_ID_EP= 33;
        /// <summary>
        /// Sales report ids run 50 to 53, separate from the document ids below 20 and the customer
        /// ids 30 to 33.
        /// </summary>
        public const int MSG_ID_SALES_QTY = 50;
        public const int MSG_ID_SALE_STATISTICS_BY_CUSTOMER = 51;
        public const int MSG_ID_EMPLOYEE_PERFORMANCE= 52;
        public const int MSG_ID_SALES_DETAIL = 53;

        //  供应商报表 - 采购订单用了100~109的号，这里只能用120以上
        public const int MSG_ID_PURCHASE = 99;
        /// <summary>
        /// MSG_ID_SUPPLIER = 100 sits between the purchase group id 99 and the purchase-order ids
        /// 101 to 108.
        /// </summary>
        public const int MSG_ID_SUPPLIER = 100;
        public const int MSG_ID_PO = 101;
        public const int MSG_ID_PO_LIST = 102;
        public const int MSG_ID_PURCHASE_ADVISER = 103;
        public const int MSG_ID_PURCHASE_RECEIPT = 105;  //这两个是单据列表功能
        public const int MSG_ID_PURCHASE_RETURN = 106;   //这两个是单据列表功能
        public const int MSG_ID_PURCHASE_RECEIPT_LIST = 107;//这两个是单据列表功能
        public const int MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO = 108;
        public const int MSG_ID_SUPPLIER_STATEMENT = 120;
        public const int MSG_ID_SHIPPING = 121;
        public const int MSG_ID_PURCHASE_DETAILS = 122;

        //  物品档案
        public const int MSG_ID_BASE_DATA = 199;
        /// <summary>
        /// Item-record actions follow the main goods id 200 in this order: add, edit, view, import,
        /// export, select (201 to 206). MSG_ID_BASE_DATA = 199 heads the group.
        /// </summary>
        public const int MSG_ID_GOODS = 200; 
        public const int MSG_ID_GOODS_ADD = 201;
        public const int MSG_ID_GOODS_EDIT = 202;
        public const int MSG_ID_GOODS_VIEW = 203;
        public const int MSG_ID_GOODS_IMPORT = 204;
        public const int MSG_ID_GOODS_EXPORT = 205;
        public const int MSG_ID_GOODS_SELECT = 206;

        //  系统基本信息
        public const int MSG_ID_EMPLOYEE = 210;
        public const int MSG_ID_ROUTE = 211;
        public const int MSG_ID_PRINT_BARCODE = 212;

        // 财务相关
        public const int MSG_ID_FINANCE = 249;
        /// <summary>
        /// Each entry screen here is paired with its list or query screen one number higher:
        /// 250/251, 252/253, 258/259 and 260/261. So adding 1 to an entry id gives its list id.
        /// </summary>
        public const int MSG_ID_PAYMENT_RECEIPT = 250; //收款单
        public const int MSG_ID_PAYMENT_RECEIPT_LIST = 251; //收款单查询
        public const int MSG_ID_PAYMENT_VOUCHER = 252; //付款单
        public const int MSG_ID_PAYMENT_VOUCHER_LIST = 253; //付款单查询
        public const int MSG_ID_EXPENSE = 258;
        public const int MSG_ID_EXPENSE_QUERY = 259;
        public const int MSG_ID_INCOME = 260;
        public const int MSG_ID_INCOME_QUERY = 261;
        public const int MSG_ID_CUSTOMER_STATEMENT = 264;
        public const int MSG_ID_CUSTOMER_AR= 271; //应收账
        public const int MSG_ID_SUPPLIER_AP= 272; //应付账
        public const int MSG_ID_JOURNALS = 273;
        public const int MSG_ID_NET_PROFIT = 280;
        public const int MSG_ID_GROSS_PROFIT = 281;
        public const int MSG_ID_GROSS_PROFIT_DETAILS = 282;

        // 系统设置
        public const int MSG_ID_SETTINGS = 299;
        /// <summary>
        /// Settings ids run 300 to 305, below the group id MSG_ID_SETTINGS = 299.
        /// </summary>
        public const int MSG_ID_USER_SETTINGS = 300;
        public const int MSG_ID_ROLE_EDIT = 301;
        public const int MSG_ID_SYS_PARA_SETTINGS = 302;
        public const int MSG_ID_PRINT_TEMPLATE = 303;
        public const int MSG_ID_START_LETTERS = 304;
        public const int MSG_ID_ROLES = 305;
        // 库存管理
        public const int MSG_ID_INVENTORY = 348;
        public const int MSG_ID_WAREHOUSE = 349;
        /// <summary>
        /// Inventory documents pair each entry id with its list id one higher: transfers 350/351,
        /// adjustments 352/353, internal receipts 354/355, goods issues 356/357. Reports follow at
        /// 360 to 362.
        /// </summary>
        public const int MSG_ID_INVENTORY_TRANSFER= 350;
        public const int MSG_ID_INVENTORY_TRANSFER_LIST = 351;
        public const int MSG_ID_INVENTORY_ADJUSTMENT = 352;
        public const int MSG_ID_INVENTORY_ADJUSTMENT_LIST = 353;
        public const int MSG_ID_INTERNAL_GOODS_RECEIPT = 354;
        public const int MSG_ID_INTERNAL_STOCK_IN_LIST = 355;
        public const int MSG_ID_INVENTORY_GOODS_ISSUE = 356;
        public const int MSG_ID_INVENTORY_GOODS_ISSUE_LIST = 357;
        public const int MSG_ID_INVENTORY_REPORT = 360;
        public const int MSG_ID_INVENTORY_DETAIL_REPORT = 361;
        public const int MSG_ID_INVENTORY_IN_OUT_SUMARRY = 362;
        public const int MSG_ID_BATCH_NO_LIST = 363; //库存批次查询
        public const int MSG_ID_SELECT_BATCH_NO = 364; //选择批次

        /// <summary>
        /// The adjustment import takes 365, the next number after the batch selector 364, which
        /// keeps it inside the inventory range.
        /// </summary>
        public const int MSG_ID_INVENTORY_ADJUSTMENT_IMPORT = 365; //从excel表格导入库存调整数据

        // 其他功能
        public const int MSG_ID_TECH_SUPPORT = 400;
        public const int MSG_ID_RECALCULATE_COST = 401;

        // 密码
        public const string INIT_PSW = "123456";

        //操作类型
        public const int OP_TYPE_ADD = 1;
        /// <summary>
        /// Operation types 1 to 4 are add, edit, view and delete. Types 5 to 7 are adds that start
        /// from an existing order, sales order or quotation, so op &gt;= OP_TYPE_ADD_FROM_ORDER
        /// picks out every add-from-source case.
        /// </summary>
        public const int OP_TYPE_EDIT = 2;
        public const int OP_TYPE_VIEW = 3;
        public const int OP_TYPE_DELETE = 4;
        public const int OP_TYPE_ADD_FROM_ORDER = 5;
        public const int OP_TYPE_ADD_FROM_SO = 6;
        public const int OP_TYPE_ADD_FROM_QTN = 7;

        //条码相关
        public const int BARCODE_PREFIX_TYPE_YEAR = 0;
        /// <summary>
        /// Barcode prefix type 0 names a year-based prefix and 1 a fixed one.
        /// </summary>
        public const int BARCODE_PREFIX_TYPE_FIXED = 1;

        //打印类型
        public const int PRINT_TYPE_PRINT = 1;
        /// <summary>
        /// Print actions 1 to 3 send to the printer, open a preview or export.
        /// </summary>
        public const int PRINT_TYPE_PREVIEW = 2;
        public const int PRINT_TYPE_EXPORT = 3;

        //导入Excel的类型
        public const int EXPORT_CUSTOMER = 1;
        /// <summary>
        /// Export kinds run 1 to 7. Kinds 1 to 3 are master data (customers, suppliers, goods) and
        /// kinds 4 to 7 are reports and lists.
        /// </summary>
        public const int EXPORT_SUPPLIER = 2;
        public const int EXPORT_GOODS = 3;
        public const int EXPORT_IN_OUT_SUMMARY_REPORT = 4;
        public const int EXPORT_BATCH_NO_LIST = 5;
        public const int EXPORT_INVENTORY_REPORT = 6;
        public const int EXPORT_INVENTORY_COUNT = 7;

        //常用 - 字符
        public const string MAC_ADDR = "MAC";
        /// <summary>
        /// These are char constants, usable where a char is needed, such as string.Split(char).
        /// CHAR_SEMICOLON_CN is the full-width semicolon U+FF1B, a different character from ';', so
        /// splitting on ';' alone leaves any '；' in the text. CHAR_NOT holds '.'.
        /// </summary>
        public const char CHAR_SEPARATOR = '-';
        public const char CHAR_VERTICAL_LINE = '|';
        public const char CHAR_COMMA = ',';
        public const char CHAR_SEMICOLON = ';';
        public const char CHAR_SEMICOLON_CN = '；';
        public const char CHAR_NOT = '.';
        public const char CHAR_EQUAL = '=';

        //常用 - 符号
        public const string SEPARATOR = "-";
        /// <summary>
        /// SEPARATOR is the string form of CHAR_SEPARATOR. TAB and TAB2 are four and eight spaces,
        /// not the tab character. SINGLE_QUOTES is a single apostrophe; the backslash in "\'" is
        /// only an escape.
        /// </summary>
        public const string UNDERLINE = "_";
        public const string GREATER_THAN_SIGN = ">";
        public const string SPACE = " ";
        public const string TAB = "    ";
        public const string TAB2 = "        ";
        public const string SLASH = "/";
        public const string SLASH_WITH_SPACES = " / ";
        public const string DOT = ".";
        public const string COLON = ":";
        public const string SINGLE_QUOTES = "\'";
        public const string QUESTION_MARK = "?";
        public const string COMMA = ",";
        public const string PLUS_WITH_SPACES = " + ";
        public const string SEMICOLON = ";";
        public const string TO = " To ";
        public const string SQUARE_BRACKET_LEFT = "[";
        public const string SQUARE_BRACKET_RIGHT = "]";

        //INI相关
        public const string INI_TRAIL = "trial";
        /// <summary>
        /// INI_TRAIL holds "trial", the same text as INI_FIELD_TRIAL further down and the stem of
        /// FILE_NAME_TRIAL. Keys here mix upper case (USER_ID) and lower case
        /// (user_name_last_login), so each must be used exactly as written.
        /// </summary>
        public const string INI_USER_ID = "USER_ID";
        public const string INI_DEF_WAREHOUSE_ID = "DEF_WAREHOUSE_ID";
        public const string INI_DEF_WAREHOUSE_ID_CBO = "DEF_WAREHOUSE_ID_CBO";
        public const string INI_SUPPLIER_ID = "SUPPLIER_ID";
        public const string INI_LOGIN = "LOGIN";
        public const string INI_USER_NAME_LAST_LOGIN = "user_name_last_login";
        public const string INI_USER_ID_LAST_LOGIN = "user_id_last_login";
        public const string INI_REMEMBER_PSW = "remember_psw";
        public const string INI_PSW = "kk";
        public const string INI_LANGUAGE = "LANGUAGE";

        //INI功能模块
        public const string INI_DEFAULT = "default";
        /// <summary>
        /// These two name INI sections rather than keys: a default section and one for print
        /// templates.
        /// </summary>
        public const string INI_PRINT_TEMPLATES = "print_templates";

        //INI功能模块 - 公司设置
        public const string INI_ALREADY_RENAME = "already_rename_v1";
        public const string INI_ALREADY_RENAME_TEMPLATE_CN = "ALREADY_RENAME_TEMPLATE_CN"; //解决 印尼语/泰语/越南语 的的水印乱码问题
        public const string INI_ALREADY_COPY_TEMPLATE_SR = "ALREADY_COPY_TEMPLATE_SR"; //解决 印尼语/泰语/越南语 的的水印乱码问题
        public const string INI_ALREADY_COPY_TEMPLATE_PR = "ALREADY_COPY_TEMPLATE_PR"; //解决 印尼语/泰语/越南语 的的水印乱码问题

        //INI功能模块 - 登录界面 - USER.ini
        public const string INI_FIELD_REMEMBER = "remember";

        //INI功能模块 - 系统设置
        public const string INI_SHOW_DISABLED_WAREHOUSE = "show_disabled_warehouse";
        /// <summary>
        /// INI_SETTINGS names a section, while most others here name keys. INI_SERVER_ID and
        /// INI_FIELD_SERVER_ID further down both hold "server_id".
        /// </summary>
        public const string INI_SETTINGS = "settings";
        public const string INI_DIR_MYSQL_BIN = "dir_mysql_bin";
        public const string INI_SERVICE_NAME_MYSQL = "service_name_mysql";
        public const string INI_ENABLE_MULTISERVER = "enable_multiserver";
        public const string INI_SERVER_ID = "server_id"; // version.ini
        public const string INI_AUTO_CHECK_NEW_VERSION = "auto_check_new_version_when_startup";
        public const string INI_VERSION = "version";
        public const string INI_SHOW_UPGRADE_BTN_ON_ABOUT = "show_upgrade_btn_on_about";

        //INI功能模块 - 单据查询/单据打印查询
        public const string INI_IS_INTERNATIONAL_VSERSION = "is_international_version";
        /// <summary>
        /// Flags and display switches for document queries and printouts. The two is_updated keys
        /// use lower case, while the switches for whole-document discount, excluding inventory
        /// count, hiding zero stock and currency symbols use upper case.
        /// </summary>
        public const string INI_UPDATED_CS_CODE = "is_updated_cs_code";
        public const string INI_UPDATED_EMPLOYEE_CODE = "is_updated_employee_code";
        public const string INI_SHOW_WHOLE_DISCOUNT = "SHOW_WHOLE_DISCOUNT";
        public const string INI_EXCLUDE_INVENTORY_COUNT = "EXCLUDE_INVENTORY_COUNT";
        public const string INI_HIDE_ZERO_INVENTORY = "HIDE_ZERO_INVENTORY";
        public const string INI_SHOW_CURRENCY_SYMBOL = "SHOW_CURRENCY_SYMBOL"; //单据 所有金额是否附带币种符号（前置）



        //INI功能模块 - 单据查询/单据打印查询 - 查询条件 - 共同
        public const string INI_MSG_ID = "MSGID";
        /// <summary>
        /// Saved query conditions shared by document lists and print queries: party, address, plate
        /// number, route, delivery and payment, staff, a date range, tax rates and whether to show
        /// cost.
        /// </summary>
        public const string INI_CUSTOMER_ID = "CUSTOMER_ID";
        public const string INI_CUSTOMER_ADDR = "CUSTOMER_ADDR";
        public const string INI_LICENSE_PLATE_NO = "LICENSE_PLATE_NO";
        public const string INI_ROUTE = "ROUTE";
        public const string INI_DELIVERY_WAY = "DELIVERY_WAY";
        public const string INI_DELIVERY_STATUS = "DELIVERY_STATUS";
        public const string INI_PAYMENT_MODE = "PAYMENT_MODE"; 
        public const string INI_EMPLOYEE = "EMPLOYEE";
        public const string INI_SALESMAN = "SALESMAN";
        public const string INI_PURCHASER = "PURCHASER";
        public const string INI_DATE_RANGE_TYPE = "DATE_RANGE_TYPE";
        public const string INI_START_DATE = "START_DATE"; //单据打印查询
        public const string INI_END_DATE = "END_DATE"; //单据打印查询
        public const string INI_TAX_RATE_SALES = "TAX_RATE_SALES";
        public const string INI_TAX_RATE_PURCHASE = "TAX_RATE_PURCHASE";
        public const string INI_SAME_TAX_RATE_PURCHASE = "SAME_TAX_RATE_PURCHASE";
        public const string INI_SHOW_COST = "SHOW_COST";


        //INI功能模块 - 账户列表
        public const string INI_HIDE_NO_ARREARS = "HIDE_NO_ARREARS";
        /// <summary>
        /// Account list options: a switch to hide accounts with no arrears, and a sort choice.
        /// </summary>
        public const string INI_SORT = "SORT";
        //INI功能模块 - 供应商对账单
        public const string INI_SHOW_INVENTORY = "SHOW_INVENTORY";
        public const string INI_UPGRADED_SUPPLIER_STATEMENT_TEMPLATE = "ALREADY_UPGRADE_SUPPLIER_STATEMENT_TEMPLATE";

        //INI功能模块 - 账户设置
        public const string INI_SHOW_ITEM_DETAIL = "SHOW_ITEM_DETAIL";
        /// <summary>
        /// Account setting switches, two of them for whether receipts and payments default to the
        /// full amount.
        /// </summary>
        public const string INI_SHOW_OPENNING_BALANCE = "SHOW_OPENNING_BALANCE";
        public const string INI_DEF_RECEIVE_FULL_PAYMENT = "DEF_RECEIVE_FULL_PAYMENT";
        public const string INI_DEF_PAY_FULL_PAYMENT = "DEF_PAY_FULL_PAYMENT";

        //INI功能模块 - 数据修复 -  fix_v101_setting.ini
        public const string INI_NEED_FIX_OLD_DATA = "NEED_FIX_OLD_DATA";
        /// <summary>
        /// Each key names one data-repair task for the repair file given in the group heading. They
        /// cover old payment, deposit, order, return, adjustment and print-template data.
        /// </summary>
        public const string INI_OLD_SALES_PAYMENT_DATA = "OLD_SALES_PAYMENT_DATA";
        public const string INI_OLD_PURCHASE_PAYMENT_DATA = "OLD_PURCHASE_PAYMENT_DATA";
        public const string INI_OLD_DEPOSIT_DATA = "OLD_DEPOSIT_DATA";
        public const string INI_OLD_SOID = "OLD_SOID";
        public const string INI_OLD_RETURN_DATA_ERROR = "OLD_RETURN_DATA_ERROR";
        public const string INI_OLD_ADJUSTMENT = "OLD_ADJUSTMENT";
        public const string INI_OLD_PRINT_TEMPLATE_RETURN = "OLD_PRINT_TEMPLATE_RETURN";
        public const string INI_OLD_PRINT_TEMPLATE_DN = "OLD_PRINT_TEMPLATE_DN";
        public const string INI_NEED_FIX_RETURN_NO = "NEED_FIX_RETURN_NO";

        //INI功能模块 - 数据修复 -  fix_payment_terms_v103.ini
        public const string INI_NEED_FIX_PAYMENT_TERMS_ID = "NEED_FIX_PAYMENT_TERMS_ID";

        //INI功能模块 - 数据修复 -  need_fix_role.ini
        public const string INI_NEED_FIX_PERMISSION = "NEED_FIX_PERMISSION";

        //INI功能模块 - 数据修复 - fix_warehouse_id_pd.ini
        public const string INI_NEED_FIX_WAREHOUSE_ID_OF_PO_DETAIL = "FIX_WAREHOUSE_ID_OF_PO_DETAIL";
        //INI功能模块 - 数据修复 - fix_is_tax_inclusive_so_and_qtn.ini
        public const string INI_NEED_FIX_IS_TAX_INCLUSIVE = "NEED_FIX_IS_TAX_INCLUSIVE";

        //INI功能模块 - 修复销售价格字段历史遗留问题
        public const string INI_NEED_FIX_SALES_TAXED_PRICE = "NEED_FIX_SALES_TAXED_PRICE";

        //INI功能模块 - 物品档案导入
        public const string INI_DEFAULT_DATE = "DEFAULT_DATE";

        //INI功能模块 - 盘库表 - 盘库表日期设置
        public const string INI_DATE_FROM_INVENTORY_DETAIL = "DATE_FROM_INVENTORY_DETAIL";
        /// <summary>
        /// The inventory-detail dates are stored as a from date, a switch to give an explicit end
        /// date, and the end date itself.
        /// </summary>
        public const string INI_SPECIFY_TO_DATE_INVENTORY_DETAIL = "SPECIFY_TO_DATE_INVENTORY_DETAIL";
        public const string INI_DATE_TO_INVENTORY_DETAIL = "DATE_TO_INVENTORY_DETAIL";

        //INI功能模块 - window frame - 位置
        public const string INI_NAV_IS_OPEN = "NAV_IS_OPEN";

        //INI功能模块 - 调试用
        public const string INI_IS_DEBUG = "is_debug";
        /// <summary>
        /// Debug-related keys, including a URL, three manual links (simplified Chinese, traditional
        /// Chinese, English) and two contact entries.
        /// </summary>
        public const string INI_DEBUG = "debug";
        public const string INI_URL = "url";
        public const string INI_MANUAL_CN = "manual_cn";
        public const string INI_MANUAL_TC = "manual_tcn";
        public const string INI_MANUAL_EN = "manual_en";
        public const string INI_QQ = "qq";
        public const string INI_QQ1 = "qq1";

        //INI功能模块 - 打印模版
        public const string INI_FIELD_SALES_BILL = "sb";
        /// <summary>
        /// Each key names the print template chosen for one document type. The values are lowercase
        /// words or short forms such as sb, so, pi and po.
        /// </summary>
        public const string INI_FIELD_INVOICE = "invoice";
        public const string INI_FIELD_SALES_ORDER = "so";
        public const string INI_FIELD_QUOTATION = "quotation";
        public const string INI_FIELD_PI = "pi";
        public const string INI_FIELD_PO = "po";
        public const string INI_FIELD_RETURN_GOODS = "return_goods";
        public const string INI_FIELD_GOODS_REQUISITION = "goods_requisition";
        public const string INI_FIELD_PICKING = "picking";
        public const string INI_FIELD_INVENTORY_TRANSFER = "inventory_tranfer";
        public const string INI_FIELD_INVENTORY_COUNT = "inventory_count";
        public const string INI_FIELD_STATEMENT = "statement";
        public const string INI_FIELD_CUSTOMER_STATEMENT = "customer_statement";
        public const string INI_FIELD_SUPPLIER_STATEMENT = "supplier_statement";

        //INI功能模块 - 单据打印设置/单据打印查询
        public const string INI_FIELD_ACTIVE_PRINTER = "active_printer";
        /// <summary>
        /// Print settings: active printer, A4 choice, page size, whether to show prices, default
        /// warehouse, title row, default full-in-full and merged purchase-order output.
        /// </summary>
        public const string INI_FIELD_IS_A4 = "is_a4";
        public const string INI_FIELD_PAGE_SIZE = "PAGE_SIZE";
        public const string INI_FIELD_SHOW_PRICE = "SHOW_PRICE";
        public const string INI_FIELD_DEFAULT_WAREHOUSE_ID = "DEFAULT_WAREHOUSE_ID";
        public const string INI_FIELD_TITLE_ROW_NO = "print_template_title_row_no";
        public const string INI_FIELD_DEFAULT_FULL_IN_FULL = "DEFAULT_FULL_IN_FULL";
        public const string INI_FIELD_MERGE_OUTPUT_PO = "marge_output_po";

        //INI功能模块 - 网络监控地址
        public const string INI_FIELD_URL_INTERNET = "url_internet_checking";
        /// <summary>
        /// One key for the internet-check address, plus two domestic and two international check
        /// URLs.
        /// </summary>
        public const string INI_FIELD_URL_CN1 = "url_cn1";
        public const string INI_FIELD_URL_CN2 = "url_cn2";
        public const string INI_FIELD_URL_INTL1 = "url_intl1";
        public const string INI_FIELD_URL_INTL2 = "url_intl2";

        //INI功能模块 - 更新程序
        public const string INI_FIELD_TRIAL = "trial";
        /// <summary>
        /// Updater keys: trial and official switches, company name and id, buy-now prompt, user
        /// count and server id.
        /// </summary>
        public const string INI_FIELD_OFFICIAL = "official";
        public const string INI_FIELD_COMPANY_NAME = "company_name";
        public const string INI_FIELD_COMPANY_ID = "company_id";
        public const string INI_FIELD_NEED_SHOW_BUY_NOW = "need_show_buy_now";
        public const string INI_FIELD_USERS = "users";
        public const string INI_FIELD_SERVER_ID = "server_id";

        //INI功能模块 - 数据导出
        public const string INI_NUM_OF_ROWS_ITEMS_PRINT = "print_rows_of_goods_each_page";
        /// <summary>
        /// Export keys: goods rows per printed page, whose default is
        /// DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE = 16, auto-fit row height and blank-row use.
        /// </summary>
        public const string INI_FIELD_AUTO_FIT_ROW_HEIGHT = "auto_fit_row_height";
        public const string INI_FIELD_USE_BLANK_ROW = "use_blank_row";

        //INI功能模块 - 解决出厂模版的水印乱码问题
        public const string INI_FIELD_ALREADY_INSERT_SYS_PARA_PRINT = "ALREADY_INSERT_SYS_PARA_PRINT";

        //打印模版用常量
        public const string PRINT_TEMPLATE_FOLDER_CN_OLD = "PrintTemplate"; //请勿改动第一个
        public const string PRINT_TEMPLATE_FOLDER_FIXED_TEMPLATE = "FixedTemplate"; //请勿改动第二个
        public const string PRINT_TEMPLATE_FOLDER_CUSTOM_TEMPLATE = "CustomTemplate"; //请勿改动第三个

        //打印模块，从ver1.0.1.5起，分权限、分语言了
        public const string PRINT_TEMPLATE_FOLDER_CN = "PrintTemplateSimplifiedChinese";
        /// <summary>
        /// Each folder from here on is "PrintTemplate" followed by a language's English name, plus
        /// one named Others. All of them start with PRINT_TEMPLATE_FOLDER_CN_OLD, so a prefix match
        /// on "PrintTemplate" hits the old folder and every language folder.
        /// </summary>
        public const string PRINT_TEMPLATE_FOLDER_TCN = "PrintTemplateTraditionalChinese";
        public const string PRINT_TEMPLATE_FOLDER_EN = "PrintTemplateEnglish";
        public const string PRINT_TEMPLATE_FOLDER_INDONESIAN = "PrintTemplateIndonesian";
        public const string PRINT_TEMPLATE_FOLDER_THAI = "PrintTemplateThai";
        public const string PRINT_TEMPLATE_FOLDER_VIETNAMESE = "PrintTemplateVietnamese";
        public const string PRINT_TEMPLATE_FOLDER_ARABIC = "PrintTemplateArabic";
        public const string PRINT_TEMPLATE_FOLDER_FRENCH = "PrintTemplateFrench";
        public const string PRINT_TEMPLATE_FOLDER_GERMAN = "PrintTemplateGerman";
        public const string PRINT_TEMPLATE_FOLDER_JAPANESE = "PrintTemplateJapanese";
        public const string PRINT_TEMPLATE_FOLDER_KOREAN = "PrintTemplateKorean";
        public const string PRINT_TEMPLATE_FOLDER_PORTUGUESE = "PrintTemplatePortuguese";
        public const string PRINT_TEMPLATE_FOLDER_RUSSIAN = "PrintTemplateRussian";
        public const string PRINT_TEMPLATE_FOLDER_SPANISH = "PrintTemplateSpanish";
        public const string PRINT_TEMPLATE_FOLDER_OTHERS = "PrintTemplateOthers";

        //打印模版文件名
        public const string PRINT_TEMPLATE_QUOTATION = "quotation_v2.xlsx";
        /// <summary>
        /// Templates are .xlsx workbooks. Where a document has V1 and V2 files, the names differ so
        /// both can sit in one language folder. Some names keep a version in the file name itself,
        /// such as quotation_v2 and customer_statement_v3.
        /// </summary>
        public const string PRINT_TEMPLATE_SALES_BILL_V1 = "sales_bill.xlsx"; //发货单
        public const string PRINT_TEMPLATE_SALES_BILL_V2 = "bill_of_sale.xlsx"; //销售单
        public const string PRINT_TEMPLATE_SR = "sales_return.xlsx"; //销售退货单
        public const string PRINT_TEMPLATE_SALES_DETAILS = "sales_details.xlsx"; //销售明细表
        public const string PRINT_TEMPLATE_DELIVERY_NOTE = "delivery_note.xlsx"; //送货单
        public const string PRINT_TEMPLATE_RECEIPT = "receipt.xlsx"; //收据
        public const string PRINT_TEMPLATE_INVOICE = "invoice.xlsx"; //发票
        public const string PRINT_TEMPLATE_PICKING = "picking.xlsx"; //拣货单
        public const string PRINT_TEMPLATE_BARCODE = "barcode.xlsx"; //条码打印模版
        public const string PRINT_TEMPLATE_SALES_ORDER = "sales_order_v2.xlsx"; //销售订单
        public const string PRINT_TEMPLATE_SALES_ORDER_FOLLOW_UP = "sales_order_follow_up.xlsx"; //销售订单跟踪报表
        public const string PRINT_TEMPLATE_PI_V1 = "purchase_stock_in.xlsx"; //采购进货单 -- 同一语言环境下不能名字相同
        public const string PRINT_TEMPLATE_PI_V2 = "warehouse_receipt.xlsx"; //仓库收货单 -- 同一语言环境下不能名字相同
        public const string PRINT_TEMPLATE_PR = "purchase_return.xlsx"; //采购退货单
        public const string PRINT_TEMPLATE_PURCHASE_DETAILS = "purchase_details.xlsx"; //采购明细表
        public const string PRINT_TEMPLATE_PO = "purchase_order.xlsx"; //采购订单
        public const string PRINT_TEMPLATE_CUSTOMER_STATEMENT = "customer_statement_v3.xlsx"; //客户对账单
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_V1 = "customer_due.xlsx"; //客户欠款统计表
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_V2 = "account_receivable.xlsx"; //应收账款统计表
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_DETAIL_V1 = "customer_due_detail.xlsx"; //客户欠款明细表
        public const string PRINT_TEMPLATE_CUSTOMER_DUE_DETAIL_V2 = "account_receivable_detail.xlsx"; //应收账款明细表
        public const string PRINT_TEMPLATE_SUPPLIER_STATEMENT = "supplier_statement_v3.xlsx"; //供应商对账单
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_V1 = "supplier_due.xlsx"; //供应商欠款统计表
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_V2 = "accounts_payable.xlsx"; //应付账款统计表
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_DETAIL_V1 = "supplier_due_detail.xlsx"; //供应商欠款明细表
        public const string PRINT_TEMPLATE_SUPPLIER_DUE_DETAIL_V2 = "accounts_payable_detail.xlsx"; //应付账款明细表
        public const string PRINT_TEMPLATE_GROSS_PROFIT = "gross_profit.xlsx"; //毛利润表
        public const string PRINT_TEMPLATE_GROSS_PROFIT_DETAILS = "gross_profit_details.xlsx"; //毛利润明细表
        public const string PRINT_TEMPLATE_NET_PROFIT = "net_profit.xlsx"; //净利润表
        public const string PRINT_TEMPLATE_GOODS_TRANSFER_V1 = "goods_transfer.xlsx"; //商品调拨单-旧名称
        public const string PRINT_TEMPLATE_INVENTORY_TRANSFER_V2 = "inventory_transfer.xlsx"; //库存调拨单(2021-07-23)
        public const string PRINT_TEMPLATE_INTERNAL_STOCKIN_V1 = "internal_stock_in.xlsx"; //内部收货单
        public const string PRINT_TEMPLATE_RETURN_GOODS = "employee_returns_goods.xlsx"; //归还单
        public const string PRINT_TEMPLATE_INTERNAL_STOCKOUT_V1 = "internal_stock_out.xlsx"; //内部发货单
        public const string PRINT_TEMPLATE_GOODS_REQUISITION = "goods_requisition.xlsx"; //领用单
        public const string PRINT_TEMPLATE_SALES_PERFORMANCE = "sales_performance.xlsx"; //业绩表
        public const string PRINT_TEMPLATE_QTN_LIST = "qtn_list.xlsx"; //报价单列表
        public const string PRINT_TEMPLATE_SO_LIST = "so_list.xlsx"; //销售单列表
        public const string PRINT_TEMPLATE_INVOICE_LIST = "invoice_list.xlsx"; //发票列表
        public const string PRINT_TEMPLATE_PO_LIST = "po_list.xlsx"; //采购单列表
        public const string PRINT_TEMPLATE_PURCHASE_RECEIPT_LIST = "purchase_receipt_list.xlsx"; //采购收货单列表
        public const string PRINT_TEMPLATE_SALES_VOLUME = "sales_volume.xlsx"; //销售量统计表
        /// <summary>
        /// The running-account template has a V1 and a V2 file name, like the due and profit
        /// reports above.
        /// </summary>
        public const string PRINT_TEMPLATE_RUNNING_ACCOUNT_V1 = "running_account.xlsx"; //流水账
        public const string PRINT_TEMPLATE_RUNNING_ACCOUNT_V2 = "journal_account.xlsx"; //日记账
        public const string PRINT_TEMPLATE_RECEIVE_PAYMENT = "receive_payment.xlsx"; //收款单
        public const string PRINT_TEMPLATE_MAKE_PAYMENT = "make_payment.xlsx"; //付款单
        public const string PRINT_TEMPLATE_INVENTORY_REPORT = "inventory_report.xlsx"; //库存表
        public const string PRINT_TEMPLATE_INVENTORY_DETAILS = "inventory_details.xlsx"; //盘库表
        public const string PRINT_TEMPLATE_STOCK_IN_OUT_SUMMARY = "stock_in_out_summary.xlsx"; //进销存汇总
        public const string PRINT_TEMPLATE_INVENTORY_COUNT = "inventory_count.xlsx"; //盘点表
        public const string PRINT_TEMPLATE_EXPORT_BATCH_NO_LIST = "export_batch_no_list.xlsx"; //导出批次查询结果表
        
        //导入表格
        public const string PRINT_TEMPLATE_IMPORT_ITEMS = "import_items.xlsx";
        /// <summary>
        /// Import workbooks use the same .xlsx form, each named import_ followed by the data it
        /// loads.
        /// </summary>
        public const string PRINT_TEMPLATE_IMPORT_CUSTOMER = "import_customer.xlsx";
        public const string PRINT_TEMPLATE_IMPORT_SUPPLIER = "import_supplier.xlsx";
        public const string PRINT_TEMPLATE_IMPORT_PP = "import_personalised_price.xlsx";
        public const string PRINT_TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT = "import_inventory_adjustment.xlsx";

        //打印模版的版本号
        public const string VERSION_NO_PRINT_TEMPLATE_IMPORT_ITEMS = "V2.3"; //有一个错误的入库类型没有修改为正确的
        /// <summary>
        /// Versions are text, not numbers, so an ordinal string comparison puts "V2.10" before
        /// "V2.3". The items and inventory-adjustment templates are at V2.3 and V2.5, and the other
        /// three at V2.2.
        /// </summary>
        public const string VERSION_NO_PRINT_TEMPLATE_IMPORT_CUSTOMER = "V2.2";
        public const string VERSION_NO_PRINT_TEMPLATE_IMPORT_SUPPLIER = "V2.2";
        public const string VERSION_NO_PRINT_TEMPLATE_IMPORT_PP = "V2.2";
        public const string VERSION_NO_PRINT_TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT = "V2.5"; //有一个错误的入库类型没有修改为正确的

        //导入的模板类型
        public const int TEMPLATE_IMPORT_CUSTOMER = 1;
        /// <summary>
        /// Import template kinds run 1 to 5. TEMPLATE_IMPORT_ITEMS is 4 while EXPORT_GOODS is 3, so
        /// import and export kinds are separate numberings and cannot be swapped.
        /// </summary>
        public const int TEMPLATE_IMPORT_SUPPLIER = 2;
        public const int TEMPLATE_IMPORT_PERSONALISED_PRICE = 3;
        public const int TEMPLATE_IMPORT_ITEMS = 4;
        public const int TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT = 5;

        //料号相关
        public const int MAX_ALLOWED_QTY_SPEC_TYPE = 3;
        /// <summary>
        /// Items allow up to 3 quantity-spec types and 4 category levels. Large pictures are
        /// bounded at 800 and small ones at 100, an 8:1 ratio, and logos at a height of 80.
        /// </summary>
        public const int MAX_CATEGORY_LEVEL = 4;
        public const int MAX_BIG_PIC_DIMENSION = 800;
        public const int MAX_SMALL_PIC_DIMENSION = 100;
        public const int MAX_LOGO_HEIGHT = 80;

        //公式
        public const int PERCENT_DP = 2; //百分比的小数点位数

        //仓库 - 全部仓库的ID
        public const int ID_FOR_ALL_WAREHOUSE = 0;

        //负数单据代码
        public const int RETURN_FLAG = -1;

        //最大值
        public const int MAX_LEN_CS_CODE = 30;
        public const int MAX_NUMBER_OF_WAREHOUSE_FOR_MACRO = 1;
        /// <summary>
        /// Quantity and price allow up to 10 integer digits and amounts up to 16. These are the
        /// same widths as the integer parts of MAX_PRICE (10 digits) and MAX_AMOUNT (16 digits) at
        /// the end of the class.
        /// </summary>
        public const int MAX_LEN_OF_INT_QTY = 10;
        public const int MAX_LEN_OF_INT_PRICE = 10;
        public const int MAX_LEN_OF_INT_AMOUNT = 16;
        /// <summary>
        /// Customer and supplier names are capped at 100 characters and descriptions at 1000.
        /// </summary>
        public const int MAX_LEN_CS_NAME = 100;
        public const int MAX_LEN_DESC = 1000;

        ////对账单 - 日期起点
        public const int MONTHS_EARLIER = -3;
        /// <summary>
        /// The statement start offsets are negative month counts: -3, -6 and -12. Passed to
        /// DateTime.AddMonths, they move a date back; for example, 15 May with -3 gives 15
        /// February.
        /// </summary>
        public const int HARLF_YEAR_AGO= -6;
        public const int ONE_YEAR_AGO = -12;

        //排序
        public const int SORT_ASC = 0;
        /// <summary>
        /// Sort order 0 is ascending and 1 is descending, so an unset int sorts ascending.
        /// </summary>
        public const int SORT_DESC = 1;

        //PriceLevel - price_level对应
        public const int PRICE_LEVEL_PURCHASE = 0;
        /// <summary>
        /// Price levels run 0 to 8. Purchase, retail, wholesale and personalised take 0 to 3, and
        /// five custom levels take 4 to 8. Custom level n (1 to 5) is therefore PRICE_LEVEL_CUSTOM1
        /// + n - 1; for example, custom 3 is 4 + 2 = 6.
        /// </summary>
        public const int PRICE_LEVEL_RETAIL = 1;
        public const int PRICE_LEVEL_WHOLESALE = 2;
        public const int PRICE_LEVEL_PERSONALISED = 3;
        public const int PRICE_LEVEL_CUSTOM1 = 4;
        public const int PRICE_LEVEL_CUSTOM2 = 5;
        public const int PRICE_LEVEL_CUSTOM3 = 6;
        public const int PRICE_LEVEL_CUSTOM4 = 7;
        public const int PRICE_LEVEL_CUSTOM5 = 8;
        public const int LIMIT_PRICE = 100;
        /// <summary>
        /// The bracketed text [CUSTOM_PRICE_TYPE] is a token to find and replace in text. Its
        /// brackets are the same characters as SQUARE_BRACKET_LEFT and SQUARE_BRACKET_RIGHT above.
        /// </summary>
        public const string PLACE_HODER_CUSTOM_RPICE_TYPE = "[CUSTOM_PRICE_TYPE]";

        //出货方式-deliver_way对应
        public const int DELIVERY_TYPE_SHIP = 1;
        /// <summary>
        /// Delivery ways run 1 to 3: ship, deliver and pick up.
        /// </summary>
        public const int DELIVERY_TYPE_DELIVERY = 2;
        public const int DELIVERY_TYPE_PICK_UP = 3;

        //未付款
        public const int STATUS_UNPAID = 0;

        //未拣货
        public const int STATUS_NOT_PICK = 0;
        /// <summary>
        /// Payment and picking statuses share one run of numbers. 0 is both STATUS_UNPAID and
        /// STATUS_NOT_PICK, then picked is 1, paid 2, partly paid 3 and overpaid 4. So a 0 reads as
        /// unpaid or not picked depending on which field holds it.
        /// </summary>
        public const int STATUS_PICKED = 1;
        public const int STATUS_PAID = 2;
        public const int STATUS_PARTIALLY_PAID = 3;
        public const int STATUS_OVERPAYMENT = 4;

        //客户
        public const int RESERVED_CUSTOMER_RETAIL = 2;
        /// <summary>
        /// The reserved customer ids run the other way from the price levels: the retail customer
        /// is 2 and the wholesale customer is 1, while PRICE_LEVEL_RETAIL is 1 and
        /// PRICE_LEVEL_WHOLESALE is 2.
        /// </summary>
        public const int RESERVED_CUSTOMER_WHOLESALE = 1;
        public const int TYPE_CUSTOMER = 1;
        public const int TYPE_SUPPLIER = 2;
        public const int TYPE_CUSTOMER_AND_SUPPLIER = 3;

        //customer_supplier.status_id of an active customer/supplier (status_def 1 = enabled)
        public const int CS_STATUS_ACTIVE = 1;

        //yes/no flags stored as int (1/0)
        public const int YES = 1;
        /// <summary>
        /// NO = 0 equals default(int), so a flag that was never set reads as no.
        /// </summary>
        public const int NO = 0;

        //导入Excel
        public const int PROGRESS_MAX_IMPORT_FROM_EXCEL_GOODS_IMPORT = 20; // 20%
        /// <summary>
        /// Goods import progress is split into stage shares in percent: 20 for reading Excel, 5 for
        /// validation, 25 for the database insert and 40 for the remaining steps. An
        /// inventory-adjustment import gives 20 to reading Excel.
        /// </summary>
        public const int PROGRESS_MAX_CHECK_VALID_GOODS_IMPORT = 5; // 5%
        public const int PROGRESS_MAX_INSERT_TO_DB_GOODS_IMPORT = 25; // 25%
        public const int PROGRESS_MAX_OTHERS_GOODS_IMPORT = 40;

        public const int PROGRESS_MAX_IMPORT_FROM_EXCEL_INVENTORY_ADJUSTMENT_IMPORT = 20; // 20%

        //默认DB名称
        public const string MYSQL_SYS_DB_NAME = "(\'information_schema\',\'mysql\',\'performance_schema\',\'sys\',\'__recycle_bin__\')";
        /// <summary>
        /// MYSQL_SYS_DB_NAME above is already in SQL IN-list form: five quoted schema names in
        /// parentheses, ready to follow NOT IN. DEFAULT_DB_NAME is the application's own schema
        /// name.
        /// </summary>
        public const string DEFAULT_DB_NAME = "seltalor";
        //local_config.ini section and keys of the database connection (read by MysqlClass)
        public const string INI_DATABASE = "database";
        /// <summary>
        /// INI_DATABASE and INI_DB_NAME both hold "database". The first names the section and the
        /// second a key inside it, so the database name is key "database" in section "database".
        /// </summary>
        public const string INI_DB_SERVER = "server";
        public const string INI_DB_PORT = "port";
        public const string INI_DB_USER = "user";
        public const string INI_DB_PASSWORD = "password";
        public const string INI_DB_NAME = "database";

        //单据类型 - 2023-09-12
        public const int DOC_CATEGORY_SALES=1;
        /// <summary>
        /// Document categories run 1 to 3: sales, purchase and inventory.
        /// </summary>
        public const int DOC_CATEGORY_PURCHASE=2;
        public const int DOC_CATEGORY_INVENTORY=3;

        /// <summary>
        /// Document types are grouped by tens: 1–6 for sales-side documents, 10–13 for purchasing,
        /// 14–16 for internal stock movements and shipping, 20–28 for money documents, and 30–31
        /// for inventory.
        /// </summary>
        public const int DOC_TYPE_INITIAL_DATA =1;
        public const int DOC_TYPE_SO=2;        
        public const int DOC_TYPE_SB=3;
        public const int DOC_TYPE_SR=4;
        public const int DOC_TYPE_QTN=5;
        public const int DOC_TYPE_DEPOSIT_DEDUCTION=6;

        public const int DOC_TYPE_PO=10;
        public const int DOC_TYPE_PURCHASE_RECEIPT=12;
        public const int DOC_TYPE_PR=13;

        public const int DOC_TYPE_IGR=14;
        public const int DOC_TYPE_IGI=15;
        public const int DOC_TYPE_RI_SHIPPING=16;

        /// <summary>
        /// Receipts and payments are 20 and 21. Purchase and sales deposits are 22 and 23, and
        /// expense and income are 24 and 25, while DOC_TYPE_DEPOSIT_DEDUCTION = 6 sits in the sales
        /// block.
        /// </summary>
        public const int DOC_TYPE_RECEIVE_PAYMENT=20;
        public const int DOC_TYPE_MAKE_PAYMENT=21;
        public const int DOC_TYPE_PO_DEPOSITE=22;
        public const int DOC_TYPE_SO_DEPOSITE=23;
        public const int DOC_TYPE_EXPENSE=24;
        public const int DOC_TYPE_INCOME=25;
        //money_io sources named by sysFun.GetRemarkOfMoneyIO (cash/bank transfer, social-security deduction, currency exchange)
        public const int DOC_TYPE_TRANSFER_MONEY=26;
        public const int DOC_TYPE_MANAGE_CIVIL_AFFAIR=27;
        public const int DOC_TYPE_EXCHANGE_MONEY=28;

        public const int DOC_TYPE_INVENTORY_TRANSFER=30;
        public const int DOC_TYPE_INVENTORY_ADJUSTMENT=31;

        /// <summary>
        /// The voucher separator is the same "." as DOT and CHAR_NOT, so a number built with it can
        /// be split on CHAR_NOT.
        /// </summary>
        public const string VOUCHER_SEPERATE_STR = ".";
        /// <summary>
        /// The default page size of 10 equals PAGING_10, the smallest of the four choices (10, 20,
        /// 50, 100).
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 10;
        //rows per page offered by the paging combo boxes
        public const int PAGING_10 = 10;
        public const int PAGING_20 = 20;
        public const int PAGING_50 = 50;
        public const int PAGING_100 = 100;

        //special fields offered by sysFun.cboLoadField (field_id)
        public const int SPECIAL_FIELD_COST = 1;
        /// <summary>
        /// Special field ids run 1 to 11, with SPECIAL_FIELD_NORMAL = 11 at the end.
        /// </summary>
        public const int SPECIAL_FIELD_VALUATION_METHOD = 2;
        public const int SPECIAL_FIELD_UNIT_PRICE = 3;
        public const int SPECIAL_FIELD_VALUATION_EX_COST = 4;
        public const int SPECIAL_FIELD_VALUATION_PRICE = 5;
        public const int SPECIAL_FIELD_SALES_PRICE = 6;
        public const int SPECIAL_FIELD_PURCHASE_PRICE = 7;
        public const int SPECIAL_FIELD_YEAR_CUT_OFF_TIME = 8;
        public const int SPECIAL_FIELD_MONTH_END_CUT_OFF = 9;
        public const int SPECIAL_FIELD_WEEK_END_CUT_OFF = 10;
        public const int SPECIAL_FIELD_NORMAL = 11;

        /// <summary>
        /// Progress statuses run -1 to 3: -1 empty, 0 not started, 1 partly done, 2 not done, 3
        /// done. Only STATUS_DONE is 3, so status == STATUS_DONE is the test for full completion.
        /// </summary>
        public const int STATUS_EMPTY = -1;
        public const int STATUS_NOT_STARTED_YET = 0;
        public const int STATUS_PARTLY_DONE = 1;
        public const int STATUS_NOT_DONE = 2;
        public const int STATUS_DONE = 3;

        //日期范围
        public const int DATE_RANGE_TYPE_TODAY = 1;
        /// <summary>
        /// Date-range codes 1 to 12 name fixed periods, and no code here is 0. Codes 2 to 7 count
        /// back 7, 10, 15, 30, 60 and 90 days. Code 20 is a custom range, and 21 to 24 are rolling
        /// periods of one, two and three months and half a year.
        /// </summary>
        public const int DATE_RANGE_TYPE_7DAYS = 2;
        public const int DATE_RANGE_TYPE_10DAYS = 3;
        public const int DATE_RANGE_TYPE_15DAYS = 4;
        public const int DATE_RANGE_TYPE_30DAYS = 5;
        public const int DATE_RANGE_TYPE_60DAYS = 6;
        public const int DATE_RANGE_TYPE_90DAYS = 7;
        public const int DATE_RANGE_TYPE_THIS_MONTH = 8;
        public const int DATE_RANGE_TYPE_LAST_MONTH = 9;
        public const int DATE_RANGE_TYPE_LAST_2MONTH = 10;
        public const int DATE_RANGE_TYPE_LAST_3MONTH = 11;
        public const int DATE_RANGE_TYPE_THIS_YEAR = 12;
        public const int DATE_RANGE_TYPE_CUSTOM = 20;
        public const int DATE_RANGE_TYPE_LATEST_1_MONTH = 21;
        public const int DATE_RANGE_TYPE_LATEST_2_MONTHS = 22;
        public const int DATE_RANGE_TYPE_LATEST_3_MONTHS = 23;
        public const int DATE_RANGE_TYPE_HARLF_YEAR = 24;

        //报价单
        public const int QTN_STATUS_QUOTED = 0;
        /// <summary>
        /// Quotation statuses are 0 quoted, 1 order placed and 10 cancelled, so the cancelled value
        /// stands well apart from the two active states.
        /// </summary>
        public const int QTN_STATUS_PLACE_ORDER = 1;
        public const int QTN_STATUS_CANCEL = 10;

        //料号筛选
        public const int GOODS_STATUS_ALL_INDEX = 0;
        /// <summary>
        /// Goods filter values run 0 to 2 in the order all, normal, disabled.
        /// </summary>
        public const int GOODS_STATUS_NORMAL_INDEX = 1;
        public const int GOODS_STATUS_DISABLED_INDEX = 2;

        /// <summary>
        /// 其他常量定义
        /// </summary>
        public const decimal MAX_AMOUNT = 9999999999999999.999999M;
        /// <summary>
        /// MAX_AMOUNT above has 16 digits before the point and 6 after; MAX_PRICE has 10 and 6.
        /// These match MAX_LEN_OF_INT_AMOUNT, MAX_LEN_OF_INT_PRICE and MAX_DP. Both fit in decimal,
        /// whose precision is 28 to 29 significant digits, since MAX_AMOUNT needs only 22. The M
        /// suffix makes them decimal literals, which C# allows as const.
        /// </summary>
        public const decimal MAX_PRICE = 9999999999.999999M;
    }
}
