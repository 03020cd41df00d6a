using System.Collections.Generic;
using System.ComponentModel;
using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The opening-stock lines of GoodsEdit's grid: the editor saves each line's quantity, cost and
    /// amount, and goods.initial_unit_cost as total amount / total quantity.
    /// </summary>
    public class OpeningStockTests
    {
        [Fact]
        public void OpeningStockLineWorksOutAmountAndTellsTheGrid()
        {
            InitialClass oLine = new InitialClass { InitialQty = "0", UnitCost = "0", Amount = "0" };
            List<string> lstChanged = new List<string>();
            INotifyPropertyChanged oNotify = oLine as INotifyPropertyChanged;
            Assert.NotNull(oNotify);
            oNotify.PropertyChanged += (s, e) => lstChanged.Add(e.PropertyName);

            // 4 at 3 entered in the grid, Amount left alone.
            oLine.InitialQty = "4";
            oLine.UnitCost = "3";
            Assert.Equal(12m, decimal.Parse(oLine.Amount));
            Assert.Contains("InitialQty", lstChanged);
            Assert.Contains("UnitCost", lstChanged);
            Assert.Contains("Amount", lstChanged);

            // Cleared after a save: the grid shows the zeros the next goods is saved with.
            lstChanged.Clear();
            oLine.InitialQty = "0";
            Assert.Equal(0m, decimal.Parse(oLine.Amount));
            Assert.Contains("Amount", lstChanged);
        }
    }
}
