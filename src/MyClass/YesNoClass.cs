/*
 * Builds a two-entry option list for indexes 0 and 1, each with localized text, and publishes it
 * as the application resource "YesNoSource" for binding; an existing collection is emptied and
 * refilled in place.
 */
using System;

namespace seltalor.MyClass {
    public class YesNoClass {
        public string SN { get; set; }
        public string YesNoText { get; set; }
        public string IsFixRows { get; set; }
        public string IsInsertBlankRows { get; set; }
        public int IsAutoFitRowHeight { get; set; }

        public static void LoadToAppResources(bool blnNeedReload = true) {
            //必須跟存放的資源名稱符合
            try {
                int i;
                //判斷若存在就清空，再重新存一次
                YesNoCollection YesNoSource = System.Windows.Application.Current.Resources["YesNoSource"] as YesNoCollection;

                // When reload is off, a present, non-empty list is kept; a missing or empty list
                // is always rebuilt.
                if (blnNeedReload == false && YesNoSource != null && YesNoSource.Count > 0) {
                    return;
                }
                // Refilling the same ObservableCollection lets bound controls see the change.
                if (YesNoSource != null)
                    YesNoSource.Clear();
                else
                    YesNoSource = new YesNoCollection();



                for (i = 0; i <= 1; i++) {
                    YesNoClass vYesNoClass = new YesNoClass();
                    vYesNoClass.SN = i.ToString();
                    if (i == 0) {
                        vYesNoClass.YesNoText = gFun.ReadTextFromLanguage("30323");
                    }
                    else if (i == 1) {
                        vYesNoClass.YesNoText = gFun.ReadTextFromLanguage("30322");
                    }

                    // Every flag repeats the index, so entry 1 has IsFixRows "1" and
                    // IsAutoFitRowHeight 1.
                    vYesNoClass.IsFixRows = i.ToString();
                    vYesNoClass.IsAutoFitRowHeight = i;
                    vYesNoClass.IsInsertBlankRows = i.ToString();
                    YesNoSource.Add(vYesNoClass);
                }

                // This assignment is needed when a new collection was created.
                System.Windows.Application.Current.Resources["YesNoSource"] = YesNoSource;
            }
            catch (Exception ex) {
                // Errors are only shown, never rethrown.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
