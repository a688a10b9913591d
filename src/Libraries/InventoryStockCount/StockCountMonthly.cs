/*
 * Reads and writes a shop's monthly stock count (document type 7) in the Document table, keyed by
 * ShopId and by the year and month of the date given to the constructor. CheckMonthlyDocIsApprove
 * looks up the month's count and records a pending one in DocumentId. SaveCountData calls it
 * first, then finds or inserts the pending header and writes each material's line, so DocumentId
 * is the state these calls share. UpdateStockCount and UpdateApproveByStockDocument change only
 * pending rows, and LatestDocumentDate gives the newest approved date of a type for the count and
 * carry-forward lookups.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    /// <summary>
    /// The monthly stock count document (type 7) of a shop, dated on the last day of its month.
    /// Status: 1 pending, 2 approved, 99 no longer in force.
    /// </summary>
    public class StockCountMonthly
    {
        /// <summary>
        /// Only its Year and Month pick the count in the lookups; the insert in SaveCountData
        /// stores its date part unchanged as DocumentDate.
        /// </summary>
        private DateTime documentDate;

        public int DocumentTypeId { get; set; }
        public int ShopId { get; set; }
        /// <summary>
        /// Zero means no pending count is known yet; SaveCountData inserts a new header in that
        /// case and stores the new id here.
        /// </summary>
        public int DocumentId { get; set; }
        public int DocumentStatus { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Holds the message of the last SaveCountData that returned false: its own text, the
        /// detail call's msg, or the exception's full ToString with stack trace.
        /// </summary>
        public string RefResultText { get; set; }

        public StockCountMonthly(int shopId)
            : this(shopId, DateTime.Today)
        {
        }

        /// <summary>
        /// The count of the month of documentDate.
        /// </summary>
        public StockCountMonthly(int shopId, DateTime documentDate)
        {
            this.documentDate = documentDate;
            ShopId = shopId;
            DocumentTypeId = 7;
            Remark = "";
            RefResultText = "";
        }

        /// <summary>
        /// True when the shop's count of the month is approved; when one is pending
        /// sets DocumentId and DocumentStatus and returns false.
        /// </summary>
        public bool CheckMonthlyDocIsApprove(CDBUtil dbUtil, MySqlConnection conn)
        {
            bool isApprove = false;
            // The IN (1, 2) filter leaves out cancelled counts (status 99), so a month whose only
            // count was cancelled answers false with DocumentId untouched.
            MySqlCommand cmd = new MySqlCommand("SELECT DocumentID, DocumentStatus FROM Document " +
                                                " WHERE ShopID=@shopId AND DocumentTypeID=@documentTypeId" +
                                                " AND DocumentYear=@year AND DocumentMonth=@month" +
                                                " AND DocumentStatus IN (1, 2)", conn);
            cmd.Parameters.AddWithValue("@shopId", ShopId);
            cmd.Parameters.AddWithValue("@documentTypeId", DocumentTypeId);
            cmd.Parameters.AddWithValue("@year", documentDate.Year);
            cmd.Parameters.AddWithValue("@month", documentDate.Month);
            MySqlDataReader reader = cmd.ExecuteReader();
            // Every row is read, so when the month has both an approved and a pending count the
            // result is true and DocumentId still points at the pending one; with several pending
            // rows the last one read wins.
            while (reader.Read())
            {
                if (reader.GetInt32("DocumentStatus") == 2)
                {
                    isApprove = true;
                }
                else
                {
                    // DocumentId is set here but never cleared, so a value left from an earlier
                    // call stays when no pending row is found.
                    DocumentId = reader.GetInt32("DocumentID");
                    DocumentStatus = 1;
                }
            }
            reader.Close();

            return isApprove;
        }

        /// <summary>
        /// The shop's pending documents dated in the month whose type moves stock in.
        /// </summary>
        public List<Document> checkReceiptDocument(MySqlConnection conn, int year, int month, int langId)
        {
            List<Document> docList = new List<Document>();
            // Filters on the year and month of DocumentDate itself, not the DocumentYear and
            // DocumentMonth columns, and on the instance's ShopId; because the WHERE tests
            // t.MovementInStock, a document whose type has no row in language langId is left out.
            MySqlCommand cmd = new MySqlCommand(Document.SelectSql +
                                                " WHERE a.ShopID=@shopId AND a.DocumentStatus=1 AND t.MovementInStock=1" +
                                                " AND YEAR(a.DocumentDate)=@year AND MONTH(a.DocumentDate)=@month" +
                                                " ORDER BY a.DocumentDate", conn);
            cmd.Parameters.AddWithValue("@langId", langId);
            cmd.Parameters.AddWithValue("@shopId", ShopId);
            cmd.Parameters.AddWithValue("@year", year);
            cmd.Parameters.AddWithValue("@month", month);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                Document doc = new Document();
                doc.Fill(reader);
                docList.Add(doc);
            }
            reader.Close();

            return docList;
        }

        /// <summary>
        /// Writes the materials into the month's pending count, adding the count when there is none
        /// and the month's count is not approved yet.
        /// </summary>
        public bool SaveCountData(CDBUtil dbUtil, MySqlConnection conn, int staffId, List<Material> materialList)
        {
            try
            {
                // Refuses only when the month is approved and no pending count exists; when a
                // pending count sits beside an approved one, DocumentId is nonzero and the
                // materials go into the pending count.
                if (CheckMonthlyDocIsApprove(dbUtil, conn) && DocumentId == 0)
                {
                    RefResultText = "The stock count of shop " + ShopId + " in " + documentDate.Month + "/" + documentDate.Year + " is already approved";
                    return false;
                }
                if (DocumentId == 0)
                {
                    MySqlCommand cmd = new MySqlCommand("INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentDate," +
                                                        " DocumentStatus, InputBy, UpdateBy, InsertDate, UpdateDate, Remark)" +
                                                        " VALUES (@shopId, @documentTypeId, @year, @month, @documentDate," +
                                                        " 1, @staffId, @staffId, NOW(), NOW(), @remark)", conn);
                    cmd.Parameters.AddWithValue("@shopId", ShopId);
                    cmd.Parameters.AddWithValue("@documentTypeId", DocumentTypeId);
                    cmd.Parameters.AddWithValue("@year", documentDate.Year);
                    cmd.Parameters.AddWithValue("@month", documentDate.Month);
                    cmd.Parameters.AddWithValue("@documentDate", documentDate.Date);
                    cmd.Parameters.AddWithValue("@staffId", staffId);
                    cmd.Parameters.AddWithValue("@remark", Remark);
                    cmd.ExecuteNonQuery();
                    // LastInsertedId is the auto-increment key MySQL gives the insert; it is
                    // narrowed to int and kept so the detail calls below and later calls use the
                    // new count.
                    DocumentId = (int)cmd.LastInsertedId;
                    DocumentStatus = 1;
                }

                string msg = "";
                foreach (Material material in materialList)
                {
                    // Each material is written with its current and counted amounts and its large
                    // unit; the loop stops at the first call that answers false and passes that
                    // call's msg back in RefResultText.
                    if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, DocumentId, ShopId, material.MaterialId,
                            material.MaterialCurrAmount, material.MaterialAmount, material.MaterialUnitLargeId, true, ref msg))
                    {
                        RefResultText = msg;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                RefResultText = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Saves Remark, UpdateBy and UpdateDate on the shop's pending count.
        /// </summary>
        public bool UpdateStockCount(CDBUtil dbUtil, MySqlConnection conn, int documentId, int shopId, int staffId)
        {
            // The DocumentStatus=1 guard leaves approved and cancelled counts untouched; Remark
            // comes from the property, so the caller sets it before the call.
            MySqlCommand cmd = new MySqlCommand("UPDATE Document SET Remark=@remark, UpdateBy=@staffId, UpdateDate=NOW()" +
                                                " WHERE DocumentID=@documentId AND ShopID=@shopId" +
                                                " AND DocumentTypeID=@documentTypeId AND DocumentStatus=1", conn);
            cmd.Parameters.AddWithValue("@remark", Remark);
            cmd.Parameters.AddWithValue("@staffId", staffId);
            cmd.Parameters.AddWithValue("@documentId", documentId);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.Parameters.AddWithValue("@documentTypeId", DocumentTypeId);
            // When no pending row matches, the method returns false and leaves DocumentId and
            // ShopId as they were.
            if (cmd.ExecuteNonQuery() == 0)
            {
                return false;
            }
            DocumentId = documentId;
            ShopId = shopId;
            return true;
        }

        /// <summary>
        /// The date of the shop's latest approved count.
        /// </summary>
        public bool GetLastCountDate(CDBUtil dbUtil, MySqlConnection conn, int shopId, ref DateTime lastCountDate)
        {
            // DocumentTypeId is 7 unless a caller changed it, so this gives the latest approved
            // monthly count.
            return LatestDocumentDate(conn, shopId, DocumentTypeId, ref lastCountDate);
        }

        /// <summary>
        /// The date of the shop's latest stock carried forward document (type 10).
        /// </summary>
        public bool CheckTransferDocument(CDBUtil dbUtil, MySqlConnection conn, int shopId, ref DateTime transferDate)
        {
            return LatestDocumentDate(conn, shopId, 10, ref transferDate);
        }

        /// <summary>
        /// Approves the shop's pending count of the month.
        /// </summary>
        public bool UpdateApproveByStockDocument(MySqlConnection conn, int year, int month, int staffId)
        {
            // The month comes from the arguments, not from the constructor's date; every pending
            // count of the shop in that month is approved in one statement, and the result is true
            // when at least one row changed.
            MySqlCommand cmd = new MySqlCommand("UPDATE Document SET DocumentStatus=2, ApproveBy=@staffId, ApproveDate=NOW()," +
                                                " UpdateBy=@staffId, UpdateDate=NOW()" +
                                                " WHERE ShopID=@shopId AND DocumentTypeID=@documentTypeId" +
                                                " AND DocumentYear=@year AND DocumentMonth=@month AND DocumentStatus=1", conn);
            cmd.Parameters.AddWithValue("@staffId", staffId);
            cmd.Parameters.AddWithValue("@shopId", ShopId);
            cmd.Parameters.AddWithValue("@documentTypeId", DocumentTypeId);
            cmd.Parameters.AddWithValue("@year", year);
            cmd.Parameters.AddWithValue("@month", month);
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// The date of the shop's latest approved document of the type; false when there is none.
        /// </summary>
        private bool LatestDocumentDate(MySqlConnection conn, int shopId, int documentTypeId, ref DateTime documentDate)
        {
            // With no approved document MAX yields NULL, which ExecuteScalar returns as
            // DBNull.Value; the method then answers false and leaves the ref value as the caller
            // passed it.
            MySqlCommand cmd = new MySqlCommand("SELECT MAX(DocumentDate) FROM Document" +
                                                " WHERE ShopID=@shopId AND DocumentTypeID=@documentTypeId AND DocumentStatus=2", conn);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.Parameters.AddWithValue("@documentTypeId", documentTypeId);
            object result = cmd.ExecuteScalar();
            if (result == DBNull.Value)
            {
                return false;
            }
            documentDate = Convert.ToDateTime(result);
            return true;
        }
    }
}
