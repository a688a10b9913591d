namespace POSMySQL.POSControl
{
    /// <summary>
    /// Culture and display formats of one language.
    /// </summary>
    public class FormatClass
    {
        public string CultureString { get; set; }
        public string FullDateFormat { get; set; }
        public string FullDateTimeFormat { get; set; }
        public string MaterialQtyFormat { get; set; }
    }
}
