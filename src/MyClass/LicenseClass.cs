namespace seltalor.MyClass
{
    /// <summary>
    /// Licence state of this installation (gVar.gLicense). HttpHelper.VerifyPCNew fills the
    /// activation fields from the licence server's answer; everything else keeps its default
    /// (0 = no, edition 0) until something sets it, so an unverified installation has no licence.
    /// </summary>
    public class LicenseClass
    {
        public int IsActived { get; set; }
        public int IsMultilanguage { get; set; }
        public string CompanyName { get; set; }
        public string ActivatedTime { get; set; }
        public string AfterSalesServiceTime { get; set; }
        public string MachineCode { get; set; }
        public string SN { get; set; }
        /// <summary>1 = free edition, 3 = store professional, 5 = flagship (values the callers test).</summary>
        public int EditionType { get; set; }
        public int IsLocalTrial { get; set; }
        public int OfflineAuth { get; set; }
        public int CanUseInventoryAlert { get; set; }
        public int CanUseMultiProductPic { get; set; }
        public int CanUsePickup { get; set; }
        public int CanUsePurchaseShipping { get; set; }
        public int CanUseSmallChange { get; set; }
        public int CanUseTaxedPrice { get; set; }
    }
}
