/*
 * Plain settable data holder with three integer keys, a maximum number, a user ID and a flag.
 */
namespace seltalor.MyClass
{
    class DocNoClass
    {
        public int DocTypeID { get; set; }
        public int OwnerID { get; set; }
        public int Year { get; set; }

        public int MaxNo { get; set; }

        public int UserID { get; set; }
        public bool IsNew { get; set; }
    }
}
