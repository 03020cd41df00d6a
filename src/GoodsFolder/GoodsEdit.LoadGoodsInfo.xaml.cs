/*
 * Loads a goods item into this editor and, for a multi-spec item, every goods row of its group,
 * then keeps the spec check boxes, the combination grid grdSpecs and the controls' visibility in
 * step. LoadSpecTypeFromDB fills mlstSpecType and the three spec slots. LoadGoodsInfoFromDB fills
 * the form and sets mstrCurGroupID, the group id LoadMultiSpecsForEditFromDB takes to fill
 * mlstSpecSource and tick the boxes through ShowSpecSlot, SetSpecSlot and RefreshSpec. Ticking a
 * box runs RebuildSpecSource, unless mblnLoadingSpecs is set. mlstSpecSourceOldData keeps the ids
 * as loaded, so ExistGoodsDataBefore and DeleteGoodsForNoNeedForEdit can tell loaded, new and
 * removed rows apart.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Loading of a goods item for edit/view, the spec-type and spec check boxes of multi-spec
    /// goods, and the visibility rules the other pieces call.
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>Opening stock per warehouse of a single-spec goods item (grdInitialDataSingleSpec).</summary>
        private ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();

        /// <summary>
        /// Category of the goods being edited in this editor. Empty means the "other" category is
        /// used on save.
        /// </summary>
        private string mstrCurCategoryID = "";
        /// <summary>
        /// Name of the current category; LoadGoodsInfoFromDB sets it from the joined goods_category
        /// row and copies it into txtCategory.
        /// </summary>
        private string mstrCurCategoryName;
        private int mintCurCategoryLevel;

        /// <summary>True while check boxes are set from the database, so the spec rows are not rebuilt.</summary>
        private bool mblnLoadingSpecs = false;

        /// <summary>Unit id of the combo's text; a unit typed in that does not exist yet is added.</summary>
        private string GetUnitID(ComboBox cbo)
        {
            // Stays null on an empty name, on an insert that affects no row and on any exception,
            // so callers must treat null as "no unit".
            string strRet = null;
            try
            {
                string strName = cbo.Text.Trim();
                // A blank or whitespace-only combo text means no unit; nothing is looked up or
                // inserted.
                if (strName.Length <= 0)
                {
                    return null;
                }

                // A unit picked from the list already carries its id, so no query runs; only typed
                // text falls through to the lookup.
                if (cbo.SelectedValue != null && cbo.SelectedValue.ToString().Length > 0)
                {
                    return cbo.SelectedValue.ToString();
                }

                // Looks the typed name up for this owner only, so two owners may have units with
                // the same name.
                MySqlCommand comm = new MySqlCommand("select unit_id from unit where unit_name=@unit_name and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@unit_name", strName);
                comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                object objUnitID = comm.ExecuteScalar();
                // No unit of that name yet: it is inserted and the new auto-increment id becomes
                // the result.
                if (objUnitID == null || objUnitID is DBNull)
                {
                    comm = new MySqlCommand("insert into unit(owner_id,unit_name) values(@owner_id,@unit_name)", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    comm.Parameters.AddWithValue("@unit_name", strName);
                    if (comm.ExecuteNonQuery() > 0)
                    {
                        // LastInsertedId is the id MySQL generated for this insert on this
                        // command.
                        strRet = comm.LastInsertedId.ToString();
                    }
                }
                else
                {
                    strRet = objUnitID.ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown, not thrown; the method then returns null.
                MessageBox.Show(ex.Message);
            }
            return strRet;
        }

        private static string DBText(object obj)
        {
            // Turns a database value into text, giving "" for both a missing value and SQL NULL,
            // so text boxes never receive null.
            return (obj == null || obj is DBNull) ? "" : obj.ToString();
        }

        private static string DBPrice(object obj)
        {
            decimal dec;
            // Rounds to the system's price decimals with Math.Round's default banker's rounding:
            // with PriceDP 2, 12.345 becomes "12.34" and 12.355 becomes "12.36". NULL or text that
            // does not parse gives "".
            return decimal.TryParse(DBText(obj), out dec) ? Math.Round(dec, gVar.SysPara.PriceDP).ToString() : "";
        }

        /// <summary>Fills the form from the goods row; a multi-spec item also sets mstrCurGroupID.</summary>
        private void LoadGoodsInfoFromDB(string strGoodsID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader rd = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    // When true, calls MysqlClass.CloseCnn before and after the load; callers that
                    // run several loads in a row can pass false and keep one connection.
                    MysqlClass.CloseCnn();
                }

                // The left joins keep the goods row even without a picture or category; the
                // missing columns then come back as DBNull.
                MySqlCommand comm = new MySqlCommand("select goods.*,goods_pic.big_pic,goods_category.category_name from goods left join goods_pic on goods_pic.goods_id=goods.goods_id"
                    + " left join goods_category on goods_category.category_id=goods.category_id"
                    + " where goods.goods_id=@goods_id and goods.owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@goods_id", strGoodsID);
                comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                rd = comm.ExecuteReader();
                // No goods with this id for this owner: the form is left as it was, and the
                // finally block still closes the reader.
                if (!rd.Read())
                {
                    return;
                }

                txtGoodsCode.Text = DBText(rd["goods_code"]);
                txtGoodsName.Text = DBText(rd["goods_name"]);
                txtBarcode.Text = DBText(rd["barcode"]);
                txtModel.Text = DBText(rd["model"]);
                // SelectedValue takes the raw column value, so these combos only select something
                // if their items are already loaded and their value type matches.
                cboBrand.SelectedValue = rd["brand_id"];
                cboGrade.SelectedValue = rd["grade_id"];
                cboProductionPlace.SelectedValue = rd["production_place_id"];
                cboSmallUnit.SelectedValue = rd["small_unit_id"];
                // The small-unit label after the conversion rate shows the display text the combo
                // selected just above.
                txtSmallUnit.Text = cboSmallUnit.Text;
                cboBigUnit.SelectedValue = rd["big_unit_id"];
                // Flags are stored as "1" for true; any other value, NULL included, reads as
                // false.
                chkEnabledTwoUnits.IsChecked = DBText(rd["enabled_double_units"]) == "1";
                txtConversionRate.Text = DBText(rd["unit_conversion_rate"]);

                bool blnIsMultiSpec = DBText(rd["is_multi_spec"]) == "1";
                rdobtnMultiSpec.IsChecked = blnIsMultiSpec;
                rdobtnSingleSpec.IsChecked = !blnIsMultiSpec;
                // The group id is only kept for multi-spec goods; single-spec goods leave it null.
                mstrCurGroupID = blnIsMultiSpec ? DBText(rd["group_id"]) : null;
                txtSingleSpec.Text = DBText(rd["spec"]);

                txtPurchasePriceSingleSpec.Text = DBPrice(rd["purchase_price"]);
                txtRetailPrice.Text = DBPrice(rd["retail_price"]);
                txtWholesalePrice.Text = DBPrice(rd["wholesale_price"]);
                txtPurchasePriceBigUnit.Text = DBPrice(rd["purchase_price_big_unit"]);
                txtRetailPriceBigUnit.Text = DBPrice(rd["retail_price_big_unit"]);
                txtWholesalePriceBigUnit.Text = DBPrice(rd["wholesale_price_big_unit"]);
                // The three arrays are parallel: index i maps to the columns with number i+1, so i
                // = 0 reads udf_price1, udf_price1_big_unit and udf1.
                TextBox[] arrUDFPrice = { txtUDFPrice1, txtUDFPrice2, txtUDFPrice3, txtUDFPrice4, txtUDFPrice5 };
                TextBox[] arrUDFPriceBig = { txtUDFPrice1BigUnit, txtUDFPrice2BigUnit, txtUDFPrice3BigUnit, txtUDFPrice4BigUnit, txtUDFPrice5BigUnit };
                TextBox[] arrUDF = { txtUDF1, txtUDF2, txtUDF3, txtUDF4, txtUDF5 };
                for (int i = 0; i < 5; i++)
                {
                    arrUDFPrice[i].Text = DBPrice(rd["udf_price" + (i + 1)]);
                    arrUDFPriceBig[i].Text = DBPrice(rd["udf_price" + (i + 1) + "_big_unit"]);
                    arrUDF[i].Text = DBText(rd["udf" + (i + 1)]);
                }

                txtMinStock.Text = DBText(rd["min_stock"]);
                txtMaxStock.Text = DBText(rd["max_stock"]);
                txtRemark.Text = DBText(rd["remark"]);
                mstrCurCategoryID = DBText(rd["category_id"]);
                mstrCurCategoryName = DBText(rd["category_name"]);
                txtCategory.Text = mstrCurCategoryName;

                // The picture is shown only when a goods_pic row exists, and the remove button
                // only outside view mode.
                if (!(rd["big_pic"] is DBNull))
                {
                    gFun.ShowPicFromByteArray(imgPic, (byte[])rd["big_pic"]);
                    if (mintOPType != gConst.OP_TYPE_VIEW)
                    {
                        imgRemovePic.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error the form may be half filled; the finally block still closes the
                // reader.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Loads every goods row of the group into grdSpecs (and a copy of the ids into
        /// mlstSpecSourceOldData), shows each spec slot's type and ticks the specs in use.
        /// </summary>
        private void LoadMultiSpecsForEditFromDB(string strGroupID, string strSmallUnitName, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader rd = null;
            try
            {
                // Same connection rule as LoadGoodsInfoFromDB: true closes it before and after,
                // false leaves it to the caller.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Both lists are cleared first, so loading a group again does not append its rows
                // twice.
                mlstSpecSource.Clear();
                mlstSpecSourceOldData.Clear();

                // Each of the three spec ids is joined to goods_spec for its name; ordering by
                // goods_id keeps the rows in a stable order between loads.
                MySqlCommand comm = new MySqlCommand("select goods.*,s1.spec_name as spec_name_1,s2.spec_name as spec_name_2,s3.spec_name as spec_name_3"
                    + ",goods_pic.small_pic,goods_pic.big_pic from goods"
                    + " left join goods_spec s1 on s1.spec_id=goods.spec_id_1"
                    + " left join goods_spec s2 on s2.spec_id=goods.spec_id_2"
                    + " left join goods_spec s3 on s3.spec_id=goods.spec_id_3"
                    + " left join goods_pic on goods_pic.goods_id=goods.goods_id"
                    + " where goods.group_id=@group_id and goods.owner_id=@owner_id order by goods.goods_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@group_id", strGroupID);
                comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                rd = comm.ExecuteReader();
                while (rd.Read())
                {
                    SpecSourceClass oSpec = new SpecSourceClass();
                    oSpec.GoodsID = DBText(rd["goods_id"]);
                    oSpec.GoodsCode = DBText(rd["goods_code"]);
                    oSpec.Barcode = DBText(rd["barcode"]);
                    oSpec.Remark = DBText(rd["remark"]);
                    // A slot is filled only when its has_spec_id flag is "1"; otherwise that
                    // slot's id, type and value are not assigned for this row.
                    if (DBText(rd["has_spec_id_1"]) == "1")
                    {
                        oSpec.SpecTypeID1 = DBText(rd["spec_type_id_1"]);
                        oSpec.SpecID1 = DBText(rd["spec_id_1"]);
                        oSpec.SpecValue1 = DBText(rd["spec_name_1"]);
                    }
                    if (DBText(rd["has_spec_id_2"]) == "1")
                    {
                        oSpec.SpecTypeID2 = DBText(rd["spec_type_id_2"]);
                        oSpec.SpecID2 = DBText(rd["spec_id_2"]);
                        oSpec.SpecValue2 = DBText(rd["spec_name_2"]);
                    }
                    if (DBText(rd["has_spec_id_3"]) == "1")
                    {
                        oSpec.SpecTypeID3 = DBText(rd["spec_type_id_3"]);
                        oSpec.SpecID3 = DBText(rd["spec_id_3"]);
                        oSpec.SpecValue3 = DBText(rd["spec_name_3"]);
                    }
                    // Every row gets the same small-unit name, the one the caller passes in.
                    oSpec.SmallUnitName = strSmallUnitName;
                    oSpec.PurchasePrice = DBPrice(rd["purchase_price"]);
                    oSpec.PurchasePriceBigUnit = DBPrice(rd["purchase_price_big_unit"]);
                    oSpec.RetailPrice = DBPrice(rd["retail_price"]);
                    oSpec.RetailPriceBigUnit = DBPrice(rd["retail_price_big_unit"]);
                    oSpec.WholeSalePrice = DBPrice(rd["wholesale_price"]);
                    oSpec.WholeSalePriceBigUnit = DBPrice(rd["wholesale_price_big_unit"]);
                    oSpec.UDFPrice1 = DBPrice(rd["udf_price1"]);
                    oSpec.UDFPrice1BigUnit = DBPrice(rd["udf_price1_big_unit"]);
                    oSpec.UDFPrice2 = DBPrice(rd["udf_price2"]);
                    oSpec.UDFPrice2BigUnit = DBPrice(rd["udf_price2_big_unit"]);
                    oSpec.UDFPrice3 = DBPrice(rd["udf_price3"]);
                    oSpec.UDFPrice3BigUnit = DBPrice(rd["udf_price3_big_unit"]);
                    oSpec.UDFPrice4 = DBPrice(rd["udf_price4"]);
                    oSpec.UDFPrice4BigUnit = DBPrice(rd["udf_price4_big_unit"]);
                    oSpec.UDFPrice5 = DBPrice(rd["udf_price5"]);
                    oSpec.UDFPrice5BigUnit = DBPrice(rd["udf_price5_big_unit"]);
                    // Picture bytes are taken only when a small picture exists; the big one may
                    // still be NULL. ExistedPic = 1 marks a picture already stored for this goods.
                    if (!(rd["small_pic"] is DBNull))
                    {
                        oSpec.bytesPicSmall = (byte[])rd["small_pic"];
                        oSpec.bytesPicBig = rd["big_pic"] is DBNull ? null : (byte[])rd["big_pic"];
                        oSpec.ExistedPic = 1;
                    }
                    mlstSpecSource.Add(oSpec);
                    // The copy holds only the goods id, enough for ExistGoodsDataBefore and
                    // DeleteGoodsForNoNeedForEdit to see which rows came from the database.
                    mlstSpecSourceOldData.Add(new SpecSourceClass { GoodsID = oSpec.GoodsID });
                }
                // The reader must be closed here, because the slot setup below runs more commands
                // on the same connection and MySql.Data allows one open reader per connection.
                rd.Close();
                rd = null;

                // Each spec slot shows the type its goods use, with their specs ticked.
                mblnLoadingSpecs = true;
                // The first row decides each slot's spec type, and the ids of all rows decide
                // which boxes are ticked: rows with spec ids 5 and 7 in slot 1 tick exactly those
                // two boxes. With no rows the slots keep their current content. The flag set above
                // keeps each tick from rebuilding grdSpecs over the loaded rows.
                if (mlstSpecSource.Count > 0)
                {
                    ShowSpecSlot(1, mlstSpecSource[0].SpecTypeID1, mlstSpecSource.Select(o => o.SpecID1));
                    ShowSpecSlot(2, mlstSpecSource[0].SpecTypeID2, mlstSpecSource.Select(o => o.SpecID2));
                    ShowSpecSlot(3, mlstSpecSource[0].SpecTypeID3, mlstSpecSource.Select(o => o.SpecID3));
                }
                mblnLoadingSpecs = false;

                // Setting ItemsSource to null first makes the DataGrid read the list again even
                // when it is the same instance.
                grdSpecs.ItemsSource = null;
                grdSpecs.ItemsSource = mlstSpecSource;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared again here so an exception while ticking does not leave the check boxes
                // muted.
                mblnLoadingSpecs = false;
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        private void ShowSpecSlot(int intSlot, string strSpecTypeID, IEnumerable<string> lstSpecIDs)
        {
            // A slot whose type id is null or empty is left as it is.
            if (strSpecTypeID == null || strSpecTypeID.Length <= 0)
            {
                return;
            }

            // The type name comes from mlstSpecType, so LoadSpecTypeFromDB should have run first;
            // an unknown type id gives an empty title.
            SpecTypeClass oType = mlstSpecType.FirstOrDefault(o => o.SpecTypeID == strSpecTypeID);
            string strName = oType == null ? "" : oType.SpecTypeName;
            // Rebuilds the slot's check boxes for this type before they are ticked below.
            SetSpecSlot(intSlot, strSpecTypeID, strName);

            WrapPanel wp = GetSpecGroup(intSlot);
            foreach (CheckBox chk in wp.Children.OfType<CheckBox>())
            {
                // Each box is ticked exactly when its spec id (Tag element 1) is in the list, so
                // boxes ticked earlier but not used by any row are unticked. Null ids from rows
                // without this slot match no box.
                chk.IsChecked = lstSpecIDs.Contains(((string[])chk.Tag)[1]);
            }
        }

        private WrapPanel GetSpecGroup(int intSlot)
        {
            // Any slot number other than 1 or 2 gives slot 3's panel.
            return intSlot == 1 ? wpCheckBoxGroup1 : (intSlot == 2 ? wpCheckBoxGroup2 : wpCheckBoxGroup3);
        }

        /// <summary>Puts a spec type on slot 1-3: its name, the add-spec button's tag and its specs.</summary>
        private void SetSpecSlot(int intSlot, string strSpecTypeID, string strSpecTypeName)
        {
            // Same slot mapping as GetSpecGroup: anything other than 1 or 2 is slot 3.
            TextBlock txt = intSlot == 1 ? txtSpecType1 : (intSlot == 2 ? txtSpecType2 : txtSpecType3);
            Button btn = intSlot == 1 ? btnAddSpec1 : (intSlot == 2 ? btnAddSpec2 : btnAddSpec3);
            txt.Text = strSpecTypeName;
            // The button's Tag joins id and name with a dash, e.g. type 4 named "Size" gives
            // "4-Size".
            btn.Tag = strSpecTypeID + "-" + strSpecTypeName;
            RefreshSpec(GetSpecGroup(intSlot), strSpecTypeID, strSpecTypeName);
        }

        /// <summary>
        /// Loads the spec types (goods_spec_type); the first three fill the three spec slots of a
        /// multi-spec item.
        /// </summary>
        private void LoadSpecTypeFromDB(bool blnNeedCloseCnn = true)
        {
            MySqlDataReader rd = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Cleared first so repeated loads do not append the types twice.
                mlstSpecType.Clear();
                MySqlCommand comm = new MySqlCommand("select spec_type_id,spec_type_name from goods_spec_type where owner_id=@owner_id order by spec_type_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                rd = comm.ExecuteReader();
                while (rd.Read())
                {
                    mlstSpecType.Add(new SpecTypeClass { SpecTypeID = DBText(rd["spec_type_id"]), SpecTypeName = DBText(rd["spec_type_name"]) });
                }
                // Closed before SetSpecSlot, whose RefreshSpec runs its own reader on the same
                // connection.
                rd.Close();
                rd = null;

                // Fills at most three slots in id order; with only two types, slots 1 and 2 are
                // set and slot 3 keeps what it had.
                for (int i = 0; i < 3 && i < mlstSpecType.Count; i++)
                {
                    SetSpecSlot(i + 1, mlstSpecType[i].SpecTypeID, mlstSpecType[i].SpecTypeName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Rebuilds the check boxes of one spec type (goods_spec); specs ticked before stay ticked.
        /// Each box's Tag is { spec type id, spec id, spec name }.
        /// </summary>
        private void RefreshSpec(WrapPanel wp, string strSpecTypeID, string strSpecTypeName)
        {
            MySqlDataReader rd = null;
            try
            {
                // The ticked spec ids must be read before the boxes are cleared; a spec that still
                // exists after the reload comes back ticked.
                List<string> lstChecked = wp.Children.OfType<CheckBox>().Where(o => o.IsChecked == true).Select(o => ((string[])o.Tag)[1]).ToList();
                wp.Children.Clear();

                // Runs on the connection as the caller left it; unlike the Load methods, this one
                // never closes it.
                MySqlCommand comm = new MySqlCommand("select spec_id,spec_name from goods_spec where spec_type_id=@spec_type_id and owner_id=@owner_id order by spec_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@spec_type_id", strSpecTypeID);
                comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                rd = comm.ExecuteReader();
                // Keeps the caller's flag value and restores it after the loop, so a caller that
                // is already loading keeps its flag set.
                bool blnLoading = mblnLoadingSpecs;
                mblnLoadingSpecs = true;
                while (rd.Read())
                {
                    string strSpecID = DBText(rd["spec_id"]);
                    CheckBox chk = new CheckBox();
                    chk.Content = DBText(rd["spec_name"]);
                    chk.Tag = new string[] { strSpecTypeID, strSpecID, DBText(rd["spec_name"]) };
                    chk.Margin = new Thickness(0, 0, 10, 0);
                    // The tick is restored before the handlers are attached, so it raises no
                    // rebuild.
                    chk.IsChecked = lstChecked.Contains(strSpecID);
                    chk.Checked += chkSpec_CheckedChanged;
                    chk.Unchecked += chkSpec_CheckedChanged;
                    // In view mode the boxes are shown but cannot be changed.
                    chk.IsEnabled = mintOPType != gConst.OP_TYPE_VIEW;
                    wp.Children.Add(chk);
                }
                mblnLoadingSpecs = blnLoading;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
            }
        }

        private void chkSpec_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // While boxes are set from code, rebuilding would replace the loaded rows, so only a
            // user's click rebuilds.
            if (!mblnLoadingSpecs)
            {
                RebuildSpecSource();
            }
        }

        /// <summary>
        /// One row per combination of the ticked specs of the three slots. Rows already present
        /// (same specs) keep their data; new rows get the code "goods code-n".
        /// </summary>
        private void RebuildSpecSource()
        {
            try
            {
                List<string[]>[] arrChecked = new List<string[]>[3];
                for (int i = 0; i < 3; i++)
                {
                    // Each entry is a box's Tag: { spec type id, spec id, spec name }.
                    arrChecked[i] = GetSpecGroup(i + 1).Children.OfType<CheckBox>().Where(o => o.IsChecked == true).Select(o => (string[])o.Tag).ToList();
                    // A slot with nothing ticked gets a single null, so the nested loops still run
                    // once for it: slot 1 with Red and Blue, slot 2 with nothing and slot 3 with
                    // S, M and L give 2 × 1 × 3 = 6 rows.
                    if (arrChecked[i].Count == 0)
                    {
                        arrChecked[i].Add(null);
                    }
                }

                List<SpecSourceClass> lstNew = new List<SpecSourceClass>();
                foreach (string[] s1 in arrChecked[0])
                {
                    foreach (string[] s2 in arrChecked[1])
                    {
                        foreach (string[] s3 in arrChecked[2])
                        {
                            // Only reached when no slot has any tick; the grid then ends up empty.
                            if (s1 == null && s2 == null && s3 == null)
                            {
                                continue;
                            }

                            string strID1 = s1 == null ? null : s1[1];
                            string strID2 = s2 == null ? null : s2[1];
                            string strID3 = s3 == null ? null : s3[1];
                            // A row with the same three spec ids is reused, keeping its goods id,
                            // code, prices and picture.
                            SpecSourceClass oSpec = mlstSpecSource.FirstOrDefault(o => o.SpecID1 == strID1 && o.SpecID2 == strID2 && o.SpecID3 == strID3);
                            if (oSpec == null)
                            {
                                oSpec = new SpecSourceClass();
                                oSpec.SpecTypeID1 = s1 == null ? null : s1[0];
                                oSpec.SpecID1 = strID1;
                                oSpec.SpecValue1 = s1 == null ? null : s1[2];
                                oSpec.SpecTypeID2 = s2 == null ? null : s2[0];
                                oSpec.SpecID2 = strID2;
                                oSpec.SpecValue2 = s2 == null ? null : s2[2];
                                oSpec.SpecTypeID3 = s3 == null ? null : s3[0];
                                oSpec.SpecID3 = strID3;
                                oSpec.SpecValue3 = s3 == null ? null : s3[2];
                                // A new combination starts with the unit name and the single-spec
                                // purchase, retail and wholesale prices typed on the form.
                                oSpec.SmallUnitName = cboSmallUnit.Text;
                                oSpec.PurchasePrice = txtPurchasePriceSingleSpec.Text;
                                oSpec.RetailPrice = txtRetailPrice.Text;
                                oSpec.WholeSalePrice = txtWholesalePrice.Text;
                            }
                            lstNew.Add(oSpec);
                        }
                    }
                }

                // Rows follow the loop order: slot 1 outermost, slot 3 innermost.
                mlstSpecSource.Clear();
                foreach (SpecSourceClass oSpec in lstNew)
                {
                    // Only rows without a code are numbered, by their position: with goods code
                    // "ABC", a new row that becomes the third row gets "ABC-3".
                    if (oSpec.GoodsCode == null || oSpec.GoodsCode.Length <= 0)
                    {
                        oSpec.GoodsCode = txtGoodsCode.Text.Trim() + "-" + (mlstSpecSource.Count + 1).ToString();
                    }
                    mlstSpecSource.Add(oSpec);
                }

                // Spec columns 1 to 3 show only for slots that have a tick, since the first entry
                // is null only when nothing was ticked.
                grdSpecs.Columns[1].Visibility = arrChecked[0][0] == null ? Visibility.Collapsed : Visibility.Visible;
                grdSpecs.Columns[2].Visibility = arrChecked[1][0] == null ? Visibility.Collapsed : Visibility.Visible;
                grdSpecs.Columns[3].Visibility = arrChecked[2][0] == null ? Visibility.Collapsed : Visibility.Visible;
                grdSpecs.ItemsSource = null;
                grdSpecs.ItemsSource = mlstSpecSource;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Picks the picture of a single-spec item; btnSave reads the file named in imgPic.Tag.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // In view mode clicking the picture does nothing.
                if (mintOPType == gConst.OP_TYPE_VIEW)
                {
                    return;
                }

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                // The dialog only offers jpg, jpeg and png files.
                dlg.Filter = "图片|*.jpg;*.jpeg;*.png";
                if (dlg.ShowDialog() == true)
                {
                    System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(dlg.FileName);
                    // The bitmap is decoded at 120 pixels wide for the preview; the full file is
                    // read again on save.
                    bitmapImage.DecodePixelWidth = 120;
                    bitmapImage.EndInit();
                    imgPic.Source = bitmapImage;
                    imgPic.Tag = dlg.FileName;
                    imgRemovePic.Visibility = Visibility.Visible;
                    // Marks that a new picture must be saved for the single-spec item.
                    mblnNeedToSavePicSingleSpec = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Picks the goods category; the choice comes back through gVar and FeedbackGoodsCategory.
        /// </summary>
        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reset first, so a dialog closed without a choice leaves it null and nothing
                // changes below.
                gVar.CategoryName = null;
                CategoryWindow oWin = new CategoryWindow();
                oWin.Owner = Window.GetWindow(this);
                oWin.ReceiveData(gConst.MSG_ID_GOODS_EDIT);
                // ShowDialog blocks until the category window closes, so the gVar values are read
                // only after the choice.
                oWin.ShowDialog();

                if (gVar.CategoryName != null)
                {
                    FeedbackGoodsCategory(gVar.CategoryID, gVar.CategoryName, gVar.CategoryLevel);
                    // Shows whatever mstrCurCategoryName holds after FeedbackGoodsCategory has
                    // run.
                    txtCategory.Text = mstrCurCategoryName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkEnabledTwoUnits_Click(object sender, RoutedEventArgs e)
        {
            // Ticking or unticking two units re-applies the show/hide rules at once.
            SetVisibleForSpecAndUnit();
        }

        /// <summary>
        /// Single spec shows the spec text, prices, picture and the opening stock grid; multi spec
        /// shows the spec slots and grdSpecs. The big-unit controls show only with two units.
        /// </summary>
        private void SetVisibleForSpecAndUnit()
        {
            try
            {
                // A new item starts as single spec.
                if (rdobtnMultiSpec.IsChecked != true && rdobtnSingleSpec.IsChecked != true)
                {
                    rdobtnSingleSpec.IsChecked = true;
                }

                // Three switches drive everything below: single or multi spec, one or two units,
                // and the system setting for double units.
                bool blnMulti = rdobtnMultiSpec.IsChecked == true;
                bool blnTwoUnits = chkEnabledTwoUnits.IsChecked == true;
                Visibility visSingle = blnMulti ? Visibility.Collapsed : Visibility.Visible;
                Visibility visMulti = blnMulti ? Visibility.Visible : Visibility.Collapsed;
                Visibility visTwoUnits = blnTwoUnits ? Visibility.Visible : Visibility.Collapsed;

                // The two-units box is hidden when the system disables double units, but its
                // ticked state is not changed here.
                chkEnabledTwoUnits.Visibility = gVar.SysPara.EnabledDoubleUnits ? Visibility.Visible : Visibility.Collapsed;

                txtSingleSpec.Visibility = visSingle;
                // A multi-spec item's codes live in grdSpecs rows, so the shared goods code box is
                // locked.
                txtGoodsCode.IsEnabled = !blnMulti;
                spPriceSingleSpec.Visibility = visSingle;
                spPic.Visibility = visSingle;
                txtTitleOfInitialData.Visibility = visSingle;
                grdInitialDataSingleSpec.Visibility = visSingle;

                spMultiSpecTools.Visibility = visMulti;
                spSepc1.Visibility = visMulti;
                spSepc2.Visibility = visMulti;
                spSepc3.Visibility = visMulti;
                grdSpecs.Visibility = visMulti;

                txtOne.Visibility = visTwoUnits;
                cboBigUnit.Visibility = visTwoUnits;
                txtEqualSign.Visibility = visTwoUnits;
                txtConversionRate.Visibility = visTwoUnits;
                txtSmallUnit.Visibility = visTwoUnits;
                // The big-unit price panel belongs to the single-spec item; multi-spec big-unit
                // prices sit in grdSpecs columns instead.
                spPriceForBigUnit.Visibility = (blnTwoUnits && !blnMulti) ? Visibility.Visible : Visibility.Collapsed;

                // grdSpecs: columns 7, 9 ... 21 hold the big-unit prices.
                for (int i = 7; i <= 21; i += 2)
                {
                    // Eight columns, i = 7, 9, 11, 13, 15, 17, 19 and 21, follow the two-units
                    // box.
                    grdSpecs.Columns[i].Visibility = visTwoUnits;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>Saving needs the add or edit right; viewing never saves.</summary>
        private void Permission()
        {
            try
            {
                // An admin may save in any mode; others need GoodsAdd to add or GoodsEdit to edit.
                bool blnCanSave = gVar.gUser.IsAdmin == 1
                    || (mintOPType == gConst.OP_TYPE_ADD && gVar.gUser.GoodsAdd == 1)
                    || (mintOPType == gConst.OP_TYPE_EDIT && gVar.gUser.GoodsEdit == 1);
                // View mode hides Save for everyone, admins too: an admin opening with
                // OP_TYPE_VIEW gets no Save button.
                btnSave.Visibility = (mintOPType != gConst.OP_TYPE_VIEW && blnCanSave) ? Visibility.Visible : Visibility.Collapsed;
                btnSelectCategory.IsEnabled = mintOPType != gConst.OP_TYPE_VIEW;
                // Both grids become read-only in view mode, matching the disabled spec boxes.
                grdSpecs.IsReadOnly = mintOPType == gConst.OP_TYPE_VIEW;
                grdInitialDataSingleSpec.IsReadOnly = mintOPType == gConst.OP_TYPE_VIEW;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>Whether row intIndex of grdSpecs is a goods row that was loaded for edit.</summary>
        private bool ExistGoodsDataBefore(int intIndex)
        {
            // intIndex must be a valid index of mlstSpecSource; there is no range check here.
            string strGoodsID = mlstSpecSource[intIndex].GoodsID;
            // Rows made by RebuildSpecSource get no goods id there, so they give false; only ids
            // kept in mlstSpecSourceOldData give true.
            return strGoodsID != null && strGoodsID.Length > 0 && mlstSpecSourceOldData.Any(o => o.GoodsID == strGoodsID);
        }

        /// <summary>
        /// On edit, deletes the goods rows of the group whose spec combination was unticked.
        /// Returns false (nothing deleted) when one of them is already used by a document.
        /// </summary>
        private bool DeleteGoodsForNoNeedForEdit()
        {
            try
            {
                // Add and view have nothing loaded to remove, so they return true at once.
                if (mintOPType != gConst.OP_TYPE_EDIT)
                {
                    return true;
                }

                // Ids loaded but no longer in the grid: loaded 101, 102 and 103 with 101 and 103
                // left gives 102.
                List<string> lstRemoved = mlstSpecSourceOldData.Select(o => o.GoodsID).Where(id => !mlstSpecSource.Any(o => o.GoodsID == id)).ToList();
                // Every removed id is checked before any delete, so one goods already in use stops
                // the deletion of all of them.
                foreach (string strID in lstRemoved)
                {
                    if (DeleteClass.GoodsIsUsed(strID))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30057"));
                        return false;
                    }
                }

                foreach (string strID in lstRemoved)
                {
                    // The linked tables are emptied first and the goods row itself last.
                    foreach (string strTable in new string[] { "goods_initial", "goods_pic", "goods_detail", "goods_batch_no", "goods_inventory_alert", "customer_exclusive_price", "goods" })
                    {
                        // The table name comes from the fixed list above; only goods id and owner
                        // are parameters.
                        MySqlCommand comm = new MySqlCommand("delete from " + strTable + " where goods_id=@goods_id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                        comm.Parameters.AddWithValue("@goods_id", strID);
                        comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        comm.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // An error counts as failure; deletes already run before it remain, as this method
                // opens no transaction.
                return false;
            }
        }
    }
}
