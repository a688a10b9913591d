/*
 * Reads the lines of one shop document into Material objects, joining each line with its header,
 * its material and its large unit. The caller sets DocumentTypeID on an instance first.
 * MaterialMonthlyList filters on that type and returns new Material objects, while the instance
 * itself only receives the document's Remark. The small-unit amount and the difference from the
 * system amount are worked out for each line as it is read.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    /// <summary>
    /// A material in a stock count document. Amounts are in the count unit (the material's large unit);
    /// MaterialAmount is -1 while it is not counted.
    /// </summary>
    public class Material
    {
        public int DocumentTypeID { get; set; }
        public string DocumentTypeIdStr { get; set; }
        public int DocumentId { get; set; }
        public int DocumentStatus { get; set; }
        public string Remark { get; set; }
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialUnitName { get; set; }
        public int MaterialUnitLargeId { get; set; }
        public int MaterialUnitSmallId { get; set; }
        public decimal MaterialAmount { get; set; }
        public decimal MaterialCurrAmount { get; set; }
        /// <summary>
        /// The system's amount, read from the line's ProductDiscount column.
        /// </summary>
        public decimal ProductDiscountAmount { get; set; }
        public decimal DiffAmount { get; set; }
        public decimal UnitSmallAmount { get; set; }

        /// <summary>
        /// The lines of the shop's document of type DocumentTypeID, by material code; sets Remark to the document's.
        /// UnitSmallAmount is the counted amount in small units.
        /// </summary>
        public List<Material> MaterialMonthlyList(CDBUtil dbUtil, MySqlConnection conn, int shopId, int documentId)
        {
            List<Material> materialList = new List<Material>();
            // Cleared first so that a document with no lines leaves Remark empty and not holding
            // an earlier call's value.
            Remark = "";
            string sql = "SELECT a.DocumentID, a.DocumentStatus, a.Remark, m.MaterialID, m.MaterialCode, m.MaterialName, " +
                         " m.UnitSmallID, d.UnitID, u.UnitLargeName, d.ProductAmount, d.ProductDiscount, d.UnitSmallAmount " +
                         " FROM Document a " +
                         " INNER JOIN DocDetail d ON a.DocumentID=d.DocumentID AND a.ShopID=d.ShopID " +
                         " INNER JOIN Materials m ON d.ProductID=m.MaterialID " +
                         " LEFT JOIN UnitLarge u ON d.UnitID=u.UnitLargeID " +
                         " WHERE a.DocumentID=@documentId AND a.ShopID=@shopId AND a.DocumentTypeID=@documentTypeId " +
                         " ORDER BY m.MaterialCode";

            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@documentId", documentId);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            // The type comes from this instance, not from a parameter, so it must be set before
            // the call.
            cmd.Parameters.AddWithValue("@documentTypeId", DocumentTypeID);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                Material material = new Material();
                material.DocumentId = reader.GetInt32("DocumentID");
                material.DocumentStatus = reader.GetInt32("DocumentStatus");
                material.MaterialId = reader.GetInt32("MaterialID");
                material.MaterialCode = reader.GetString("MaterialCode");
                material.MaterialName = reader.GetString("MaterialName");
                material.MaterialUnitSmallId = reader.GetInt32("UnitSmallID");
                // This is the unit stored on the line, not the material's default large unit.
                material.MaterialUnitLargeId = reader.GetInt32("UnitID");
                // The unit is LEFT JOINed, so a unit with no UnitLarge row gives an empty name.
                material.MaterialUnitName = (reader["UnitLargeName"] != DBNull.Value ? reader.GetString("UnitLargeName") : "");
                material.MaterialAmount = reader.GetDecimal("ProductAmount");
                material.ProductDiscountAmount = reader.GetDecimal("ProductDiscount");
                // The line's UnitSmallAmount is the unit's size in small units, so 3 count units
                // of size 12 give 36. An uncounted line (-1) gives minus the size.
                material.UnitSmallAmount = material.MaterialAmount * reader.GetDecimal("UnitSmallAmount");
                // Counted minus system: 10 counted against 12 gives -2. An uncounted line gets 0.
                material.DiffAmount = (material.MaterialAmount >= 0 ? material.MaterialAmount - material.ProductDiscountAmount : 0);
                // Every row carries the same header remark, so the value from the last row read is
                // the one kept.
                Remark = (reader["Remark"] != DBNull.Value ? reader.GetString("Remark") : "");
                materialList.Add(material);
            }
            reader.Close();

            return materialList;
        }
    }
}
