/*
 * Plain data holder for a freight line: SN, Name, SAID and a tracking number.
 */
namespace seltalor.MyClass
{
    class FreightClass
    {
        public string SN { get; set; }

        public string Name { get; set; }

        public string SAID { get; set; }   // 运费科目

        public string TrakingNo { get; set; }   // 快递单号
    }
}
