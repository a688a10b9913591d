using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    /// <summary>
    /// A monthly stock count of a shop, with the staff who made it.
    /// </summary>
    public class StockCountHistory : Document
    {
        public string StaffCode { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }

        /// <summary>
        /// The shop's counts dated in the range, newest first.
        /// </summary>
        public List<StockCountHistory> stockCountMonthlyHistory(CDBUtil dbUtil, MySqlConnection conn, int shopId, DateTime dateFrom, DateTime dateTo)
        {
            List<StockCountHistory> historyList = new List<StockCountHistory>();
            string sql = "SELECT a.DocumentID, a.ShopID, a.DocumentTypeID, t.DocumentTypeName, a.DocumentDate, a.DocumentStatus, a.Remark, " +
                         " s.StaffCode, s.StaffFirstName, s.StaffLastName " +
                         " FROM Document a " +
                         " LEFT JOIN DocumentType t ON a.DocumentTypeID=t.DocumentTypeID AND t.LangID=1 " +
                         " LEFT JOIN Staffs s ON a.InputBy=s.StaffID " +
                         " WHERE a.ShopID=@shopId AND a.DocumentTypeID=7 " +
                         " AND a.DocumentDate BETWEEN @dateFrom AND @dateTo " +
                         " ORDER BY a.DocumentDate DESC, a.DocumentID DESC";

            MySqlCommand cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@shopId", shopId);
            cmd.Parameters.AddWithValue("@dateFrom", dateFrom.Date);
            cmd.Parameters.AddWithValue("@dateTo", dateTo.Date);
            MySqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                StockCountHistory history = new StockCountHistory();
                history.Fill(reader);
                history.StaffCode = (reader["StaffCode"] != DBNull.Value ? reader.GetString("StaffCode") : "");
                history.StaffFirstName = (reader["StaffFirstName"] != DBNull.Value ? reader.GetString("StaffFirstName") : "");
                history.StaffLastName = (reader["StaffLastName"] != DBNull.Value ? reader.GetString("StaffLastName") : "");
                historyList.Add(history);
            }
            reader.Close();

            return historyList;
        }

        /// <summary>
        /// The count's materials, Remark set. An approved count carried the materials that were
        /// never counted forward at the system's amount, so they show that amount as counted.
        /// </summary>
        public List<Material> stockCountMonthlyHistoryDetail(CDBUtil dbUtil, MySqlConnection conn, int shopId, int documentId, bool isHistory)
        {
            Material material = new Material();
            material.DocumentTypeID = 7;
            List<Material> materialList = material.MaterialMonthlyList(dbUtil, conn, shopId, documentId);
            Remark = material.Remark;
            if (isHistory)
            {
                foreach (Material item in materialList)
                {
                    if (item.MaterialAmount < 0)
                    {
                        // An uncounted line holds -1 count unit, so its UnitSmallAmount is minus the unit's size.
                        item.UnitSmallAmount = -item.UnitSmallAmount * item.ProductDiscountAmount;
                        item.MaterialAmount = item.ProductDiscountAmount;
                        item.DiffAmount = 0;
                    }
                }
            }
            return materialList;
        }
    }
}
