/*
 * Creates a stock carried forward document from a shop's monthly stock count. It finds the month's
 * count through StockCountMonthly, inserts a header that points back to it, and copies the count's
 * lines into the new document. It then reads the new lines back into the caller's table. All three
 * statements run in this order on the one open connection, because the copy needs the new header's
 * id and the read-back needs the copied lines.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using InventoryStockCount;
using POSMySQL.POSControl;

namespace InventoryClass.pRoMiSeInventory
{
    /// <summary>
    /// Inventory operations of pRoMiSe POS.
    /// </summary>
    public class InvClass
    {
        /// <summary>
        /// Carries the shop's pending count of the month forward: writes an approved stock carried forward
        /// document (type 10) dated the first day of the next month, whose lines hold each material's
        /// counted amount, else the system's. Its lines are put in dtDetail too.
        /// </summary>
        public bool MonthlyStock(ref string msg, ref DataTable dtDetail, int option1, int shopId, int month, int year, bool option2,
            string option3, int refShopId, int staffId, string remark, MySqlConnection conn)
        {
            // The count is looked up by shop and the first day of the requested month.
            StockCountMonthly stockCount = new StockCountMonthly(shopId, new DateTime(year, month, 1));
            stockCount.CheckMonthlyDocIsApprove(new CDBUtil(), conn);
            // A DocumentId still at 0 after the check means no count was found for the month, so
            // nothing is written and msg gives the reason.
            if (stockCount.DocumentId == 0)
            {
                msg = "No pending stock count of shop " + shopId + " in " + month + "/" + year;
                return false;
            }

            // AddMonths(1) also moves the year forward, so month 12 gives month 1 of year + 1; the
            // header's year and month columns are taken from this date, not from the count's.
            DateTime transferDate = new DateTime(year, month, 1).AddMonths(1);
            // Status 2, with the same staff as input, update and approve, stores the document as
            // already approved; DocumentIDRef links it back to the count.
            MySqlCommand cmd = new MySqlCommand("INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentDate," +
                                                " DocumentStatus, DocumentIDRef, DocIDRefShopID, InputBy, UpdateBy, ApproveBy," +
                                                " InsertDate, UpdateDate, ApproveDate, Remark)" +
                                                " VALUES (@shopId, 10, @year, @month, @documentDate, 2, @refDocId, @refShopId," +
                                                " @staffId, @staffId, @staffId, NOW(), NOW(), NOW(), @remark)", conn);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.Parameters.AddWithValue("@year", transferDate.Year);
            cmd.Parameters.AddWithValue("@month", transferDate.Month);
            cmd.Parameters.AddWithValue("@documentDate", transferDate);
            cmd.Parameters.AddWithValue("@refDocId", stockCount.DocumentId);
            cmd.Parameters.AddWithValue("@refShopId", refShopId);
            cmd.Parameters.AddWithValue("@staffId", staffId);
            // A null remark is stored as an empty string.
            cmd.Parameters.AddWithValue("@remark", remark ?? "");
            cmd.ExecuteNonQuery();
            // The auto-increment id of the header just inserted; the line copy below needs it.
            long transferId = cmd.LastInsertedId;

            // A count line keeps the counted amount in ProductAmount (-1 when not counted) and the
            // system's amount in ProductDiscount. The IF keeps any count of 0 or more and
            // otherwise takes the system's amount, so a line of -1 and 12.5 is carried as 12.5.
            // The new line's ProductDiscount is 0.
            cmd = new MySqlCommand("INSERT INTO DocDetail (DocumentID, ShopID, ProductID, ProductAmount, ProductDiscount, UnitID, UnitSmallAmount)" +
                                   " SELECT @transferId, ShopID, ProductID, IF(ProductAmount >= 0, ProductAmount, ProductDiscount), 0," +
                                   " UnitID, UnitSmallAmount FROM DocDetail WHERE DocumentID=@countId AND ShopID=@shopId", conn);
            cmd.Parameters.AddWithValue("@transferId", transferId);
            cmd.Parameters.AddWithValue("@countId", stockCount.DocumentId);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.ExecuteNonQuery();

            MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT * FROM DocDetail WHERE DocumentID=@transferId", conn);
            adapter.SelectCommand.Parameters.AddWithValue("@transferId", transferId);
            // Fill adds the new lines to whatever dtDetail already holds.
            adapter.Fill(dtDetail);
            return true;
        }
    }
}
