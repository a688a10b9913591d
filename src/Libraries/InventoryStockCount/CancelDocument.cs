/*
 * Sets one pending document to cancelled. The constructor stores the document's key and the acting
 * staff, and CancelStockCountDocument uses them in a single UPDATE.
 */
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    /// <summary>
    /// Cancels a pending document: it gets status 99, no longer in force.
    /// </summary>
    public class CancelDocument
    {
        private int documentId;
        private int shopId;
        private int documentTypeId;
        private int staffId;

        public CancelDocument(int documentId, int shopId, int documentTypeId, int staffId)
        {
            this.documentId = documentId;
            this.shopId = shopId;
            this.documentTypeId = documentTypeId;
            this.staffId = staffId;
        }

        /// <summary>
        /// True when the pending count was cancelled.
        /// </summary>
        public bool CancelStockCountDocument(CDBUtil dbUtil, MySqlConnection conn)
        {
            // The DocumentStatus=1 condition limits the change to pending documents, so an
            // approved or already cancelled document is left as it is.
            MySqlCommand cmd = new MySqlCommand("UPDATE Document SET DocumentStatus=99, UpdateBy=@staffId, UpdateDate=NOW()" +
                                                " WHERE DocumentID=@documentId AND ShopID=@shopId" +
                                                " AND DocumentTypeID=@documentTypeId AND DocumentStatus=1", conn);
            cmd.Parameters.AddWithValue("@staffId", staffId);
            cmd.Parameters.AddWithValue("@documentId", documentId);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.Parameters.AddWithValue("@documentTypeId", documentTypeId);
            // The affected row count is the result, so false covers both a key that matches
            // nothing and a document that is not pending.
            return cmd.ExecuteNonQuery() > 0;
        }
    }
}
