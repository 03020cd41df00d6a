/*
 * Provides employee and route lookups for WPF screens, with every query limited to the current
 * owner through gVar.gstrOwnerID. EmployeeClass fills employee combo boxes and can restore a saved
 * choice or select the logged-in user's own record. It also reads employee names and uses IsUsing
 * to check whether any document row points at an employee. RouteClass caches routes in application
 * resources and reuses them unless a reload is asked for. Errors are shown in a message box
 * instead of being thrown, except in GetName.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using seltalor.MyClass;

using System.Collections.ObjectModel;

namespace seltalor.MyClass
{
class EmployeeClass
{
   /// <summary>
   /// Fills cbo with each employee's row_id as the value and fullname as the text, adding the code
   /// in brackets when code is not null, so fullname X with code 7 shows as "X (7)". The on_job and
   /// role flags apply only when blnLoadByRole is true; otherwise every employee of the owner is
   /// listed. The flags combine with AND.
   /// </summary>
   public static void cboLoadEmployee(ComboBox cbo,int intMsgID=-1,string strINIFieldName=null,bool blnOnlyLoadOnJob=true, bool blnAddVoidItem = true, bool blnLoadByRole = false,
       bool blnLoadSalesperson = false, bool blnLoadBuyer = false, bool blnLoadPayer = false, bool blnLoadPayee = false)  
    {
        try
        {
            string sql = "select row_id as user_id,concat_ws('',fullname,if(isnull(code),'',concat_ws('',' (',code,')') )) as fullname  from employee where " +
                $" owner_id={ gVar.gstrOwnerID}";
            if (blnLoadByRole)
            {
                if(blnOnlyLoadOnJob) //代表当前在职标记
                {sql += " and on_job=1" ;  }
                if (blnLoadSalesperson)//销售员
                { sql += " and is_salesperson=1"; }
                if (blnLoadBuyer)//采购员
                { sql += " and is_buyer=1"; }
                if (blnLoadPayer)//付款人
                { sql += " and is_payer=1"; }
                if (blnLoadPayee)//收款人
                { sql += " and is_payee=1"; }
            }
            // Sorting on on_job desc puts current staff ahead of former staff.
            sql += " order by on_job desc,fullname asc ";
            sysFun.cboLoadFromDB(cbo, sql, blnAddVoidItem, false );

            // int.Parse throws on an empty or non-numeric stored value, which ends in the message
            // box with the list already loaded. A negative id selects row 0, which is the blank
            // item when blnAddVoidItem is true.
            if (strINIFieldName != null && strINIFieldName.Length > 0)           
            {
                int intEmployeeID = int.Parse(sysFun.ReadIniByMsgIDAndUser(intMsgID, strINIFieldName));
                if (intEmployeeID < 0)
                { cbo.SelectedIndex = 0; }
                else
                { cbo.SelectedValue = intEmployeeID.ToString(); }
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

    }

/// <summary>
/// Matches on fullname only, so renaming either record breaks the match. With no match the current
/// selection stays.
/// </summary>
public static void SelectEmployeeByUser(ComboBox cbo)
    {
        try
        {
            string strEmpID = MysqlClass.GetOneFieldValue("select row_id from employee where owner_id=" + gVar.gstrOwnerID +" and fullname=" + gFun.SngQuote(gVar.gUser.Fullname));
            if (strEmpID != null && strEmpID.Length > 0) { cbo.SelectedValue = strEmpID; }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    //取员工名称
    public static string GetName(string strID)
    {
        // Nothing here catches, so a strID that SqlId cannot parse throws to the caller.
        return MysqlClass.GetOneFieldValue("select fullname from employee where row_id=" + SqlId(strID));
    }

    /// <summary>
    /// The id must parse as a 64-bit integer under invariant culture, with surrounding spaces and a
    /// sign allowed, so " 042" becomes "42". Other input throws FormatException or
    /// OverflowException, and null throws ArgumentNullException.
    /// </summary>
    private static string SqlId(string strID)
    {
        return long.Parse(strID, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    // A query error is thrown, so IsUsing's catch treats the employee as referenced.
    private static bool IsReferenced(string strSQL)
    {
        ResultClass oResult = MysqlClass.GetOneValue(strSQL);
        if (oResult.Code < 0) throw new Exception(oResult.Result);
        // A Code of 0, or any other non-negative code except 1, counts as not referenced.
        return oResult.Code == 1;
    }

    /// <summary>
    /// 判断员工对象是否被已产生的单据引用
    /// </summary>
    /// <param name="strID"></param>
    /// <returns></returns>
    public static Boolean IsUsing(string strID)
    {
        Boolean blnExist=false;
        try
        {
            //销售单，销货退货单，采购单，采购退货单，借还货单，商品内部调拨单
            string strSqlID = SqlId(strID);
            // The tables are checked in turn and the first hit returns true, so later queries run
            // only after earlier ones find nothing. The limit of 0,1 stops each query at the first
            // row.
            blnExist = IsReferenced("select * from sb where  sales_id=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from so where  sales_id=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from pi where  buyer_id=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from po where  buyer_id=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from receipt where  payee_id=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }


            blnExist = IsReferenced("select * from payment_bill where  payer_id=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from internal_stockin where  handled_by=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from internal_stockout where  handled_by=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }

            blnExist = IsReferenced("select * from goods_transfer where  handled_by_id_from=" + strSqlID + " limit 0,1 ");
            if (blnExist) { return blnExist; }


        }
        catch (Exception ex)
        {
            // After an error the method returns true, so the employee is treated as referenced.
            MessageBox.Show(ex.Message);
            // This also covers a strID that SqlId rejects, so a malformed id reads as in use.
            blnExist = true;
        }
        return blnExist;
      
    }


}




#region 区域
/// <summary>
/// Observable so controls bound to RouteSource see the Clear, Add and Insert calls.
/// </summary>
public class RouteCollection : ObservableCollection<RouteClass> { }
public class RouteClass
{
    public string RouteID { get; set; }
    public string RouteName { get; set; }

    /// <summary>
    /// Refills the shared collection in place from the route table, using note as the name. When
    /// blnReloadIfExistData is false, a non-empty collection is left as it is. If RouteSource is
    /// missing, the null collection throws and the error is only shown.
    /// </summary>
    public static void LoadToAppRes(bool blnAddVoid, bool blnReloadIfExistData)
    {

        MySqlDataReader rsTemp = null;
        try
        {

            RouteCollection col = Application.Current.Resources["RouteSource"] as RouteCollection;

            if (blnReloadIfExistData == false && col.Count > 0)
            { return; }

            col.Clear();
            string sql = "select * from route where owner_id=" + gVar.gstrOwnerID + " order by note ";
            var cmdTmp = new MySqlCommand(sql, MysqlClass.Connection);
            cmdTmp.CommandTimeout = gConst.TIMEOUT_CMD;
            rsTemp = null;
            // The reader uses the shared MysqlClass.Connection, so finally closes it on every
            // path; Connector/NET allows only one open reader per connection.
            rsTemp = cmdTmp.ExecuteReader();
            while (rsTemp.Read())
            {
                RouteClass obj = new RouteClass();
                obj.RouteID = rsTemp["row_id"].ToString();
                obj.RouteName = rsTemp["note"].ToString();
                col.Add(obj);
            }

            //插入一个空白行
            if (blnAddVoid)
            {
                RouteClass objVoid = new RouteClass();
                // The blank route with id "-1" is inserted after loading, so it stays first
                // whatever the sort.
                objVoid.RouteID = "-1";
                objVoid.RouteName = "";
                col.Insert(0, objVoid);
            }

            Application.Current.Resources["RouteSource"] = col;
            // The address grid's route combo binds "lstRoute" by id/text.
            Application.Current.Resources["lstRoute"] = col.Select(o => new IDTextClass { id = o.RouteID, text = o.RouteName }).ToList();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
        finally
        {
            if(rsTemp!=null && !rsTemp.IsClosed)
            rsTemp.Close();
        }
    }


    /// <summary>
    /// Queries the database on each call and neither reads nor refreshes the RouteSource cache.
    /// </summary>
    public static void cboLoadRoute(ComboBox cbo, Boolean blnAddVoidItem = true)
    {
        try
        {
            string sql = "select * from route where owner_id=" + gVar.gstrOwnerID + " order by note ";
            sysFun.cboLoadFromDB(cbo, sql,blnAddVoidItem,false , 0);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

    }

}
#endregion
}
