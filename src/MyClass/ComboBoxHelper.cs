/*
 * Fills a WPF ComboBox from a two-column SQL result. Column 0 becomes each item's Tag and column 1
 * its text. A blank row can be put first, and a separator with an embedded add button can be put
 * last. SelectByTag later picks an item by comparing that Tag as a string.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// 商品分类 下拉框 统一 管理类
    /// </summary>
    public static class ComboBoxHelper
    {
        /// <summary>
        /// 加载下拉数据，可附加添加按钮
        /// </summary>
        /// <param name="combo">下拉框</param>
        /// <param name="strSql">查询sql</param>
        /// <param name="blnShowAddButton">是否现在添加按钮</param>
        public static void LoadWithAddButton(ComboBox combo, string strSql,
            bool blnShowAddButton,
            string strButtonText,
            RoutedEventHandler addHandler,
            Style buttonStyle = null,
            bool blnAddEmptyRow = true)
        {
            // Clearing first lets the method be called again to reload, and old items, including a
            // previous add button, are dropped.
            combo.Items.Clear();

            DataTable dt = MysqlClass.GetDataTable(strSql);
            if (dt != null)
            {
                if (blnAddEmptyRow)
                {
                    DataRow emptyRow = dt.NewRow();
                    // The blank row goes at index 0 with every column DBNull, so it becomes an
                    // item with a null Tag and empty text.
                    dt.Rows.InsertAt(emptyRow, 0);
                }

                foreach (DataRow row in dt.Rows)
                {
                    object idObj = row[0];
                    object nameObj = row[1];

                    // DBNull maps to a null Tag and empty Content; e.g. a row (5, "Main") gives
                    // Tag 5 and Content "Main".
                    ComboBoxItem item = new ComboBoxItem
                    {
                        Tag = (idObj == DBNull.Value) ? null as object : idObj,
                        Content = (nameObj == DBNull.Value) ? string.Empty : nameObj.ToString()
                    };
                    combo.Items.Add(item);
                }
            }

            if (blnShowAddButton)
            {
                // 添加分割线
                combo.Items.Add(new Separator { Margin = new Thickness(0, 0, 0, 0) });

                // The button is hosted inside a ComboBoxItem, and its Click is wired to the
                // caller's addHandler.
                Button addButton = new Button
                {
                    Content = strButtonText,
                    Padding = new Thickness(0, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Style = buttonStyle
                };

                addButton.Click += addHandler;
                ComboBoxItem addItem = new ComboBoxItem
                {
                    IsHitTestVisible = true,
                    Focusable = true,
                    Content = addButton
                };
                combo.Items.Add(addItem);
            }

            // Index 0 is the blank row when one was added; with one item or none, SelectedIndex is
            // left unchanged.
            if (combo.Items.Count > 1)
                combo.SelectedIndex = 0;
        }

        /// <summary>
        /// 在ComboBox中根据Tag选中指定项（不刷新整个控件）
        /// </summary>
        /// <param name="combo">ComboBox控件</param>
        /// <param name="tagValue">要匹配的Tag值</param>
        public static void SelectByTag(ComboBox combo, string tagValue)
        {
            if (combo == null || tagValue == null)
                return;

            foreach (var item in combo.Items)
            {
                // Only ComboBoxItems with a non-null Tag are compared, so the separator and the
                // blank row never match. The first match wins, and if none matches the current
                // selection stays as it was.
                if (item is ComboBoxItem comboBoxItem &&
                    comboBoxItem.Tag != null &&
                    tagValue.Equals(comboBoxItem.Tag.ToString()))
                {
                    combo.SelectedItem = comboBoxItem;
                    return; // 找到匹配项，退出循环
                }
            }
        }
    }
}
