namespace seltalor.MyClass
{
    /// <summary>
    /// 返回结果类
    /// </summary>
    public class ResultClass
    {
        /// <summary>
        /// Public fields, not properties, unlike RowIDAndDateClass, so WPF data binding cannot
        /// target them.
        /// </summary>
        public int Code;
        public string Result;
    }

    /// <summary>
    /// Both values are plain strings; no date parsing or ID list validation happens here.
    /// </summary>
    public class RowIDAndDateClass
    {
        /// <summary>
        /// 记录仓库物料IDs
        /// </summary>
        public string RowID { get; set; }
        /// <summary>
        /// 记录日期
        /// </summary>
        public string Date { get; set; }
    }
}
