/*
 * Loads the culture and display formats of one language from the Language table into a FormatClass
 * that the caller supplies.
 */
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    /// <summary>
    /// Shared functions of the POS pages.
    /// </summary>
    public class UtilityFunction
    {
        /// <summary>
        /// Fills the formats of a language from the Language table.
        /// </summary>
        public void FormatParam(ref FormatClass formatClass, int langId, MySqlConnection conn)
        {
            MySqlCommand cmd = new MySqlCommand("SELECT CultureString, FullDateFormat, FullDateTimeFormat, MaterialQtyFormat " +
                                                " FROM Language WHERE LangID=@langId", conn);
            cmd.Parameters.AddWithValue("@langId", langId);
            MySqlDataReader reader = cmd.ExecuteReader();
            // Only the first row is read. When no row has langId, the FormatClass keeps the values
            // it had before.
            if (reader.Read())
            {
                formatClass.CultureString = reader.GetString("CultureString");
                formatClass.FullDateFormat = reader.GetString("FullDateFormat");
                formatClass.FullDateTimeFormat = reader.GetString("FullDateTimeFormat");
                formatClass.MaterialQtyFormat = reader.GetString("MaterialQtyFormat");
            }
            reader.Close();
        }
    }
}
