namespace seltalor.MyClass
{
    partial class gVar
    {
        /// <summary>
        /// Unit picked for a goods row (intIsUsingSU): 0 the big unit, 1 the small unit.
        /// </summary>
        public enum IsUsingSU { BigUnit = 0, SmallUnit = 1 }
    }
}
