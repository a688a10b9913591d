using System.Configuration;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    /// <summary>
    /// Database helper of the POS: opens connections to the shop's MySQL database.
    /// </summary>
    public class CDBUtil
    {
        /// <summary>
        /// Opens a connection with the connection string "pos" of Web.config.
        /// </summary>
        public MySqlConnection EstablishConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["pos"].ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
