/*
 * Writes stock count lines into DocDetail, for one material or a batch. The single-material
 * overload binds all values on one command, deletes the material's existing line if asked, then
 * inserts a line whose unit id and unit size are copied from the UnitLarge row. The array overload
 * walks parallel arrays and calls it for each index. It stops at the first failure, leaving msg as
 * that call set it.
 */
using System;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
    /// <summary>
    /// Writes the lines of stock documents.
    /// </summary>
    public static class POSInventoryPOROModule
    {
        /// <summary>
        /// Writes the material's stock count line: ProductAmount the counted amount, ProductDiscount the system's,
        /// both in the count unit unitLargeId.
        /// </summary>
        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int shopId, int materialId,
            decimal currAmount, decimal countAmount, int unitLargeId, bool replaceLine, ref string msg)
        {
            try
            {
                // One command serves both the delete and the insert, so both use the same bound
                // parameters.
                MySqlCommand cmd = new MySqlCommand("", conn);
                cmd.Parameters.AddWithValue("@documentId", documentId);
                cmd.Parameters.AddWithValue("@shopId", shopId);
                cmd.Parameters.AddWithValue("@materialId", materialId);
                cmd.Parameters.AddWithValue("@currAmount", currAmount);
                cmd.Parameters.AddWithValue("@countAmount", countAmount);
                cmd.Parameters.AddWithValue("@unitLargeId", unitLargeId);
                // Without replaceLine, a material already on the document gets a further line.
                if (replaceLine)
                {
                    cmd.CommandText = "DELETE FROM DocDetail WHERE DocumentID=@documentId AND ShopID=@shopId AND ProductID=@materialId";
                    cmd.ExecuteNonQuery();
                }
                // The SELECT copies UnitSmallAmount from UnitLarge, so when no row has the unit
                // id, no line is inserted.
                cmd.CommandText = "INSERT INTO DocDetail (DocumentID, ShopID, ProductID, ProductAmount, ProductDiscount, UnitID, UnitSmallAmount)" +
                                  " SELECT @documentId, @shopId, @materialId, @countAmount, @currAmount, UnitLargeID, UnitSmallAmount" +
                                  " FROM UnitLarge WHERE UnitLargeID=@unitLargeId";
                // Zero rows means the unit was not found; with replaceLine set, the old line has
                // already been deleted at this point.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = "Unit " + unitLargeId + " of material " + materialId + " not found";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any database error is returned as text in msg instead of being thrown.
                msg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Writes the stock count line of each material; ids of 0 are skipped.
        /// </summary>
        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int shopId, int[] materialIds,
            decimal[] currAmounts, decimal[] countAmounts, int[] unitLargeIds, bool replaceLine, ref string msg)
        {
            // The arrays are read by the same index, so each must be at least as long as
            // materialIds.
            for (int i = 0; i < materialIds.Length; i++)
            {
                // An id of 0 skips that index. Lines written before a failing index stay in place.
                if (materialIds[i] != 0 && !StockCount_AddDocDetail(dbUtil, conn, documentId, shopId, materialIds[i],
                        currAmounts[i], countAmounts[i], unitLargeIds[i], replaceLine, ref msg))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
