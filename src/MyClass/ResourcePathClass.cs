namespace seltalor.MyClass
{
    /// <summary>
    /// Language keys of the texts that XAML binds by name through gVar.gResourcePath and the
    /// MsgToText converter (Settings/CustomerSpecificPrice.xaml). A null key shows no text.
    /// </summary>
    public class ResourcePathClass
    {
        public string SN { get { return "10077"; } }
        public string DeleteBtn { get { return null; } }
        public string OrderGoodsCode { get { return "10008"; } }
        public string OrderGoodsName { get { return "10148"; } }
        public string GSModel { get { return "10014"; } }
        public string GSSpec { get { return "10015"; } }
        public string GSBarcode { get { return "10587"; } }
        public string RetailPrice { get { return "10017"; } }
        public string WholesalesPrice { get { return "10018"; } }
        public string ExclusivePrice { get { return "20418"; } }
        public string PaymentMethod_Unit { get { return "11530"; } }
        public string ConversionRate { get { return "11531"; } }
        public string CustomerPriceImportName { get { return "11547"; } }
        public string IsDoubleUnit { get { return null; } }
    }
}
