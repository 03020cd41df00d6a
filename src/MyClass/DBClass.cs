/*
 * Upgrades a MySQL schema from the structure version stored in the db_version row with owner_id -1
 * to the newest version by running numbered upgrade steps in ascending order. UpdateDBStructure
 * reads that version once, opens a transaction on the shared MysqlClass connection and passes the
 * same starting number to every step. It stops at the first step that returns false, then commits
 * or rolls back in its finally block. Each step acts only when the starting version is below its
 * own number, guards most additions with SHOW TABLES or SHOW COLUMNS checks, and ends by writing
 * its number back into db_version. Errors reach the user as a WPF message box and a false return.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// Holds only static members. UpdateDBStructure is the one public entry point; the numbered
    /// steps have no access modifier, so they are private and run only through its chain and
    /// version gating.
    /// </summary>
    class DBClass
    {
        /// <summary>
        /// Returns true only when the version row could be read and every step returned true. It
        /// returns false when the version value is missing, when a step fails, or when an exception
        /// is caught. An exception thrown by Commit or Rollback inside the finally block is not
        /// caught here and reaches the caller.
        /// </summary>
        public static bool UpdateDBStructure()
        {
            // Serves both as the result and as the commit flag read in finally. Every early return
            // inside the try leaves it false, so the finally block rolls back instead of
            // committing.
            bool blnProcReturn = false;
            // Becomes true only after BeginTransaction has returned. The finally block uses it to
            // tell "no transaction was opened" apart from "transaction opened, decide commit or
            // rollback", so it never touches a null oTransaction.
            bool blnDoTransaction = false;

            // Null or empty means no usable version row. In that case the method gives up before
            // any transaction exists.
            string strVersionNo = null;
            // Stays 0 until parsed. It is read once and never re-read between steps, so every step
            // is gated on the version found at startup.
            int intVersionNo = 0;



            // Assigned only by BeginTransaction below. It stays null on the early-exit path, which
            // blnDoTransaction guards against.
            MySqlTransaction oTransaction = null;

            try
            {
                //读取当前数据库结构版本号
                strVersionNo = MysqlClass.GetOneFieldValue("select version_no from db_version where owner_id=-1");

                // A missing row or an empty value returns false here. The finally block still runs
                // but finds blnDoTransaction false, so it neither commits nor rolls back.
                if (strVersionNo != null && strVersionNo.Length > 0)
                {
                    // A non-numeric value makes int.Parse throw. The catch then shows the message,
                    // and the method returns false with no transaction opened.
                    intVersionNo = int.Parse(strVersionNo);
                }
                else
                {
                    return false;
                }

                //以下进入事务操作模式
                oTransaction = MysqlClass.Connection.BeginTransaction();
                // Set only after BeginTransaction succeeds. If BeginTransaction throws, the flag
                // stays false and the finally block skips commit and rollback.
                blnDoTransaction = true;

                // Every step receives the same starting number. Example: a stored version of 12
                // makes UpdateV2 through UpdateV12 return true at once. UpdateV13, UpdateV14 and
                // UpdateV16 to UpdateV19 then run, and db_version moves through 13, 14, 16, 17, 18
                // and 19.
                blnProcReturn = UpdateV2(intVersionNo);
                // Returning inside the try still runs the finally block, which sees blnProcReturn
                // false and rolls back. Later steps are not attempted.
                if (!blnProcReturn) return false;

                // The call order matters: later steps alter tables and columns that earlier steps
                // create. For example, UpdateV13 changes sq, which UpdateV11 creates, and
                // goods_transfer, which UpdateV2 creates.
                blnProcReturn = UpdateV3(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV4(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV5(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV6(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV7(intVersionNo);
                if (!blnProcReturn) return false;

                // UpdateV8 adds voucher_no_start_letter.is_included_time. Its follow-up update
                // reads gVar.gblnIsUsingOnlineTrial, so that global must already be set before
                // this chain runs.
                blnProcReturn = UpdateV8(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV9(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV10(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV11(intVersionNo);
                if (!blnProcReturn) return false;

                // UpdateV12 adds goods.created_datetime, which UpdateV13 then converts. Swapping
                // these two calls would make the conversion run against a column that may not
                // exist yet.
                blnProcReturn = UpdateV12(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV13(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV14(intVersionNo);
                if (!blnProcReturn) return false;

                //以下为15版本
                //没有15版本，这里跳过

                blnProcReturn = UpdateV16(intVersionNo);
                // There is no step 15. A stored version of 14 passes straight to UpdateV16, whose
                // check 14 < 16 holds, so db_version jumps from 14 to 16. A stored version of 15
                // also runs only steps 16 and up.
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV17(intVersionNo);
                if (!blnProcReturn) return false;

                blnProcReturn = UpdateV18(intVersionNo);
                // UpdateV18 and UpdateV19 rewrite data rows (goods_code and cs_code) as well as
                // structure, so this part of the chain changes existing business data, not only
                // the schema.
                if (!blnProcReturn) return false;


                blnProcReturn = true;
                // UpdateV19 is the last step. A false result here still rolls back in the finally
                // block, even though the earlier steps succeeded.
                blnProcReturn = UpdateV19(intVersionNo);
                if (!blnProcReturn) return false;

                // Reaching this line means every step returned true, so the finally block commits.
                blnProcReturn = true;


            }
            catch (Exception _e)
            {
                // The message box blocks until it is dismissed. blnProcReturn keeps whatever value
                // it held when the exception was thrown, and the finally block acts on that value.
                MessageBox.Show(_e.Message);
            }
            finally
            {
                // Skipped on the early return for a missing version and on failures before
                // BeginTransaction, because no transaction object exists on those paths.
                if (blnDoTransaction)
                {
                    if (blnProcReturn)
                    {
                        // Runs when every step returned true. All steps report success through the
                        // same flag, so this single commit covers the whole chain.
                        oTransaction.Commit();
                    }
                    else
                    {
                        // Runs after the first failing step or after an exception raised while the
                        // flag was still false.
                        oTransaction.Rollback();
                    }
                }
            }

            // Reached only when no early return fired. Early returns already carried false out
            // through the finally block.
            return blnProcReturn;
        }

        /// <summary>
        /// Step 2: creates the goods_transfer and stock_count tables, adds their voucher prefix
        /// columns, adds quantity columns to stock_io, makes stock_io.voucher_date nullable, and
        /// adds report permission flags to user. It returns true when the version is already at
        /// least 2 or when every statement succeeds.
        /// </summary>
        static bool UpdateV2(int intVersionNo)
        {
            // Stays false unless control reaches the end of the try block. Any early return or
            // caught exception therefore yields false to UpdateDBStructure.
            bool blnProcReturn = false;

            try
            {
                // With a starting version of 2 or more, the whole block is skipped and the method
                // falls through to return true without touching the database.
                if (intVersionNo < 2)
                {
                    //////////////////////////开始//////////////////////////////////
                    //------goods_transfer开始----------
                    if (!MysqlClass.ExistedData("show tables like 'goods_transfer'"))
                    {
                        //创建表goods_transfer
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS goods_transfer (row_id int(11) NOT NULL,owner_id int(11) NOT NULL,entity_id int(11) NOT NULL DEFAULT '0',warehouse_id_from int(11) NOT NULL,warehouse_id_to int(11) NOT NULL,handled_by_id_from int(11) NOT NULL DEFAULT '-1',handled_by_id_to int(11) NOT NULL DEFAULT '-1',voucher_no varchar(30) NOT NULL,voucher_date datetime NOT NULL,description varchar(50) DEFAULT NULL,total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000',created_by int(11) NOT NULL,created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 COMMENT = '调拨单' ") < 0)
                        {
                            // A negative ExecuteSQL result counts as failure. Returning here
                            // leaves db_version below 2, and UpdateDBStructure then rolls back.
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE goods_transfer ADD PRIMARY KEY(row_id)") < 0)
                        {
                            // The primary key is added before the AUTO_INCREMENT change because
                            // MySQL requires an auto-increment column to be indexed as a key.
                            // Reversing these two statements would make the MODIFY fail.
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE goods_transfer MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            // AUTO_INCREMENT = 1 on a freshly created, empty table makes the first
                            // inserted row_id 1.
                            return false;
                        }
                    }
                    //------goods_transfer结束----------


                    //------stock_count开始----------
                    if (!MysqlClass.ExistedData("show tables like 'stock_count'"))
                    {
                        //创建表stock_count
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS stock_count (row_id int(11) NOT NULL,owner_id int(11) NOT NULL,entity_id int(11) NOT NULL DEFAULT '0',warehouse_id int(11) NOT NULL,voucher_no varchar(30) NOT NULL,voucher_date datetime NOT NULL,description varchar(50) DEFAULT NULL,total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000',total_amount decimal(16, 6) NOT NULL DEFAULT '0.000000',created_by int(11) NOT NULL,created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 COMMENT = '盘点单' ") < 0)
                        {
                            // The whole create-key-increment sequence sits inside the
                            // table-existence check. An existing stock_count keeps whatever
                            // columns, key and counter it already has.
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_count ADD PRIMARY KEY(row_id)") < 0)
                        {
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_count MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            return false;
                        }
                    }
                    //------stock_count结束----------



                    //修改一个voucher_no_start_letter表
                    if (!MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'goods_transfer'"))
                    {
                        // NOT NULL with a default fills every existing voucher_no_start_letter row
                        // with 'DBD', so existing rows get a transfer prefix without a separate
                        // update.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD goods_transfer VARCHAR(5) NOT NULL DEFAULT 'DBD' COMMENT '调拨单'") < 0)
                        {
                            return false;
                        }
                    }

                    if (!MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'stock_count'"))
                    {
                        // Same pattern as the transfer prefix. Each existing row receives 'PDD'
                        // through the column default.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD stock_count VARCHAR(5) NOT NULL DEFAULT 'PDD' COMMENT '盘点单' ") < 0)
                        {
                            return false;
                        }
                    }



                    //修改stock_io表--新增qty_stock_count字段
                    if (!MysqlClass.ExistedData("show columns from stock_io like 'qty_stock_count'"))
                    {
                        // Both new stock_io columns are placed AFTER qty. This one is added first,
                        // so qty_inventory, added next, lands between them: qty, qty_inventory,
                        // qty_stock_count.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io ADD qty_stock_count DECIMAL(16, 6) NOT NULL DEFAULT '0' COMMENT '盘点库存' AFTER qty") < 0)
                        {
                            return false;
                        }
                    }


                    //修改stock_io表--新增qty_inventory字段
                    if (!MysqlClass.ExistedData("show columns from stock_io like 'qty_inventory'"))
                    {
                        // The DEFAULT '0' on a NOT NULL decimal gives existing stock_io rows 0 for
                        // the system quantity instead of NULL.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io ADD qty_inventory DECIMAL(16, 6) NOT NULL DEFAULT '0' COMMENT '系统库存' AFTER qty") < 0)
                        {
                            return false;
                        }
                    }


                    //修改stock_io表--修改voucher_date字段
                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL COMMENT '单据日期'") < 0)
                    {
                        // The voucher_date CHANGE just above has no existence check and runs on
                        // every pass through this step. It requires stock_io.voucher_date to exist
                        // and leaves it a nullable DATETIME defaulting to NULL.
                        return false;
                    }


                    //修改user表--允许统计库存
                    if (!MysqlClass.ExistedData("show columns from user like 'stock_statistics_view'"))
                    {
                        // Positioning after stock_count_export requires that column to exist
                        // already. Its default of 1 turns the flag on for every existing user row.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD stock_statistics_view TINYINT NOT NULL DEFAULT '1' AFTER stock_count_export") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计客户信用信息--查看
                    if (!MysqlClass.ExistedData("show columns from user like 'customer_due_view'"))
                    {
                        // The due-view and due-export flags default to 0, so existing users start
                        // without these rights.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD customer_due_view TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计客户信用信息--导出
                    if (!MysqlClass.ExistedData("show columns from user like 'customer_due_export'"))
                    {
                        // This flag is added after customer_statement_export, like the one before
                        // it. It therefore lands ahead of customer_due_view, which moves one place
                        // right.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD customer_due_export TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计供应商信用信息--查看
                    if (!MysqlClass.ExistedData("show columns from user like 'supplier_due_view'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD supplier_due_view TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计供应商信用信息--导出
                    if (!MysqlClass.ExistedData("show columns from user like 'supplier_due_export'"))
                    {
                        // All four flags are inserted directly after customer_statement_export in
                        // turn. The final order is customer_statement_export, supplier_due_export,
                        // supplier_due_view, customer_due_export, customer_due_view.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD supplier_due_export TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export") < 0)
                        {
                            return false;
                        }
                    }





                    //可以全部没跑出错误时，更新版本号

                    if (MysqlClass.ExecuteSQL("update db_version set version_no=2 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // This version write comes last, so version_no becomes 2 only after every
                        // earlier statement in the step succeeded. The timestamp is the local time
                        // formatted and quoted by the gFun helpers, and only the owner_id -1 row
                        // changes.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Reached both when the gate skipped the block and when every statement succeeded.
                // Both cases report success.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Shows the error text to the user. blnProcReturn is still false, so the chain
                // stops and rolls back.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }



        /// <summary>
        /// Step 3: adds nullable length, width and height decimals to so_detail and po_detail, then
        /// records version 3.
        /// </summary>
        static bool UpdateV3(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Starting versions of 3 or higher skip this block entirely.
                if (intVersionNo < 3)
                {
                    //////////////////////////开始//////////////////////////////////

                    //表so_detail追加3个字段
                    if (!MysqlClass.ExistedData("show columns from so_detail like 'length'"))
                    {
                        // Each column is added AFTER remark, one at a time. Later additions push
                        // earlier ones to the right.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD length DECIMAL(16, 6) NULL AFTER remark") < 0)
                        {
                            return false;
                        }
                    }

                    if (!MysqlClass.ExistedData("show columns from so_detail like 'width'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD width DECIMAL(16, 6) NULL AFTER remark") < 0)
                        {
                            return false;
                        }
                    }

                    if (!MysqlClass.ExistedData("show columns from so_detail like 'height'"))
                    {
                        // Because length, then width, then height are each inserted directly after
                        // remark, the final so_detail order is remark, height, width, length.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD height DECIMAL(16, 6) NULL AFTER remark") < 0)
                        {
                            return false;
                        }
                    }
                    //////////


                    //表po_detail追加3个字段
                    if (!MysqlClass.ExistedData("show columns from po_detail like 'length'"))
                    {
                        // po_detail gets the same three columns with the same placement, so it
                        // ends with remark, height, width, length as well.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD length DECIMAL(16, 6) NULL AFTER remark") < 0)
                        {
                            return false;
                        }
                    }

                    if (!MysqlClass.ExistedData("show columns from po_detail like 'width'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD width DECIMAL(16, 6) NULL AFTER remark") < 0)
                        {
                            return false;
                        }
                    }

                    if (!MysqlClass.ExistedData("show columns from po_detail like 'height'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD height DECIMAL(16, 6) NULL AFTER remark") < 0)
                        {
                            // A failure on any po_detail column leaves the so_detail columns from
                            // this pass in place. The guards let a later run add only what is
                            // still missing.
                            return false;
                        }
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=3 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Version 3 is written only after all six column checks have passed or
                        // been satisfied.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success covers both the skipped and the completed cases.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Any exception, including one thrown by ExistedData, ends up here with a false
                // result.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }



        /// <summary>
        /// Step 4: widens the remark column on goods, so_detail, stock_io and po_detail to a
        /// nullable utf8 VARCHAR(200). The CHANGE statements have no existence checks, so each of
        /// those columns must already exist.
        /// </summary>
        static bool UpdateV4(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Only starting versions below 4 reach the four CHANGE statements.
                if (intVersionNo < 4)
                {
                    //////////////////////////开始//////////////////////////////////
                    if (MysqlClass.ExecuteSQL("ALTER TABLE goods CHANGE remark remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                    {
                        // Reapplying the same CHANGE definition produces the same column again, so
                        // running this statement twice gives the same result.
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail CHANGE remark remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                    {
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io CHANGE remark remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                    {
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail CHANGE remark remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                    {
                        // po_detail is changed last. A failure here still leaves the earlier three
                        // tables altered.
                        return false;
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=4 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 4 once all four remark columns have been redefined.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result for both the skipped and the completed paths.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path: the message is shown and false is returned.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }


        /// <summary>
        /// Step 5: uses MODIFY to retype and move date columns. voucher_date on sb and pi becomes
        /// DATE NOT NULL after voucher_no, and owner.trial_begin_date becomes DATE NOT NULL after
        /// remark.
        /// </summary>
        static bool UpdateV5(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped when the starting version is 5 or more.
                if (intVersionNo < 5)
                {
                    //////////////////////////开始//////////////////////////////////


                    if (MysqlClass.ExecuteSQL(@"ALTER TABLE sb  
                        MODIFY COLUMN voucher_date date NOT NULL AFTER voucher_no") < 0)
                    {
                        // MODIFY both changes the type and reorders the column. sb.voucher_no must
                        // exist for the AFTER clause to be valid.
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL(@"ALTER TABLE owner  
                        MODIFY COLUMN trial_begin_date date NOT NULL AFTER remark") < 0)
                    {
                        // owner.trial_begin_date is redefined again in step 13 as a nullable
                        // TIMESTAMP, so the DATE definition set here does not last past that step.
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL(@"ALTER TABLE pi  
                        MODIFY COLUMN voucher_date date NOT NULL AFTER voucher_no") < 0)
                    {
                        // pi receives the same voucher_date definition and placement as sb.
                        return false;
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=5 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 5 after all three tables have been modified.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 6: creates the internal_stockin and internal_stockout tables with keys and
        /// auto-increment ids, and adds their voucher prefix columns.
        /// </summary>
        static bool UpdateV6(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 6 or higher.
                if (intVersionNo < 6)
                {
                    //////////////////////////开始//////////////////////////////////


                    //创建表internal_stockin
                    if (!MysqlClass.ExistedData("show tables like 'internal_stockin'"))
                    {
                        // The CREATE declares no key. The two statements that follow add the
                        // primary key and then the auto-increment, in the order MySQL requires.
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS internal_stockin(
  row_id int(11) NOT NULL COMMENT '公司部门入库单id',
  owner_id int(11) NOT NULL,
  entity_id int(11) NOT NULL DEFAULT '0',
  handled_by int(11) NOT NULL DEFAULT '-1' COMMENT '经手人',
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  description varchar(50) DEFAULT NULL,
  total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000',
  created_by int(11) NOT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL
) ENGINE = InnoDB DEFAULT CHARSET = utf8
") < 0)
                        {
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockin ADD PRIMARY KEY(row_id)") < 0)
                        {
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockin MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            return false;
                        }
                    }

                    //创建表internal_stockout
                    if (!MysqlClass.ExistedData("show tables like 'internal_stockout'"))
                    {
                        // This table has the same column layout as internal_stockin and is built
                        // with the same three-statement sequence.
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS internal_stockout(
row_id int(11) NOT NULL COMMENT '公司领用出库单id',
  owner_id int(11) NOT NULL,
  entity_id int(11) NOT NULL DEFAULT '0',
  handled_by int(11) NOT NULL DEFAULT '-1' COMMENT '经手人',
  voucher_no varchar(30) NOT NULL,
  voucher_date date NOT NULL,
  description varchar(50) DEFAULT NULL,
  total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000',
  created_by int(11) NOT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL
) ENGINE = InnoDB DEFAULT CHARSET = utf8
") < 0)
                        {
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockout ADD PRIMARY KEY(row_id)") < 0)
                        {
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockout MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            return false;
                        }
                    }

                    //修改一个voucher_no_start_letter表
                    if (!MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'internal_stockin'"))
                    {
                        // 'NBRKD' is five characters, so it fills VARCHAR(5) exactly. Existing
                        // voucher_no_start_letter rows receive it through the NOT NULL default.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD internal_stockin VARCHAR(5) NOT NULL DEFAULT 'NBRKD' COMMENT '部门入库单'") < 0)
                        {
                            return false;
                        }
                    }

                    //修改一个voucher_no_start_letter表
                    if (!MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'internal_stockout'"))
                    {
                        // The outgoing-stock prefix follows the same rules as the incoming one.
                        // Each existing row gets 'NBCKD'.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD internal_stockout VARCHAR(5) NOT NULL DEFAULT 'NBCKD' COMMENT '领用出库单'") < 0)
                        {
                            return false;
                        }
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=6 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 6 after both tables and both prefix columns are in
                        // place.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 7: adds view, add, edit, delete and print flags for the two internal stock
        /// vouchers, plus company-info and voucher-prefix flags, to user. It also sets the default
        /// of money_io.customer_supplier_id to -1.
        /// </summary>
        static bool UpdateV7(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 7 or higher.
                if (intVersionNo < 7)
                {
                    //////////////////////////开始//////////////////////////////////

                    //修改user表--允许浏览部门入库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockin_view'"))
                    {
                        // View, add and print default to 1 while edit and delete default to 0, so
                        // existing users gain read and create rights but not change rights.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_view TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许添加部门入库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockin_add'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_add TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许编辑部门入库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockin_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_edit TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许删除部门入库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockin_delete'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_delete TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许打印部门入库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockin_print'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockin_print TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }



                    //修改user表--允许浏览领用出库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockout_view'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_view TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许添加领用出库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockout_add'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_add TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许编辑领用出库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockout_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_edit TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许删除领用出库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockout_delete'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_delete TINYINT NOT NULL DEFAULT '0' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许打印领用出库单
                    if (!MysqlClass.ExistedData("show columns from user like 'internal_stockout_print'"))
                    {
                        // Each of the ten flags is inserted directly after stock_statistics_view,
                        // which step 2 added. They end in reverse order: internal_stockout_print
                        // first, internal_stockin_view last.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD internal_stockout_print TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许浏览公司信息
                    if (!MysqlClass.ExistedData("show columns from user like 'company_info_view'"))
                    {
                        // This statement has no AFTER clause, so the column is appended at the end
                        // of user, and so are the three that follow.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD company_info_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许编辑公司信息
                    if (!MysqlClass.ExistedData("show columns from user like 'company_info_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD company_info_edit TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许浏览单号首字母
                    if (!MysqlClass.ExistedData("show columns from user like 'voucher_start_letters_view'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD voucher_start_letters_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许编辑单号首字母
                    if (!MysqlClass.ExistedData("show columns from user like 'voucher_start_letters_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD voucher_start_letters_edit TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改money_io表的customer_supplier_id字段默认值-1
                    if (MysqlClass.ExecuteSQL("ALTER TABLE money_io CHANGE customer_supplier_id customer_supplier_id INT(11) NOT NULL DEFAULT - 1 ") < 0)
                    {
                        // The default change just above runs unconditionally and affects only rows
                        // inserted later. Existing customer_supplier_id values stay as they are.
                        return false;
                    }

                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=7 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 7.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 8: adds is_included_time to voucher_no_start_letter and, depending on
        /// gVar.gblnIsUsingOnlineTrial, sets it to 1 on every existing row.
        /// </summary>
        static bool UpdateV8(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 8 or higher.
                if (intVersionNo < 8)
                {
                    //////////////////////////开始//////////////////////////////////

                    //修改voucher_no_start_letter表--新增is_included_time字段

                    //单号是否带上时间
                    if (!MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'is_included_time'"))
                    {
                        // The column starts at 0 for every row. The update below may then raise it
                        // to 1 within the same pass.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD is_included_time TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }

                        // Runs only in the same pass that added the column, so it never overrides
                        // a value chosen later. With gVar.gblnIsUsingOnlineTrial true, the update
                        // is skipped and the rows keep the default of 0.
                        if (!gVar.gblnIsUsingOnlineTrial && MysqlClass.ExecuteSQL("update voucher_no_start_letter set is_included_time=1 ") < 0)
                        {
                            return false;
                        }
                    }

                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=8 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 8. This happens even when the column already existed and
                        // neither statement above ran.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 9: adds view and export flags for sales-by-goods statistics, sales performance and
        /// the running account to user, each defaulting to 0.
        /// </summary>
        static bool UpdateV9(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 9 or higher.
                if (intVersionNo < 9)
                {
                    //////////////////////////开始//////////////////////////////////
                    //修改user表--允许按商品统计销售信息--查看
                    if (!MysqlClass.ExistedData("show columns from user like 'sales_statistics_by_goods_view'"))
                    {
                        // There is no AFTER clause, so each of the six flags is appended to the
                        // end of user in the order written.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_statistics_by_goods_view TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许按商品统计销售信息--导出
                    if (!MysqlClass.ExistedData("show columns from user like 'sales_statistics_by_goods_export'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_statistics_by_goods_export TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计业绩信息--查看
                    if (!MysqlClass.ExistedData("show columns from user like 'sales_performance_view'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_performance_view TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计业绩信息--导出
                    if (!MysqlClass.ExistedData("show columns from user like 'sales_performance_export'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sales_performance_export TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计流水账--查看
                    if (!MysqlClass.ExistedData("show columns from user like 'running_account_view'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD running_account_view TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许统计流水账--导出
                    if (!MysqlClass.ExistedData("show columns from user like 'running_account_export'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD running_account_export TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }



                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=9 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 9 after all six flags exist.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 10: adds per-line ship dates and quantity columns to so_detail, a link from
        /// po_detail to so_detail, an is_from_so flag on po, a sys_para switch and purchase-adviser
        /// rights on user.
        /// </summary>
        static bool UpdateV10(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 10 or higher.
                if (intVersionNo < 10)
                {
                    //////////////////////////开始//////////////////////////////////
                    //修改sys_para表--新增so_separate_ship_date字段
                    if (!MysqlClass.ExistedData("show columns from sys_para like 'so_separate_ship_date'"))
                    {
                        // The new sys_para switch defaults to 0 in existing rows.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sys_para ADD so_separate_ship_date TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }


                    //修改表so_detail--新增ship_date字段
                    if (!MysqlClass.ExistedData("show columns from so_detail like 'ship_date'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD ship_date DATE NULL DEFAULT NULL") < 0)
                        {
                            return false;
                        }

                        // The backfill runs only in the pass that added ship_date. The inner join
                        // copies so.ship_date onto each line whose soid matches a row in so, and
                        // lines with no matching order keep NULL.
                        if (MysqlClass.ExecuteSQL("update so_detail inner join so on so.soid = so_detail.soid set so_detail.ship_date = so.ship_date") < 0)
                        {
                            return false;
                        }
                    }


                    //修改表so_detail--新增purchased_qty字段
                    if (!MysqlClass.ExistedData("show columns from so_detail like 'purchased_qty'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD purchased_qty DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER order_qty") < 0)
                        {
                            return false;
                        }
                    }


                    //修改表so_detail--新增use_inventory_qty字段
                    if (!MysqlClass.ExistedData("show columns from so_detail like 'use_inventory_qty'"))
                    {
                        // Placement after purchased_qty depends on the statement above having
                        // added that column, so these two additions must stay in this order.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE so_detail ADD use_inventory_qty DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER purchased_qty") < 0)
                        {
                            return false;
                        }
                    }


                    //修改表po_detail--新增row_id_of_so_detail字段
                    if (!MysqlClass.ExistedData("show columns from po_detail like 'row_id_of_so_detail'"))
                    {
                        // Existing po_detail rows get -1 in row_id_of_so_detail through the NOT
                        // NULL default.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail ADD row_id_of_so_detail INT NOT NULL DEFAULT '-1'") < 0)
                        {
                            return false;
                        }
                    }


                    //修改表po--新增is_from_so字段
                    if (!MysqlClass.ExistedData("show columns from po like 'is_from_so'"))
                    {
                        // The AFTER is_return clause requires po.is_return to exist.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po ADD is_from_so TINYINT NOT NULL DEFAULT '0' AFTER is_return") < 0)
                        {
                            return false;
                        }
                    }



                    //修改user表--允许浏览采购顾问
                    if (!MysqlClass.ExistedData("show columns from user like 'purchase_adviser_view'"))
                    {
                        // View defaults to 1 and edit to 0 for existing users.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD purchase_adviser_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }


                    //修改user表--允许编辑采购顾问
                    if (!MysqlClass.ExistedData("show columns from user like 'purchase_adviser_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD purchase_adviser_edit TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }




                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=10 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 10.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 11: adds quotation (sq) rights and a voucher prefix, creates the sq and sq_detail
        /// tables, and creates and seeds the invoice_type, delivery_type and sq_status lookup
        /// tables.
        /// </summary>
        static bool UpdateV11(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 11 or higher.
                if (intVersionNo < 11)
                {
                    //////////////////////////开始//////////////////////////////////
                    //修改user表--允许浏览报价单
                    if (!MysqlClass.ExistedData("show columns from user like 'sq_view'"))
                    {
                        // The quotation rights default to 1 for view, add, edit and print, and to
                        // 0 for delete.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_view TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许添加报价单
                    if (!MysqlClass.ExistedData("show columns from user like 'sq_add'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_add TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表-- 允许编辑报价单
                    if (!MysqlClass.ExistedData("show columns from user like 'sq_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_edit TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许删除报价单
                    if (!MysqlClass.ExistedData("show columns from user like 'sq_delete'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_delete TINYINT NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许打印报价单
                    if (!MysqlClass.ExistedData("show columns from user like 'sq_print'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD sq_print TINYINT NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }


                    //修改voucher_no_start_letter表
                    if (!MysqlClass.ExistedData("show columns from voucher_no_start_letter like 'sq'"))
                    {
                        // The 'BJD' prefix is placed after sale_bill_return, which must already
                        // exist in voucher_no_start_letter.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no_start_letter ADD sq VARCHAR(5) NOT NULL DEFAULT 'BJD' AFTER sale_bill_return") < 0)
                        {
                            return false;
                        }
                    }


                    //创建表sq
                    if (!MysqlClass.ExistedData("show tables like 'sq'"))
                    {
                        // sq uses sqid rather than row_id as its id. The key and the
                        // auto-increment below are applied to sqid.
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS sq (
  sqid int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  entity_id int(11) NOT NULL DEFAULT '0',
  customer_id int(30) NOT NULL,
  customer_address_id int(11) DEFAULT NULL,
  delivery_type_id TINYINT NOT NULL DEFAULT '-1',
  included_tax TINYINT NOT NULL DEFAULT '0',
  tax_rate TINYINT UNSIGNED NOT NULL DEFAULT '0',
  invoice_type TINYINT NOT NULL DEFAULT '-1',
  sales_id int(11) DEFAULT NULL COMMENT '销售员id',
  voucher_no varchar(30) NOT NULL COMMENT '单号',
  voucher_date date NOT NULL COMMENT '单据日期',
  description varchar(100) DEFAULT NULL COMMENT '说明',
  total_qty decimal(16, 6) NOT NULL DEFAULT '0.000000',
  total_amount decimal(16, 6) NOT NULL DEFAULT '0.000000',
  total_amount_after_discount decimal(16, 6) NOT NULL,
  discount_rate_for_whole decimal(10, 2) DEFAULT '100.00',
  status_id int(11) NOT NULL DEFAULT '0',
  created_by int(11) DEFAULT NULL,
  created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP COMMENT '创建日期时间',
  modified_by int(11) DEFAULT NULL,
  modified_datetime datetime DEFAULT NULL,
  approved_by int(11) DEFAULT NULL,
  approved_datetime datetime DEFAULT NULL
) ENGINE = InnoDB DEFAULT CHARSET = utf8 COMMENT = '报价单'
") < 0)
                        {
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq ADD PRIMARY KEY(sqid)") < 0)
                        {
                            // The primary key on sqid must exist before the MODIFY makes sqid
                            // auto-increment.
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq MODIFY sqid int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            return false;
                        }
                    }

                    //创建表sq-detail
                    if (!MysqlClass.ExistedData("show tables like 'sq_detail'"))
                    {
                        // sq_detail refers to its quotation through sqid. The CREATE declares no
                        // foreign key to sq.
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS sq_detail (
  row_id int(11) NOT NULL,
  sqid int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  goods_id int(30) NOT NULL,
  unit_id int(11) NOT NULL COMMENT '单位',
  qty decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '数量',
  unit_price decimal(16, 6) NOT NULL COMMENT '原价',
  discount_rate decimal(10, 2) NOT NULL COMMENT '折扣',
  price_after_discount decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '销售单价',
  amount decimal(16, 6) NOT NULL COMMENT '金额',
  remark varchar(200) DEFAULT NULL,
  height decimal(16, 6) DEFAULT NULL,
  width decimal(16, 6) DEFAULT NULL,
  length decimal(16, 6) DEFAULT NULL
) ENGINE = InnoDB DEFAULT CHARSET = utf8 COMMENT = '报价单详情'
") < 0)
                        {
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq_detail ADD PRIMARY KEY(row_id)") < 0)
                        {
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq_detail MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            return false;
                        }
                    }

                    //创建表invoice_type
                    if (!MysqlClass.ExistedData("show tables like 'invoice_type'"))
                    {
                        // The id column here is a plain int with no auto-increment, so the ids
                        // come from the explicit seed rows below.
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS invoice_type(
  owner_id int(11) NOT NULL DEFAULT '-1',
  id int(11) NOT NULL,
  note varchar(30) NOT NULL
) ENGINE = InnoDB AUTO_INCREMENT = 4 DEFAULT CHARSET = utf8 
") < 0)
                        {
                            return false;
                        }


                        //添加数据
                        //id 0：不指定 1：普通发票 2：专用发票
                        if (MysqlClass.ExecuteSQL("INSERT INTO invoice_type (owner_id, id, note) VALUES" +
                            "(-1, 1, '普通发票')" + "," +
                            "(-1, 2, '专用发票')" + ""
                            ) < 0)
                        {
                            // The seed rows are inserted before the primary key on id is added.
                            // Ids 1 and 2 are distinct, so that ALTER can succeed. No row with id
                            // 0 is inserted.
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE invoice_type ADD PRIMARY KEY(id)") < 0)
                        {
                            // The seed rows go in only in the pass that creates the table, because
                            // the whole block is skipped when invoice_type already exists.
                            return false;
                        }


                    }

                    //创建表delivery_type
                    if (!MysqlClass.ExistedData("show tables like 'delivery_type'"))
                    {
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS delivery_type(
  owner_id int(11) NOT NULL DEFAULT '-1',
  id int(11) NOT NULL,
  note varchar(30) NOT NULL
) ENGINE = InnoDB AUTO_INCREMENT = 4 DEFAULT CHARSET = utf8 
") < 0)
                        {
                            // delivery_type is built the same way as invoice_type: create, seed,
                            // then add the key.
                            return false;
                        }


                        //添加数据
                        //发货方式 这里设：0：不指定 1：发货 2：送货 3：提货
                        if (MysqlClass.ExecuteSQL("INSERT INTO delivery_type (owner_id, id, note) VALUES" +
                            "(-1, 1, '发货')" + "," +
                            "(-1, 2, '送货')" + "," +
                            "(-1, 3, '提货')" + ""
                            ) < 0)
                        {
                            // Seeds ids 1, 2 and 3. The sq table created above defaults
                            // delivery_type_id to -1.
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE delivery_type ADD PRIMARY KEY(id)") < 0)
                        {
                            return false;
                        }
                    }


                    //创建表sq_status
                    if (!MysqlClass.ExistedData("show tables like 'sq_status'"))
                    {
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS sq_status (
  owner_id int(11) NOT NULL DEFAULT '-1',
  status_id int(11) NOT NULL,
  status_name varchar(30) NOT NULL,
  Color varchar(10) NOT NULL
) ENGINE = InnoDB AUTO_INCREMENT = 3 DEFAULT CHARSET = utf8 
") < 0)
                        {
                            // sq_status stores a color name next to each status name.
                            return false;
                        }


                        //添加数据
                        //status_id 0：报价中 1：已成交 10：已取消
                        if (MysqlClass.ExecuteSQL("INSERT INTO sq_status (owner_id, status_id, status_name, Color) VALUES" +
                            "  (-1, 0, '报价中', 'Black')" +
                            ", (-1, 1, '已成交', 'Green')" +
                            ", (-1, 10, '已取消', 'Red')" + ""
                            ) < 0)
                        {
                            // The status ids are 0, 1 and 10, which are not consecutive. The
                            // primary key added next accepts them because they are distinct.
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sq_status ADD PRIMARY KEY(status_id)") < 0)
                        {
                            return false;
                        }
                    }

                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=11 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 11 after all five tables and the rights exist.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 12: adds barcode and goods-location switches to sys_para, adds created_datetime to
        /// goods, and creates po_detail_merge with its key and auto-increment row_id.
        /// </summary>
        static bool UpdateV12(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 12 or higher.
                if (intVersionNo < 12)
                {
                    //////////////////////////开始//////////////////////////////////


                    //修改sys_para表--新增enabled_barcode字段
                    if (!MysqlClass.ExistedData("show columns from sys_para like 'enabled_barcode'"))
                    {
                        // Both switches are int columns that default to 0 in existing sys_para
                        // rows.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sys_para ADD enabled_barcode int NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改sys_para表--新增enabled_goods_location字段
                    if (!MysqlClass.ExistedData("show columns from sys_para like 'enabled_goods_location'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE sys_para ADD enabled_goods_location int NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改goods表--新增created_datetime字段
                    if (!MysqlClass.ExistedData("show columns from goods like 'created_datetime'"))
                    {
                        // Step 13 redefines this column as a nullable TIMESTAMP, so step 13 must
                        // run after this one.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE goods ADD created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        {
                            return false;
                        }
                    }


                    //创建表po_detail_merge
                    if (!MysqlClass.ExistedData("show tables like 'po_detail_merge'"))
                    {
                        //sql语句是指创建表po_detail_merge       
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS po_detail_merge (
  row_id int(11) NOT NULL,
  poid int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  warehouse_id int(11) NOT NULL,
  goods_id int(30) NOT NULL,
  unit_id int(11) NOT NULL COMMENT '单位',
  qty decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '订单数量',
  rec_qty decimal(16, 6) NOT NULL DEFAULT '0.000000' COMMENT '收货数量',
  unit_price decimal(16, 6) NOT NULL COMMENT '单价',
  amount decimal(16, 6) NOT NULL COMMENT '金额',
  remark varchar(200) DEFAULT NULL,
  height decimal(16, 6) DEFAULT NULL,
  width decimal(16, 6) DEFAULT NULL,
  length decimal(16, 6) DEFAULT NULL
  
) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 
") < 0)
                        {
                            // po_detail_merge carries warehouse_id and a rec_qty column beside
                            // qty.
                            return false;
                        }

                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail_merge ADD PRIMARY KEY(row_id)") < 0)
                        {
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE po_detail_merge MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            // The auto-increment is applied after the primary key, as for the
                            // other tables.
                            return false;
                        }
                    }



                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=12 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 12.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 13: redefines created_datetime on many tables, plus log_login.login_datetime and
        /// owner.trial_begin_date, as TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP. Only
        /// user.created_datetime gets an existence check, so every other listed table and column
        /// must exist before this step runs.
        /// </summary>
        static bool UpdateV13(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 13 or higher.
                if (intVersionNo < 13)
                {
                    //////////////////////////开始//////////////////////////////////

                    if (MysqlClass.ExecuteSQL("ALTER TABLE customer_exclusive_price CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        // The statements run in a fixed sequence and stop at the first failure.
                        // Tables earlier in the list stay converted.
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL("ALTER TABLE customer_supplier CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL("ALTER TABLE expense CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE goods CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }

                    // goods_transfer comes from step 2, which is why step 13 must follow step 2.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE goods_transfer CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }

                    if (MysqlClass.ExecuteSQL("ALTER TABLE income CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    // The internal_stockin and internal_stockout tables come from step 6.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockin CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE internal_stockout CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE log_login CHANGE login_datetime login_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE money_io CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }



                    // This overrides the DATE NOT NULL definition that step 5 gave
                    // owner.trial_begin_date.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE owner CHANGE trial_begin_date trial_begin_date TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }



                    if (MysqlClass.ExecuteSQL("ALTER TABLE payment_bill CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE pi CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE po CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE receipt CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE sb CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE so CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    // sq comes from step 11.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE sq CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    // stock_count comes from step 2.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_count CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    if (MysqlClass.ExecuteSQL("ALTER TABLE stock_io CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }








                    // user is the only table here handled both ways: the column is added when it
                    // is missing and redefined when it is present, so both branches leave the same
                    // definition.
                    if (!MysqlClass.ExistedData("show columns from user like 'created_datetime'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                        {
                            return false;
                        }
                    }




                    // voucher_no.created_datetime is converted without a check, like the other
                    // tables.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE voucher_no CHANGE created_datetime created_datetime TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP") < 0)
                    {
                        return false;
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=13 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 13 only after every conversion above has succeeded.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message);
            }

            // Returns false after any failed conversion or caught exception.
            return blnProcReturn;
        }

        /// <summary>
        /// Step 14: adds view, edit, delete and export flags for ep to user as int columns.
        /// </summary>
        static bool UpdateV14(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 14 or higher.
                if (intVersionNo < 14)
                {
                    //////////////////////////开始//////////////////////////////////
                    //修改user表--允许浏览账户资金表
                    if (!MysqlClass.ExistedData("show columns from user like 'ep_view'"))
                    {
                        // View defaults to 1. Edit, delete and export default to 0.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_view int NOT NULL DEFAULT '1' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许编辑账户资金表
                    if (!MysqlClass.ExistedData("show columns from user like 'ep_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_edit int NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--允许删除账户资金表
                    if (!MysqlClass.ExistedData("show columns from user like 'ep_delete'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_delete int NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }


                    //修改user表--允许导出账户资金表
                    if (!MysqlClass.ExistedData("show columns from user like 'ep_export'"))
                    {
                        // ep_export is appended last. Step 17 positions its first new column after
                        // it, so this column must exist before step 17 runs.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE user ADD ep_export int NOT NULL DEFAULT '0' ") < 0)
                        {
                            return false;
                        }
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=14,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 14.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 16: adds rows_of_show to rows_each_page with a backfill and a 500 row, adds
        /// subtotal, other_fees and tax to sq, and turns sq.tax_rate into an unsigned
        /// DECIMAL(10,2).
        /// </summary>
        static bool UpdateV16(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Also runs for a stored version of 14 or 15, because there is no step 15.
                if (intVersionNo < 16)
                {
                    //////////////////////////开始//////////////////////////////////

                    if (!MysqlClass.ExistedData("show columns from rows_each_page like 'rows_of_show'"))
                    {
                        // The column is added with a default of 20. The update below replaces that
                        // value in every existing row.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `rows_each_page` ADD `rows_of_show` INT UNSIGNED NULL DEFAULT '20' ") < 0)
                        {
                            return false;
                        }

                        // Copies each row's rows value into rows_of_show, so an existing row with
                        // rows = 50 ends with rows_of_show = 50.
                        if (MysqlClass.ExecuteSQL("update `rows_each_page` set `rows_of_show` =  `rows`;") < 0)
                        {
                            return false;
                        }

                        // The 500 row is inserted only when no row already has rows_of_show = 500,
                        // so a re-run or an existing 500 entry does not create a duplicate.
                        if (!MysqlClass.ExistedData("select rows_of_show from rows_each_page where rows_of_show=500"))
                        {
                            // The inserted row has owner -1 and 500 in both rows and rows_of_show.
                            // Its id is passed as NULL.
                            if (MysqlClass.ExecuteSQL("INSERT INTO `rows_each_page` (`owner_id`, `id`, `rows`, `rows_of_show`) VALUES('-1', NULL, '500', '500')") < 0)
                            {
                                return false;
                            }
                        }
                    }


                    if (!MysqlClass.ExistedData("show columns from sq like 'subtotal'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` ADD `subtotal` DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER `total_qty` ") < 0)
                        {
                            return false;
                        }

                        // The backfill runs only in the pass that added subtotal. Each existing
                        // quotation gets a subtotal equal to its total_amount, so a total of 120.5
                        // gives a subtotal of 120.5.
                        if (MysqlClass.ExecuteSQL("UPDATE `sq` set `subtotal`=`total_amount`") < 0)
                        {
                            return false;
                        }
                    }

                    if (!MysqlClass.ExistedData("show columns from sq like 'other_fees'"))
                    {
                        // other_fees sits after subtotal, so it depends on the column added just
                        // above.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` ADD `other_fees` DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER `subtotal` ") < 0)
                        {
                            return false;
                        }

                    }
                    if (!MysqlClass.ExistedData("show columns from sq like 'tax'"))
                    {
                        // The new tax column is placed after tax_rate and defaults to 0 in
                        // existing rows.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` ADD `tax` DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER `tax_rate` ") < 0)
                        {
                            return false;
                        }
                    }

                    // This CHANGE runs unconditionally. It widens tax_rate from the TINYINT
                    // UNSIGNED of step 11 to DECIMAL(10,2) UNSIGNED, so a stored rate of 13
                    // becomes 13.00.
                    if (MysqlClass.ExecuteSQL("ALTER TABLE `sq` CHANGE `tax_rate` `tax_rate` DECIMAL(10, 2) UNSIGNED NOT NULL DEFAULT '0'") < 0)
                    {
                        return false;
                    }


                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=16,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 16.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 17: adds sa view, add, edit and delete flags to user as a chain of columns
        /// following ep_export.
        /// </summary>
        static bool UpdateV17(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 17 or higher.
                if (intVersionNo < 17)
                {
                    //////////////////////////开始//////////////////////////////////
                    //修改user表--新增sa_view字段
                    if (!MysqlClass.ExistedData("show columns from user like 'sa_view'"))
                    {
                        // sa_view defaults to 1. Its position requires ep_export from step 14.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_view` TINYINT(4) NOT NULL DEFAULT '1' AFTER `ep_export` ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--新增sa_add字段  DEFAULT '0'
                    if (!MysqlClass.ExistedData("show columns from user like 'sa_add'"))
                    {
                        // Each following flag is placed after the one before it, giving sa_view,
                        // sa_add, sa_edit, sa_delete. Add, edit and delete default to 0.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_add` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_view` ") < 0)
                        {
                            return false;
                        }
                    }

                    //修改user表--新增sa_edit字段  DEFAULT '0'
                    if (!MysqlClass.ExistedData("show columns from user like 'sa_edit'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_edit` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_add` ") < 0)
                        {
                            return false;
                        }
                    }


                    //修改user表--新增sa_delete字段 DEFAULT '0'
                    if (!MysqlClass.ExistedData("show columns from user like 'sa_delete'"))
                    {
                        if (MysqlClass.ExecuteSQL("ALTER TABLE `user` ADD `sa_delete` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_edit` ") < 0)
                        {
                            return false;
                        }
                    }

                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=17,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 17.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 18: adds a temp_blob column to goods_pic and left-pads short numeric goods codes
        /// with zeros to five characters.
        /// </summary>
        static bool UpdateV18(int intVersionNo)
        {
            bool blnProcReturn = false;

            try
            {
                // Skipped for starting versions of 18 or higher.
                if (intVersionNo < 18)
                {
                    //////////////////////////开始//////////////////////////////////
                    //修改goods_pic表--新增temp_blob字段
                    if (!MysqlClass.ExistedData("show columns from goods_pic like 'temp_blob'"))
                    {
                        // The position after big_pic requires that column to exist in goods_pic.
                        if (MysqlClass.ExecuteSQL(@"ALTER TABLE goods_pic 
ADD temp_blob MEDIUMBLOB NULL DEFAULT NULL AFTER big_pic; ") < 0)
                        {
                            return false;
                        }
                    }


                    //将纯数字的商品编码变为5位长度
                    if (MysqlClass.ExecuteSQL(@"update goods set goods_code=LPAD(goods_code, 5, 0) where LENGTH(goods_code)<5 and (goods_code REGEXP '[^0-9.]') = 0") < 0)
                    {
                        // The update just above runs unconditionally. It touches only codes
                        // shorter than 5 whose characters are all digits or dots. Examples: '42'
                        // becomes '00042' and '12.5' becomes '012.5', while 'A1' and '123456' are
                        // left unchanged.
                        return false;
                    }




                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=18,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 18.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                // Failure path.
                MessageBox.Show(_e.Message);
            }

            return blnProcReturn;
        }

        /// <summary>
        /// Step 19: creates max_cs_code, widens customer_supplier_addr.remark to VARCHAR(100), and
        /// adds cs_code to customer_supplier. When that column is new, it numbers customers and
        /// suppliers separately in name order.
        /// </summary>
        static bool UpdateV19(int intVersionNo)
        {
            bool blnProcReturn = false;
            // strRowID holds the current row's id as text. strThis_cs_code holds the code written
            // to that row.
            string strRowID, strThis_cs_code;
            // Counts customers in name order. The value after the loop equals the number of
            // customers numbered.
            int intMax_cs_code_of_customer = 0;
            // Counts suppliers separately, so both series start at 1.
            int intMax_cs_code_of_supplier = 0;
            // Reused for the customer query and then the supplier query.
            DataTable oDataTable = null;
            try
            {
                // Skipped for starting versions of 19 or higher.
                if (intVersionNo < 19)
                {
                    //////////////////////////开始//////////////////////////////////
                    //创建表max_cs_code
                    if (!MysqlClass.ExistedData("show tables like 'max_cs_code'"))
                    {
                        // The table is created empty. No rows are inserted into it in this step.
                        if (MysqlClass.ExecuteSQL(@"CREATE TABLE IF NOT EXISTS max_cs_code (
  row_id int(11) NOT NULL,
  owner_id int(11) NOT NULL,
  customer_max_number int(11) NOT NULL DEFAULT '0',
  supplier_max_number int(11) NOT NULL DEFAULT '0'
) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 
") < 0)
                        {
                            return false;
                        }
                        //添加主键 
                        if (MysqlClass.ExecuteSQL("ALTER TABLE max_cs_code ADD PRIMARY KEY(row_id)") < 0)
                        {
                            return false;
                        }

                        //设置auto_increment  
                        if (MysqlClass.ExecuteSQL("ALTER TABLE max_cs_code MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1") < 0)
                        {
                            // The auto-increment is applied after the primary key, as in the other
                            // table creations.
                            return false;
                        }
                    }


                    //修改表customer_supplier_addr--修改remark长度100（客户收货地址备注大一些）
                    if (MysqlClass.ExecuteSQL("ALTER TABLE customer_supplier_addr CHANGE remark remark VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL") < 0)
                    {
                        // This CHANGE runs unconditionally, so customer_supplier_addr.remark must
                        // exist.
                        return false;
                    }



                    //修改客户供应商cs_code
                    if (!MysqlClass.ExistedData("show columns from customer_supplier like 'cs_code'"))
                    {
                        // The numbering below lives inside this check, so codes are assigned only
                        // in the pass that adds cs_code. Existing codes are never renumbered.
                        if (MysqlClass.ExecuteSQL("ALTER TABLE customer_supplier ADD cs_code VARCHAR(30) NULL DEFAULT NULL AFTER cs_name ") < 0)
                        {
                            return false;
                        }



                        //cs_code 三个分类： 1客户 2供应商 3客户和供应商
                        //客户和供应商分开编号，编号根据名字的顺序为001开始往后的自动编号


                        //取出客户
                        oDataTable = MysqlClass.GetDataTable("select row_id  from customer_supplier where is_reserved=0 and (type=" + gConst.TYPE_CUSTOMER.ToString() + " or type=" + gConst.TYPE_CUSTOMER_AND_SUPPLIER.ToString() + ") order by cs_name asc ");
                        // The customer query includes both the customer type and the combined type
                        // and excludes reserved rows. A combined row therefore gets a code from
                        // the customer series only.
                        intMax_cs_code_of_customer = 0;
                        // The loop runs zero times for an empty result, which leaves every cs_code
                        // NULL.
                        for (int iii = 0; iii < oDataTable.Rows.Count; iii++)
                        {
                            intMax_cs_code_of_customer++;
                            strRowID = oDataTable.Rows[iii]["row_id"].ToString();

                            // Values up to 999 are padded to three digits. For example, 1 becomes
                            // '001', 42 becomes '042' and 999 becomes '999'.
                            if (intMax_cs_code_of_customer <= 999)
                            {
                                strThis_cs_code = intMax_cs_code_of_customer.ToString("000");
                            }
                            else
                            {
                                // From 1000 on, the plain number is used, so the 1000th customer
                                // gets '1000'.
                                strThis_cs_code = intMax_cs_code_of_customer.ToString();
                            }

                            // Each row is updated by its own statement. A failure stops the loop
                            // and leaves earlier rows already coded.
                            if (MysqlClass.ExecuteSQL("update customer_supplier set  cs_code=" + gFun.SngQuote(strThis_cs_code) + " where row_id=" + strRowID) < 0)
                            {
                                return false;
                            }
                        }


                        //取出供应商
                        oDataTable = MysqlClass.GetDataTable("select row_id  from customer_supplier where type=" + gConst.TYPE_SUPPLIER.ToString() + " order by cs_name asc ");
                        // The supplier query selects only the supplier type and has no is_reserved
                        // condition.
                        intMax_cs_code_of_supplier = 0;
                        for (int iii = 0; iii < oDataTable.Rows.Count; iii++)
                        {
                            intMax_cs_code_of_supplier++;
                            strRowID = oDataTable.Rows[iii]["row_id"].ToString();

                            // Same three-digit padding as for customers, so the first supplier
                            // also gets '001'.
                            if (intMax_cs_code_of_supplier <= 999)
                            {
                                strThis_cs_code = intMax_cs_code_of_supplier.ToString("000");
                            }
                            else
                            {
                                strThis_cs_code = intMax_cs_code_of_supplier.ToString();
                            }

                            // Suppliers and customers can share the same code text because the two
                            // series are counted separately.
                            if (MysqlClass.ExecuteSQL("update customer_supplier set  cs_code=" + gFun.SngQuote(strThis_cs_code) + " where row_id=" + strRowID) < 0)
                            {
                                return false;
                            }
                        }
                    }







                    //可以全部没跑出错误时，更新版本号
                    if (MysqlClass.ExecuteSQL("update db_version set version_no=19,modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now)) + " where owner_id=-1") < 0)
                    {
                        // Records version 19 after the table, the remark change and any numbering
                        // have succeeded.
                        return false;
                    }

                    //////////////////////////结束//////////////////////////////////
                }


                // Success result.
                blnProcReturn = true;
            }
            catch (Exception _e)
            {
                MessageBox.Show(_e.Message);
            }

            // Returns false after a failed statement or a caught exception.
            return blnProcReturn;
        }


    }
}
