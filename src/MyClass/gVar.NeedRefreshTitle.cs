namespace seltalor.MyClass
{
    partial class gVar
    {
        /// <summary>
        /// Set by the language window when the language changed, so MainWindow rebuilds its title.
        /// </summary>
        public static bool NeedRefreshTitle_MainPage = false;
    }
}
