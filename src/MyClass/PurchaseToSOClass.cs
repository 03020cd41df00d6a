/*
 * Holds the row model and batch update used when buying goods against sales orders. Each
 * PurchaseToSOClass carries one sales-order line's goods, unit, quantity and order data. Only five
 * of its properties raise PropertyChanged, so changes to the others after binding do not refresh a
 * bound view. UpdatePurchaedQtyForSO takes each chosen goods line that is tied to a sales-order
 * detail row and sums the purchase order quantities for that row. It converts the total to the
 * sales-order line's unit and writes every result to so_detail in one batch.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;


namespace seltalor.MyClass
{
public class PurchaseToSOClass : System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public string RowIDOfSODetail { get; set; } //子表ID，出现这个的意思是告知，采购数量是为销售订单采购的
    public string SN { get; set; }
    public string GoodsID { get; set; }
    public string GoodsCode { get; set; }
    public string Barcode { get; set; }
    public string BrandName { get; set; }
    public string Category { get; set; }
    public string GoodsName { get; set; }
    public string Model { get; set; }
    public string Spec { get; set; }
    public string Remark { get; set; }
    public string UDF1 { get; set; }
    public string UDF2 { get; set; }
    public string UDF3 { get; set; }
    public string UDF4 { get; set; }
    public string UDF5 { get; set; }
    public string UnitID { get; set; }
    public string UnitName { get; set; }
    public bool IsSmallUnit { get; set; }
    public string SmallUnitID { get; set; }
    public string SmallUnitName { get; set; }
    public int EnabledDoubleUnits { get; set; }

    public string BigUnitID { get; set; }
    public string BigUnitName { get; set; }
    public decimal ConversionRate { get; set; }
    public string GoodsRemark { get; set; }
    public int PurchaseStatusID { get; set; }
    public string PurchaseStatusNote { get; set; }
    public string StatusColor { get; set; }
    public decimal OrderQty { get; set; }
    public string Inventory { get; set; }
    public decimal PurchasedQty { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal PurchasePriceBigUnit { get; set; }
    public string SONo { get; set; }
    public DateTime ShipDate { get; set; }
    public string CustomerName { get; set; }
    private decimal mdecUnpurchasedQty;// 需要采购的数量，等于订单的数量*单位换算率-该订单已采购的数量
    /// <summary>
    /// Each notifying setter raises PropertyChanged on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public decimal UnpurchasedQty { set { mdecUnpurchasedQty = value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnpurchasedQty")); } } get { return mdecUnpurchasedQty; } }

    private string mstrThisTimePurchaseQTY;// 本次采购订货的数量
    public string ThisTimePurchaseQTY { set { mstrThisTimePurchaseQTY = value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ThisTimePurchaseQTY")); } } get { return mstrThisTimePurchaseQTY; } }


    private int mintVisibleOfBtnUseInventory = 0; //如果被选中，后面会弹出“使用库存”按钮供输入进出数量
      public int VisibleOfBtnUseInventory { set { mintVisibleOfBtnUseInventory= value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleOfBtnUseInventory")); } } get { return mintVisibleOfBtnUseInventory; } }


    private decimal mdecUseInventoryQTY = 0; //如果被选中，那么使用库存
    public decimal UseInventoryQTY { set { mdecUseInventoryQTY = value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UseInventoryQTY")); } } get { return mdecUseInventoryQTY; } }

    private bool mblnIsChecked = false;
    public bool IsChecked { set { mblnIsChecked = value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsChecked")); } } get { return mblnIsChecked; } }


    //    更新销售订单的已采购数量
    public static int UpdatePurchaedQtyForSO(System.Collections.ObjectModel.ObservableCollection<GoodsChoseClass> mcolGoodsChose)
    {
        int iRtnCode = 1; //因为当iRtncode为1时，是可以继续执行单据操作，所以在这里要设为1
        // Collects one update per linked line, joined by semicolons, and sends them in a single
        // ExecuteSQL call after the loop, so nothing is written if an exception stops the loop.
        string sql = "";
        try
        {
            for (int i =0; i<mcolGoodsChose.Count; i++)//子表的物料记录
            {

                // Skips lines whose link is null or -1, or whose GoodsID is null. A link that
                // int.Parse cannot read throws and ends the whole call with -1.
                if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].RowIDOfSODetail != null && int.Parse(mcolGoodsChose[i].RowIDOfSODetail) != -1)//代表订单编辑
                {
                    //2015-8-11，存在采购单表身的物料单位，大、小单位不一致的可能，所以从单据明细表find，以求精准；
                    //开始先查出主单位+辅单位的采购总数量（因为单据编辑再保存，有可能先减，后面再补上几条记录，所以为了严格起见，统一在这里做复杂的查询计算）
                    string sumQty;
                    // With two units, the purchase lines may use either unit, so the two sums are
                    // read separately and converted to the unit of the sales-order line.
                    if (mcolGoodsChose[i].EnabledDoubleUnits)
                    {
                        //找出对应小单位总量
                        string sum_small = MysqlClass.GetOneFieldValue("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + SqlId(mcolGoodsChose[i].RowIDOfSODetail) + " and unit_id=" + SqlId(mcolGoodsChose[i].SmallUnitID));
                        // A missing or empty sum counts as zero.
                        if (sum_small == null || sum_small.Length <= 0) { sum_small = "0"; }
                        //找出对应大单位总量
                        string sum_big = MysqlClass.GetOneFieldValue("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + SqlId(mcolGoodsChose[i].RowIDOfSODetail) + " and unit_id=" + SqlId(mcolGoodsChose[i].BigUnitID));
                        if (sum_big == null || sum_big.Length <= 0) { sum_big = "0"; }

                        if(MysqlClass.GetOneFieldValue("select unit_id from so_detail where row_id="+ SqlId(mcolGoodsChose[i].RowIDOfSODetail)) .Equals( mcolGoodsChose[i].SmallUnitID))
                        {
                            // When the sales-order line uses the small unit, big quantities are
                            // multiplied up: at rate 12, 2 big and 5 small give 2*12+5 = 29,
                            // rounded to QtyDP places.
                            sumQty = gFun.MyRound((decimal.Parse(sum_big )*mcolGoodsChose[i].UnitConversionRate )+ decimal.Parse(sum_small), gVar.SysPara.QtyDP).ToString();    //采购单位是小单位，那么大单位转为小单位
                        }
                        else
                        {
                            decimal decVarForRate;
                            if (mcolGoodsChose[i].UnitConversionRate != 0)
                            { decVarForRate = gFun.MyRound(decimal.Parse(sum_big)   + decimal.Parse(sum_small) / mcolGoodsChose[i].UnitConversionRate, gVar.SysPara.QtyDP); }
                            else
                            { decVarForRate = gFun.MyRound(decimal.Parse(sum_big)  + decimal.Parse(sum_small) / mcolGoodsChose[i].UnitConversionRate, gVar.SysPara.QtyDP); }

                            sumQty = decVarForRate.ToString();
                            //采购单位是大单位，那么小单位转为大单位, 要除以  转换率
                        }
                    }
                    else   // 因为物料资料是单一单位，等于不控制单位，那么汇总
                    {
                        // For single-unit goods, all linked quantities are summed with no unit
                        // filter.
                        sumQty = MysqlClass.GetOneFieldValue("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + SqlId(mcolGoodsChose[i].RowIDOfSODetail));
                        if (sumQty == null || sumQty.Length <= 0) { sumQty = "0"; }
                    }

                    if (sql.Length > 0) { sql = sql + ";"; }
                    // Writes the full recomputed total rather than an increment, so repeating the
                    // call for the same lines gives the same purchased_qty.
                    sql = sql + "update so_detail set purchased_qty=" + gFun.StandardSQLNumber(sumQty) + " where row_id=" + SqlId(mcolGoodsChose[i].RowIDOfSODetail);

                }
            }

            if (sql.Length > 0)
            {
                iRtnCode = MysqlClass.ExecuteSQL(sql);
                // A negative ExecuteSQL code is returned unchanged.
                if (iRtnCode < 0) return iRtnCode;
            }
        }
        catch (Exception ex)
        {
            // Any exception, including a parse failure in SqlId or decimal.Parse, returns -1
            // instead of 1.
            iRtnCode = -1;
            MessageBox.Show(ex.Message);
        }
        return iRtnCode;
    }

    /// <summary>
    /// Same normalisation as EmployeeClass.SqlId: "12" stays "12", and a non-numeric id throws.
    /// </summary>
    private static string SqlId(string strID)
    {
        return long.Parse(strID, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

}
}
