using MySql.Data.MySqlClient;

namespace InventoryStockCount
{
    /// <summary>
    /// Before an approval, dates the shop's pending documents of a type on the last day of their month.
    /// </summary>
    public class StockCountMonthlyFixChkEnddayBeforeApprove
    {
        public StockCountMonthlyFixChkEnddayBeforeApprove(MySqlConnection conn, int shopId, int documentTypeId)
        {
            MySqlCommand cmd = new MySqlCommand("UPDATE Document SET DocumentDate=LAST_DAY(DocumentDate)" +
                                                " WHERE ShopID=@shopId AND DocumentTypeID=@documentTypeId AND DocumentStatus=1", conn);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.Parameters.AddWithValue("@documentTypeId", documentTypeId);
            cmd.ExecuteNonQuery();
        }
    }
}
