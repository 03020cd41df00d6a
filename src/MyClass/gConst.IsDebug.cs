namespace seltalor.MyClass
{
    partial class gConst
    {
        /// <summary>
        /// Debug switch of the start (MainWindow creates the local print template folders only when
        /// it is on). A static field, not a const, as in the old Const class.
        /// </summary>
        public static bool IS_DEBUG = false;
    }
}
