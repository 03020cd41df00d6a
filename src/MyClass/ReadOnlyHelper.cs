/*
 * Switches each listed control type under a parent between editable and read-only by recursion.
 * SetReadOnlyMode visits each logical and each visual child, applies ApplyReadOnly to it, and then
 * descends into it. TextBox and DataGrid get IsReadOnly, so their text can still be selected,
 * while the other listed controls are disabled outright. Nodes present in both trees are visited
 * more than once, which only repeats the same assignment.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace seltalor.MyClass
{
    public static class ReadOnlyHelper
    {
        public static void SetReadOnlyMode(DependencyObject parent, bool isReadOnly)
        {
            // Also ends the recursion for a null parent.
            if (parent == null) return;

            // 处理逻辑子元素
            foreach (DependencyObject child in GetLogicalChildren(parent))
            {
                ApplyReadOnly(child, isReadOnly);
                SetReadOnlyMode(child, isReadOnly);
            }

            // 处理视觉子元素
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            // Visual children are walked as well because controls created from templates appear
            // only in the visual tree.
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                ApplyReadOnly(child, isReadOnly);
                SetReadOnlyMode(child, isReadOnly);
            }
        }

        private static void ApplyReadOnly(DependencyObject child, bool isReadOnly)
        {
            switch (child)
            {
                case TextBox textBox:
                    textBox.IsReadOnly = isReadOnly;
                    break;
                case ComboBox comboBox:
                    comboBox.IsEnabled = !isReadOnly;
                    break;
                case DatePicker datePicker:
                    datePicker.IsEnabled = !isReadOnly;
                    break;
                case DataGrid datagrid:
                    datagrid.IsReadOnly = isReadOnly;
                    break;
                // CheckBox and RadioButton derive from ToggleButton rather than Button, so they
                // reach their own cases regardless of case order.
                case Button btn:
                    btn.IsEnabled = !isReadOnly;
                    break;
                case CheckBox cb:
                    cb.IsEnabled = !isReadOnly;
                    break;
                case RadioButton rb:
                    rb.IsEnabled = !isReadOnly;
                    break;
            }
        }

        private static IEnumerable<DependencyObject> GetLogicalChildren(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                // LogicalTreeHelper.GetChildren can also return plain content such as strings;
                // only DependencyObjects are passed on.
                if (child is DependencyObject dependencyObject)
                {
                    yield return dependencyObject;
                }
            }
        }
    }
}
