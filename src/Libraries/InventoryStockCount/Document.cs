using System;
using MySql.Data.MySqlClient;

namespace InventoryStockCount
{
    /// <summary>
    /// Header of an inventory document.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Selects the columns that Fill reads, the type's name in the language @langId; callers add their WHERE.
        /// </summary>
        internal const string SelectSql = "SELECT a.DocumentID, a.ShopID, a.DocumentTypeID, t.DocumentTypeName, a.DocumentDate, " +
                                          " a.DocumentStatus, a.Remark " +
                                          " FROM Document a " +
                                          " LEFT JOIN DocumentType t " +
                                          " ON a.DocumentTypeID=t.DocumentTypeID AND t.LangID=@langId ";

        public int DocumentId { get; set; }
        public int ShopId { get; set; }
        public int DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public DateTime DocumentDate { get; set; }
        public int DocumentStatus { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// Loads the document of the shop.
        /// </summary>
        public void DocumentData(MySqlConnection conn, int documentId, int shopId)
        {
            MySqlCommand cmd = new MySqlCommand(SelectSql + " WHERE a.DocumentID=@documentId AND a.ShopID=@shopId", conn);
            cmd.Parameters.AddWithValue("@langId", 1);
            cmd.Parameters.AddWithValue("@documentId", documentId);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            MySqlDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                Fill(reader);
            }
            reader.Close();
        }

        /// <summary>
        /// Sets the properties from a row of SelectSql's columns.
        /// </summary>
        internal void Fill(MySqlDataReader reader)
        {
            DocumentId = reader.GetInt32("DocumentID");
            ShopId = reader.GetInt32("ShopID");
            DocumentTypeId = reader.GetInt32("DocumentTypeID");
            DocumentTypeName = (reader["DocumentTypeName"] != DBNull.Value ? reader.GetString("DocumentTypeName") : "");
            DocumentDate = reader.GetDateTime("DocumentDate");
            DocumentStatus = reader.GetInt32("DocumentStatus");
            Remark = (reader["Remark"] != DBNull.Value ? reader.GetString("Remark") : "");
        }
    }
}
