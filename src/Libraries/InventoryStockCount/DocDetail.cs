using MySql.Data.MySqlClient;

namespace InventoryStockCount
{
    /// <summary>
    /// Lines of an inventory document.
    /// </summary>
    public class DocDetail
    {
        /// <summary>
        /// Deletes all lines of the document.
        /// </summary>
        public void clearDocDetail(MySqlConnection conn, int documentId, int shopId)
        {
            MySqlCommand cmd = new MySqlCommand("DELETE FROM DocDetail WHERE DocumentID=@documentId AND ShopID=@shopId", conn);
            cmd.Parameters.AddWithValue("@documentId", documentId);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.ExecuteNonQuery();
        }
    }
}
