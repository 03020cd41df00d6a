/*
 * Represents one payment line for binding and loads the settlement accounts it can choose from.
 * SettlementAccountID, AmountPaid and Remark raise PropertyChanged on every set, while the
 * remaining properties are plain auto-properties. cboLoadPaymentMode fills a ComboBox from the
 * shared cache gVar.dtblPaymentMode, and LoadDataToRes refills the PaymentModeCollection held in
 * application resources under KeyPaymentMode. Both read only accounts with is_valid=1 for the
 * owner in gVar.gstrOwnerID, ordered by is_reserved descending and then by name, and show any
 * exception in a message box instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// 收款明细，付款明细记录类
    /// </summary>
    /// 
    public class PaymentModeClass : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three properties that notify; the auto-properties below have none
        /// and raise no change event.
        /// </summary>
        private string mstrSettlementAccountID, mstrAmountPaid, mstrRemark;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IsNewAdded, IsEnabled, SN and MaxLengthAmount raise no PropertyChanged, so a binding
        /// reads them once and will not see later changes.
        /// </summary>
        public bool IsNewAdded
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        }

        public string SN
        {
            get;
            set;
        }

        public int MaxLengthAmount
        {
            get;
            set;
        }

        /// <summary>
        /// 结算账号
        /// </summary>
        public string SettlementAccountID
        {
            get { return mstrSettlementAccountID; }
            set
            {
                mstrSettlementAccountID = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SettlementAccountID"));
            }
        }

        /// <summary>
        /// 这个属性与绑定Combox无关，请不要使用Combox去绑定这个属性，是在INI里读取那款支付方式得到这参数的，并绑定到参数SettlementAccount
        /// </summary>
        /// 
        public string SettlementAccountName { get; set; }

        /// <summary>
        /// 本次收款金额/本次付款金额
        /// </summary>
        public string AmountPaid
        {
            get { return mstrAmountPaid; }
            set
            {
                mstrAmountPaid = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("AmountPaid"));
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return mstrRemark; }
            set
            {
                mstrRemark = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Remark"));
            }
        }

        /// <summary>
        /// 加载付款方式
        /// </summary>
        /// <param name="intMsgID">消息号</param>

        public static void cboLoadPaymentMode(ComboBox cbo, int intMsgID, string strINIFieldName, bool blnAddEmptyItem = false, bool blnRefershData = false)
        {
            try
            {
                string strSelectedValueTmp = null;
                // Reloads when asked to, when nothing is cached, or when the cached table has no
                // rows, so an owner with no valid accounts queries again on every call.
                if (blnRefershData || gVar.dtblPaymentMode == null || gVar.dtblPaymentMode.Rows.Count <= 0)
                {
                    if (gVar.dtblPaymentMode != null)
                    {
                        gVar.dtblPaymentMode = null;
                    }

                    // The current selection is saved only on this reload path; when the cache is
                    // reused this stays null and the INI value decides the selection below.
                    if (cbo.SelectedValue != null)
                    {
                        strSelectedValueTmp = cbo.SelectedValue.ToString();
                    }

                    // The column aliases give the table payment_mode_id and payment_mode_name
                    // columns, and is_reserved desc puts reserved accounts ahead of the rest,
                    // which are sorted by name.
                    gVar.dtblPaymentMode = MysqlClass.GetDataTable("select account_id as payment_mode_id,account_name as payment_mode_name from settlement_account "
                                                                 + " where owner_id=" + gVar.gstrOwnerID + " and is_valid =1 order by is_reserved desc, payment_mode_name asc ");
                }

                if (blnAddEmptyItem)
                {
                    // Works on a copy so the blank first row never enters the shared cache; every
                    // column of the inserted row is DBNull.
                    DataTable tableTmp = new DataTable();
                    tableTmp = gVar.dtblPaymentMode.Copy();
                    DataRow newRow = tableTmp.NewRow();
                    tableTmp.Rows.InsertAt(newRow, 0);

                    cbo.ItemsSource = tableTmp.DefaultView;
                }
                else
                {
                    cbo.ItemsSource = gVar.dtblPaymentMode.DefaultView;
                }

                if (strSelectedValueTmp == null)
                {
                    if (strINIFieldName != null && strINIFieldName.Length > 0)
                    {
                        // The INI value must parse as an integer: the default "-1" selects the
                        // first item, which is the blank row when one was added; "3" sets
                        // SelectedValue to "3"; text such as "abc" throws FormatException, caught
                        // below.
                        int paymentMode = int.Parse(sysFun.ReadIniByMsgIDAndUser(intMsgID, strINIFieldName, "-1"));

                        if (paymentMode < 0)
                        {
                            cbo.SelectedIndex = 0;
                        }
                        else
                        {
                            cbo.SelectedValue = paymentMode.ToString();
                        }
                    }
                }
                else
                {
                    cbo.SelectedValue = strSelectedValueTmp;
                }
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// 加载付款方式到资源中
        /// </summary>
        public static void LoadDataToRes(bool blnAddEmpty = false)
        {
            MySql.Data.MySqlClient.MySqlDataReader reader = null;
            try
            {
                // The as-cast gives null if the resource is missing or of another type, and Clear
                // then throws into the catch; clearing in place keeps the same instance that
                // bindings already hold.
                PaymentModeCollection colPayment = Application.Current.Resources["KeyPaymentMode"] as PaymentModeCollection;
                colPayment.Clear();
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select * from settlement_account where is_valid=1 and owner_id=@owner_id"
                    + " order by is_reserved desc, account_name asc ",
                    MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // Runs on the shared MysqlClass.Connection, which allows one open reader at a
                // time, so the reader must be closed before that connection runs another command;
                // the finally block closes it on every path.
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    PaymentModeClass objPayment = new PaymentModeClass();
                    objPayment.SettlementAccountID = reader["account_id"].ToString();
                    objPayment.SettlementAccountName = reader["account_name"].ToString();
                    colPayment.Add(objPayment);
                }

                if(blnAddEmpty)
                {
                    PaymentModeClass objPayment = new PaymentModeClass();
                    objPayment.SettlementAccountID = null;
                    objPayment.SettlementAccountName = null;
                    // The blank entry has a null ID and name and sits at index 0, ahead of the
                    // reserved accounts.
                    colPayment.Insert(0, objPayment);
                }
                Application.Current.Resources["KeyPaymentMode"] = colPayment;
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            } finally
            {
                if (reader != null && !reader.IsClosed) reader.Close();
            }
        }

    }

    /// <summary>
    /// A named subclass with no added members, giving the resource under KeyPaymentMode a concrete
    /// type for the as-cast in LoadDataToRes.
    /// </summary>
    public class PaymentModeCollection : ObservableCollection<PaymentModeClass>
    {
        public PaymentModeCollection() : base()
        {
        }
    }
}
