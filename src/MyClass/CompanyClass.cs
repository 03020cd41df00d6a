/*
 * Plain data holder for one company's record: numeric ID, name, code, contact person, address,
 * phone, mobile, fax, email and bank account text, all as settable properties.
 */
namespace seltalor.MyClass
{
    class CompanyClass
    {
        public int CompanyID { get; set; }

        public string CompanyName { get; set; }

        public string CompanyCode { get; set; }

        public string Contact { get; set; }   // 联系人

        public string Address { get; set; }

        public string Tel { get; set; }

        public string Mobile { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string CompanyBankAccount { get; set; }   // 公司银行及账号
    }
}
