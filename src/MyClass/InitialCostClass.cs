/*
 * Plain decimal holder for a quantity, a unit cost and an amount; Amount is not derived here.
 */
namespace seltalor.MyClass
{
    public class InitialCostClass
    {


        public decimal Qty { get; set; }

        public decimal UnitCost { get; set; }

        public decimal Amount { get; set; }
    }
}
