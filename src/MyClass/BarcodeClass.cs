/*
 * Public fields describing barcode numbering settings, with no behaviour of their own.
 */
namespace seltalor.MyClass
{
    public class BarcodeClass
    {
        public int prefix_type;
        public int len_of_barcode;
        public string fixed_prefix;
        public int max_number;
    }

}
