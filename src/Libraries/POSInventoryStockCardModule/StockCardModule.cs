using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryStockCardModule
{
    /// <summary>
    /// Stock amounts of the shop's materials, summed from the documents that move stock.
    /// </summary>
    public class StockCardModule
    {
        /// <summary>
        /// The document types that move stock: DocumentTypeID, DocumentTypeName, MovementInStock (+1 in, -1 out).
        /// </summary>
        public static DataTable StockCountColumn(CDBUtil dbUtil, MySqlConnection conn)
        {
            MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT DocumentTypeID, DocumentTypeName, MovementInStock FROM DocumentType" +
                                                            " WHERE LangID=1 AND MovementInStock<>0 ORDER BY DocumentTypeID", conn);
            DataTable dtColumn = new DataTable();
            adapter.Fill(dtColumn);
            return dtColumn;
        }

        /// <summary>
        /// A row a material that has lines in the shop's approved documents of the column's types dated in the range,
        /// with Summary: the amount in small units that they moved into stock.
        /// </summary>
        public static DataTable MonthlyStockCountViewDetail(CDBUtil dbUtil, MySqlConnection conn, DataTable dtColumn, int shopId,
            DateTime dateFrom, DateTime dateTo, int option1, int option2, int option3, int option4, string option5)
        {
            List<string> documentTypeIds = new List<string>();
            foreach (DataRow row in dtColumn.Rows)
            {
                documentTypeIds.Add(Convert.ToInt32(row["DocumentTypeID"]).ToString());
            }
            string sql = "SELECT m.MaterialID, m.MaterialCode, m.MaterialName, m.UnitSmallID, m.UnitLargeID, " +
                         " u.UnitLargeName AS StockCountUnitName, u.UnitSmallAmount, " +
                         " SUM(d.ProductAmount * d.UnitSmallAmount * t.MovementInStock) AS Summary " +
                         " FROM Document a " +
                         " INNER JOIN DocDetail d ON a.DocumentID=d.DocumentID AND a.ShopID=d.ShopID " +
                         " INNER JOIN DocumentType t ON a.DocumentTypeID=t.DocumentTypeID AND t.LangID=1 " +
                         " INNER JOIN Materials m ON d.ProductID=m.MaterialID " +
                         " INNER JOIN UnitLarge u ON m.UnitLargeID=u.UnitLargeID " +
                         " WHERE a.ShopID=@shopId AND a.DocumentStatus=2 " +
                         " AND a.DocumentTypeID IN (" + string.Join(",", documentTypeIds) + ") " +
                         " AND a.DocumentDate BETWEEN @dateFrom AND @dateTo " +
                         " GROUP BY m.MaterialID, m.MaterialCode, m.MaterialName, m.UnitSmallID, m.UnitLargeID, u.UnitLargeName, u.UnitSmallAmount " +
                         " ORDER BY m.MaterialCode";

            MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
            adapter.SelectCommand.Parameters.AddWithValue("@shopId", shopId);
            adapter.SelectCommand.Parameters.AddWithValue("@dateFrom", dateFrom.Date);
            adapter.SelectCommand.Parameters.AddWithValue("@dateTo", dateTo.Date);
            DataTable dtData = new DataTable();
            adapter.Fill(dtData);
            return dtData;
        }

        /// <summary>
        /// The row's amount in small units of the column, in the count unit.
        /// </summary>
        public static decimal ConvertMaterialAmountInStockCountToStockCountUnit(DataTable dtData, int row, string column)
        {
            return Convert.ToDecimal(dtData.Rows[row][column]) / Convert.ToDecimal(dtData.Rows[row]["UnitSmallAmount"]);
        }
    }
}
