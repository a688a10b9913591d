/*
 * Answers AJAX requests for a monthly stock count screen with hand-built JSON strings. Page_Load
 * opens a MySQL connection, loads the number and date formats for the language into formatClass
 * and culture, then runs one handler chosen by the "action" parameter; Page_Unload closes the
 * connection. Most handlers read the shop id (invId), staff, year and month from the request and
 * turn the month into a first-day-to-last-day range. They fill the two shared DataTables through
 * GetMonthlyStockCountColumn and then GetMonthlyStockData, in that order, because the data query
 * takes the column table. Approval and auto transfer first check for a transfer document with
 * CheckTransferDocument, then save or recalculate the count, then approve through MonthlyStock
 * under an application-wide lock.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.OleDb;
using MySql;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Text;
using POSMySQL.POSControl;
using LoggingErrorMessage;
using InventoryStockCount;
using POSInventoryStockCardModule;
using System.Web.Script.Serialization;
using InventoryClass.pRoMiSeInventory;
using POSInventoryPOROModule;
using System.Globalization;
using System.IO;
public partial class Inventory_DataXML_MonthlyStockDataXML : System.Web.UI.Page
{
    /// <summary>
    /// Database helper passed to every library call that needs a connection or query support.
    /// </summary>
    private CDBUtil dbUtil = new CDBUtil();
    /// <summary>
    /// Replaced by the connection from EstablishConnection in Page_Load and shared by every handler
    /// and query in the request. Page_Unload closes it.
    /// </summary>
    private MySqlConnection conn = new MySqlConnection();

    /// <summary>
    /// Stock count column layout. GetMonthlyStockData passes it to the data query, so it must be
    /// loaded first.
    /// </summary>
    private DataTable dtStockCountColumn = new DataTable();
    /// <summary>
    /// One row per material for the requested month, with MaterialID, UnitLargeID, UnitSmallID,
    /// Summary and name columns. Handlers read it after GetMonthlyStockData has run.
    /// </summary>
    private DataTable dtStockCountData = new DataTable();

    /// <summary>
    /// Defaults to 1 and is replaced by the "langId" parameter in Page_Load. A missing parameter
    /// converts to 0.
    /// </summary>
    private int langId = 1;
    /// <summary>
    /// Invariant culture, used so the four-digit year strings in GetCountDate do not depend on the
    /// server culture.
    /// </summary>
    private System.IFormatProvider dateProvider = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Built from formatClass.CultureString in Page_Load. It stays null if that setup threw, and
    /// the formatting calls then fall back to the current thread culture.
    /// </summary>
    private CultureInfo culture;
    /// <summary>
    /// Set only by AutoTransferStock. It makes SaveStockCountMaterial store the system summary as
    /// the counted amount instead of -1.
    /// </summary>
    private bool ISAUTOTRANSFER;
    /// <summary>
    /// Holds the id of the document that SaveStockCountMaterial last saved, so AutoTransferStock
    /// can load that document afterwards.
    /// </summary>
    private int DOCUMENTID;
    
    private FormatClass formatClass = new FormatClass();
    private UtilityFunction posUtil = new UtilityFunction();

    protected void Page_Load(object sender, EventArgs e)
    {
        // Request.Params.Get returns null when "action" is absent. Null passes this test but
        // matches no case below, so only the connection and format setup run.
        string action = Request.Params.Get("action");
        if(action != "")
        {
            try
            {
                conn = dbUtil.EstablishConnection();

                // Convert.ToInt32 turns a missing langId into 0, which is then passed to
                // FormatParam.
                langId = Convert.ToInt32(Request.Params.Get("langId"));
                posUtil.FormatParam(ref formatClass, langId, conn);
                culture = new CultureInfo(formatClass.CultureString);
            }
            catch (Exception ex)
            {
                // Setup errors are logged and swallowed, so the dispatch below still runs. Its
                // handlers may then work with a connection or culture that was never set.
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar, "StockCountMonthly",
                                                  "PageLoad", ex.ToString());
            }

            switch (action)
            {
                case "load":
                    LoadData();
                    break;

                case "save":
                    SaveData();
                    break;

                case "approve":
                    ApproveDocument();
                    break;
                case "autoTransfer":
                    AutoTransferStock();
                    break;

                case "history":
                    StockCountHistory();
                    break;

                case "historyDetail":
                    StockCountHistoryDetail();
                    break;

                case "getCountDate":
                    GetCountDate();
                    break;

                case "cancelDocument":
                    CancelDocument();
                    break;

                case "pageChange":
                    // Builds the first day of the requested month. AddMonths(1).AddDays(-1) gives
                    // the last day, so month 2 of a leap year spans days 1 through 29.
                    DateTime dateFrom = new DateTime(Convert.ToInt32(Request.Params.Get("cYear")), Convert.ToInt32(Request.Params.Get("cMonth")), 1);
                    // The column table has to be loaded before the data query that uses it.
                    GetMonthlyStockCountColumn();
                    GetMonthlyStockData(dateFrom, dateFrom.AddMonths(1).AddDays(-1));
                    GenerateXMLData();
                    break;
                 
                case "updateStockCount":
                    UpdateStockCount();
                    break;
            }
            
        }
    }

    /// <summary>
    /// This function is called when the page is being unloaded from memory.
    /// It closes the database connection.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        // Runs at the end of every request and closes the shared connection opened in Page_Load.
        conn.Close();
    }

    /// <summary>
    /// This function create new StockCount document OR update previously StockCount document.
    /// It will update currently stock count document by using the MonthlyStockData() function.
    /// </summary>
    public void RecalculateStockCount(int invId, int documentId, int staffId)
    {
        // The month comes from the request rather than from the parameters, so callers must be
        // serving a request that carries cMonth and cYear.
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));
        DateTime dateFrom =  new DateTime(cYear, cMonth, 1);
        // DaysInMonth gives the last calendar day. For month 4 that is day 30.
        DateTime dateTo = new DateTime(cYear, cMonth, DateTime.DaysInMonth(cYear, cMonth));

        //Check time stamp of stock count document
        StockCountMonthly stockCountMonthly = new StockCountMonthly(invId, dateTo);

        //Get all material for stock count
        InventoryStockCount.Material material = new InventoryStockCount.Material();
        material.DocumentTypeID = 7;
        material.DocumentTypeIdStr = "22,23";
        // Loads the amounts already stored for each material in the given document. It is matched
        // against the fresh stock data below.
        List<InventoryStockCount.Material> materialList = material.MaterialMonthlyList(dbUtil, conn, invId, documentId);
        GetMonthlyStockCountColumn();
        GetMonthlyStockData(dateFrom, dateTo);

        // The four arrays run in parallel, indexed by the row in dtStockCountData. A row whose
        // MaterialID has no entry in materialList keeps 0 in every slot.
        int[] materialIdArray = new int[dtStockCountData.Rows.Count];
        decimal[] materialAmountArray = new decimal[dtStockCountData.Rows.Count];
        decimal[] countAmountArray = new decimal[dtStockCountData.Rows.Count];
        int[] unitLargeIdArray = new int[dtStockCountData.Rows.Count];
        for (int i = 0; i < dtStockCountData.Rows.Count; i++)
        {
            try
            {
                for (int j = 0; j < materialList.Count; j++)
                {
                    // Each data row is compared with every stored material, so the work grows with
                    // rows times materials. A duplicate MaterialID in materialList lets the last
                    // match win.
                    if (Convert.ToInt32(dtStockCountData.Rows[i]["MaterialID"]) == materialList[j].MaterialId)
                    {

                        materialIdArray[i] = materialList[j].MaterialId;
                        // The row's Summary is converted into the stock count unit before it is
                        // stored as the system amount.
                        materialAmountArray[i] = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
                        // A negative stored count becomes -1, the value the list renderer shows as
                        // not counted. Zero and positive counts are kept, so the user's counts
                        // survive the recalculation.
                        countAmountArray[i] = materialList[j].MaterialAmount >= 0 ? materialList[j].MaterialAmount : -1;
                        unitLargeIdArray[i] = materialList[j].MaterialUnitLargeId;
                    }
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, and the row keeps whatever had been
                // written to its slots.
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "MonthlyStockDataXML.aspx", "Recalculate Stockcount", ex.Message);
            }
        }
        string msg = "";
        // Writes all rows in one call. On failure the message is logged only, and callers carry on
        // without being told.
        if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, documentId, invId, materialIdArray, materialAmountArray, countAmountArray, unitLargeIdArray,  true, ref msg))
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "MonthlyStockDataXML.aspx", "Recalculate Stockcount", msg);
        }
    }

    /// <summary>
    /// GetCountDate to get a last count date and check if shop has a stock transfer document ?
    /// </summary>
    protected void GetCountDate()
    {
        int invId = Convert.ToInt32(Request.Params.Get("invId"));
        // GetLastCountDate and CheckTransferDocument below fill the two date variables by ref.
        // Both start at the current time in case nothing is found.
        StockCountMonthly stockCountMonthly = new StockCountMonthly(invId, DateTime.Now);
        stockCountMonthly.ShopId = invId;
        DateTime refLastCountDate = DateTime.Now;
        DateTime refLastTransferCountDate = DateTime.Now;
        stockCountMonthly.GetLastCountDate(dbUtil, conn, invId, ref refLastCountDate);
        bool returnValue = stockCountMonthly.CheckTransferDocument(dbUtil, conn, invId, ref refLastTransferCountDate);

        StringBuilder jsonBuilder = new StringBuilder();
        // When a transfer document exists, the answer reports its date in the full date format and
        // takes the month and year from that transfer date.
        if (returnValue)
        {
            if (returnValue == true)
            {
                jsonBuilder.Append("{\"isLastCount\":\"1\", \"isTransfer\":\"1\", \"lastTransfer\":\"" + refLastTransferCountDate.ToString(formatClass.FullDateFormat, culture) + "\", \"lastCountMonth\":\"" + string.Format("{0:0}", refLastTransferCountDate.Month) + "\", \"lastCountYear\":\"" + refLastTransferCountDate.ToString("yyyy", dateProvider) + "\"}");
            }
            else
            {

                jsonBuilder.Append("{\"isLastCount\":\"1\", \"isTransfer\":\"0\", \"lastTransfer\":\"-\", \"lastCountMonth\":\"" + string.Format("{0:0}", refLastCountDate.Month) + "\", \"lastCountYear\":\"" + refLastCountDate.ToString("yyyy", dateProvider) + "\"}");
            }            
        }
        else
        {
            // With no transfer, the answer suggests the previous calendar month. When the current
            // month is 1, AddMonths(-1) gives month 12 of the previous year.
            jsonBuilder.Append("{\"isLastCount\":\"0\", \"isTransfer\":\"0\", \"lastTransfer\":\"-\"," +
                "\"lastCountMonth\":\"" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddMonths(-1).Month + "\", " +
                "\"lastCountYear\":\"" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddMonths(-1).ToString("yyyy", dateProvider) + "\"}");
        }

        // Clear drops any output already buffered for the page, so only the JSON is sent.
        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(jsonBuilder.ToString());
    }

    /// <summary>
    /// StockCountHistoryDetail to get details of watching stock count document
    /// For status of document
    /// Pending = 1
    /// Approved = 2
    /// OverMonth = 99
    /// Approved document has special processing to retrieving material data
    /// in case of approves a stock count document.
    /// when the system approves it, it will create another stock count document
    /// and then it gets summary number from the last count date up to approve date.
    /// After that it will comapre the stock count number with the summary amount
    /// to get diff amount
    /// </summary>
    protected void StockCountHistoryDetail()
    {
        bool isHistory = false;
        // int.Parse throws when documentStatus is missing or not a number. Status 2 is treated as
        // a history view, and every other status is not.
        int documentStatus = int.Parse(Request.Params.Get("documentStatus"));
        if (documentStatus == 2  )
        {
            isHistory = true;
        }
        else
        {
            isHistory = false;
        }
        
        int invId = int.Parse(Request.Params.Get("invId"));        
        // Convert.ToInt32 turns a missing documentId into 0, unlike the int.Parse calls beside it.
        int documentId = Convert.ToInt32(Request.Params["documentId"]);
        InventoryStockCount.Material material = new InventoryStockCount.Material();
        material.DocumentTypeID = 7;
        material.DocumentTypeIdStr = "22,23";
        StockCountHistory stockCountHistory = new StockCountHistory();

        // isHistory is passed through so the library decides how the amounts of an approved
        // document are rebuilt.
        List<InventoryStockCount.Material> materialList = stockCountHistory.stockCountMonthlyHistoryDetail(dbUtil, conn, invId, documentId, isHistory);
        // The document's own status and id are echoed back so the client can tell which document
        // and state it is showing.
        GenerateXMLData(materialList, stockCountHistory.Remark, documentId, documentStatus);
    }
    /// <summary>
    /// StockCountHistory to get all stock count document has history
    /// </summary>
    protected void StockCountHistory()
    {
        int dateFrom = int.Parse(Request.Params.Get("dateFrom"));
        int monthFrom = int.Parse(Request.Params.Get("monthFrom"));
        int yearFrom = int.Parse(Request.Params.Get("yearFrom"));
        int dateTo = int.Parse(Request.Params.Get("dateTo"));
        int monthTo = int.Parse(Request.Params.Get("monthTo"));
        int yearTo = int.Parse(Request.Params.Get("yearTo"));
        // The DateTime constructor throws for an impossible day, such as day 31 of month 4.
        // Nothing here catches it, so the request fails without a JSON answer.
        DateTime startDateSearch = new DateTime(yearFrom, monthFrom, dateFrom);
        DateTime endDateSearch = new DateTime(yearTo, monthTo, dateTo);
        int invId = int.Parse(Request.Params.Get("invId"));
        StockCountHistory stockCountHistory = new StockCountHistory();

        // Returns the documents for the shop between the two dates, and GenerateHistoryXMLData
        // renders them.
        List<StockCountHistory> stockCountHistoryList = stockCountHistory.stockCountMonthlyHistory(dbUtil, conn, invId, startDateSearch, endDateSearch);
        GenerateHistoryXMLData(stockCountHistoryList);
    }

    /// <summary>
    /// AutoTransferSotck to transfer all stock item in shop to central inventory
    /// </summary>
    protected void AutoTransferStock()
    {
        // Must be set before SaveStockCountMaterial runs, so every material is stored as counted
        // at its system summary.
        ISAUTOTRANSFER = true;

        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));
        int documentId= int.Parse(Request.Params.Get("documentId"));
        // An approved transfer document for the following month means this month has already been
        // carried forward, and the request is refused with -2.
        if (!CheckTransferDocument(invId, cYear, cMonth))
        {
            DateTime dateFrom = new DateTime(cYear, cMonth, 1);
            DateTime dateTo = new DateTime(cYear, cMonth, DateTime.DaysInMonth(cYear, cMonth));
            StringBuilder jsonBuilder = new StringBuilder("{");

            GetMonthlyStockCountColumn();
            GetMonthlyStockData(dateFrom, dateTo);

            // With no stock rows nothing is saved or approved, and the answer is the empty object
            // "{}".
            if (dtStockCountData.Rows.Count > 0)
            {
                DocDetail docDetail = new DocDetail();
                // Removes the detail lines of the document id from the request before a new set of
                // lines is saved.
                docDetail.clearDocDetail(conn, documentId, invId);

                // On failure SaveStockCountMaterial has already written an error JSON, so the
                // method returns without adding more output.
                if (!SaveStockCountMaterial())
                {
                    return;
                }

                Document doc = new Document();
                // Uses DOCUMENTID, set by SaveStockCountMaterial just above, rather than the
                // documentId from the request.
                doc.DocumentData(conn, DOCUMENTID, invId);

                // MonthlyStock approves the count for the requested month, and its result decides
                // between approve 1 and approve 0.
                if (MonthlyStock())
                {
                    jsonBuilder.Append("\"approve\":\"1\", \"mesg\":\"อนุมัติการนับสต๊อก เรียบร้อย\"");
                }
                else
                {
                    jsonBuilder.Append("\"approve\":\"0\", \"mesg\":\"ไม่สามารถ อนุมัติการนับสต๊อก ได้ \"");
                }
            }

            jsonBuilder.Append("}");

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(jsonBuilder.ToString());
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"approve\":\"-2\", \"mesg\":\"มีการยกยอดสต๊อกของสาขานี้แล้ว\"}");
        }
    }
    /// <summary>
    /// ApproveDocument to send stock items in document to central inventory
    /// </summary>
    protected void ApproveDocument()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        if (!CheckTransferDocument(invId, cYear, cMonth))
        {
            // The stored system amounts are refreshed from the current stock data before approval,
            // while counts the user has already entered are kept.
            RecalculateStockCount(invId, documentId, StaffId);
            StockCountMonthlyFixChkEnddayBeforeApprove objFix = new StockCountMonthlyFixChkEnddayBeforeApprove(conn, invId, 7);
            DateTime refLastCountDate = DateTime.Now;
            StockCountMonthly stockCountMonthly = new StockCountMonthly(invId, DateTime.Now);
            stockCountMonthly.ShopId = invId;
            stockCountMonthly.DocumentStatus = 1;
            stockCountMonthly.GetLastCountDate(dbUtil, conn, invId, ref refLastCountDate);

            StringBuilder jsonBuilder = new StringBuilder("{");
            Document doc = new Document();
            // Loads the document from the request before MonthlyStock approves the month.
            doc.DocumentData(conn, documentId, invId);
            if (MonthlyStock())
            {
                jsonBuilder.Append("\"approve\":\"1\", \"mesg\":\"อนุมัติการนับสต๊อก เรียบร้อย\"");
            }
            else
            {
                jsonBuilder.Append("\"approve\":\"0\", \"mesg\":\"ไม่สามารถ อนุมัติการนับสต๊อก ได้ \"");
            }

            jsonBuilder.Append("}");

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(jsonBuilder.ToString());
        }
        else
        {
            // Same refusal as in AutoTransferStock: the month has already been carried forward by
            // an approved transfer document.
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"approve\":\"-2\", \"mesg\":\"มีการยกยอดสต๊อกของสาขานี้แล้ว\"}");
        }

    }

    /// <summary>
    /// UpdateStockCount function to update stock count number by clicking on the text box
    /// and user's typed number.
    /// </summary>
    protected void UpdateStockCount()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        int materialId = int.Parse(Request.Params.Get("materialId"));
        // decimal.Parse uses the server's current culture, so the client must send numbers in that
        // culture's format.
        decimal summaryAmount = decimal.Parse(Request.Params.Get("summaryAmount"));
        decimal countAmount = decimal.Parse(Request.Params.Get("countAmount"));
        int unitLargeId = int.Parse(Request.Params.Get("unitLargeId"));
        string msg = "";
        try
        {
            // A negative count is stored as 0. A single-cell edit therefore never writes the -1
            // "not counted" marker.
            if (countAmount < 0)
            {
                countAmount = 0;
            }
        }
        catch { }
        // Saves one material line, with the summary the client sent and the count after the clamp
        // above.
        if (POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, documentId, invId, materialId, summaryAmount, countAmount, unitLargeId, true, ref msg))
        {
            string diffAmount = (0).ToString(formatClass.MaterialQtyFormat, culture);
            // The difference is counted minus summary. Count 8 against summary 10 gives -2,
            // wrapped in a span. Count 12 gives "+2", and equal amounts keep the formatted zero.
            decimal diffNum = countAmount - summaryAmount;
            if (diffNum < 0)
            {
                diffAmount = "<span>" + diffNum.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
            }
            else
            if (diffNum > 0)
            {
                diffAmount = "+" + diffNum.ToString(formatClass.MaterialQtyFormat, culture);
            }

            StringBuilder json = new StringBuilder("{");
            json.Append("\"update_status\":1,");
            json.Append("\"countAmount\":\"" + countAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\", \"diffAmount\":\"" + diffAmount + "\"");
            json.Append("}");

            Response.Clear();
            Response.ContentType = "application/json";
            // Response.Write with the StringBuilder writes its ToString text.
            Response.Write(json);
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            // update_status 0 tells the client that the line was not stored.
            Response.Write("{\"update_status\":0}");
        }
    }

    /// <summary>
    /// SaveStockCountMaterial function to save stock count data who implementing an auto transfer document
    /// </summary>
    /// <returns>False when the data could not be saved; the error is then answered</returns>
    protected bool SaveStockCountMaterial()
    {
        // The Params indexer returns null when autoCount is absent, so the "0" default is
        // overwritten by null. Null is treated the same as "0" below.
        string autoCount = "0";
        try
        {
            autoCount = Request.Params["autoCount"];
        }
        catch (Exception ex)
        {
        }
        List<InventoryStockCount.Material> materialList = new List<InventoryStockCount.Material>();
        for (int i = 0; i < dtStockCountData.Rows.Count; i++)
        {

            //Convert 
            decimal calResult = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");

            InventoryStockCount.Material material = new InventoryStockCount.Material();
            material.MaterialId = int.Parse(dtStockCountData.Rows[i]["MaterialID"].ToString());
            // The counted amount equals the system summary when autoCount is "1" or during an auto
            // transfer. Otherwise it is -1, which marks the material as not yet counted.
            material.MaterialAmount = autoCount == "1" ? calResult : ISAUTOTRANSFER ? calResult : -1;
            // The current amount is always the converted system summary, whichever way the counted
            // amount was set.
            material.MaterialCurrAmount = calResult;
            material.MaterialUnitLargeId = int.Parse(dtStockCountData.Rows[i]["UnitLargeID"].ToString());
            materialList.Add(material);
        }


        string remark = "";
        // Single quotes are removed from the remark before it is stored.
        if (Request.Params.Get("remark") != null)
        {
            remark = Request.Params["remark"];
            remark = remark.Replace("'", string.Empty);
        }
        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));
        DateTime dateFrom = new DateTime(cYear, cMonth, 1);
        DateTime dateTo = new DateTime(cYear, cMonth, DateTime.DaysInMonth(cYear, cMonth));
        StockCountMonthly stockCountMonthly = new StockCountMonthly(invId, dateTo);
        stockCountMonthly.Remark = remark;
        // Saves a count document for the month-end date together with every material line.
        bool returnValue = stockCountMonthly.SaveCountData(dbUtil, conn, StaffId, materialList);
        // Copied even when the save failed, so DOCUMENTID reflects whatever the save left in
        // DocumentId.
        DOCUMENTID = stockCountMonthly.DocumentId;
        // On failure the error is logged and an error JSON is written here. Callers must not write
        // further output: AutoTransferStock returns, and LoadData skips its reload.
        if (!returnValue)
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "MonthlyStockDataXML.aspx", "SaveCountData", 
                  stockCountMonthly.RefResultText);

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"0\", \"mesg\":\"Error! ไม่สามารถทำการบันทึกข้อมูลได้\", \"logPath\":\"../../LogFiles/MonthlyStockDataXML.txt\"}");
        }
        return returnValue;
    }

    /// <summary>
    /// SaveData functino to update stock count data
    /// </summary>
    protected void SaveData()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        string remark = "";
        if (Request.Params.Get("remark") != null)
        {
            // Quotes and tabs are removed from the remark and surrounding space is trimmed before
            // it is stored.
            remark = Request.Params["remark"].Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t",string.Empty).Trim();
        }
    
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));
        DateTime dateFrom = new DateTime(cYear, cMonth, 1);
        DateTime dateTo = new DateTime(cYear, cMonth, DateTime.DaysInMonth(cYear, cMonth));
        StockCountMonthly stockCountMonthly = new StockCountMonthly(invId, dateTo);
        stockCountMonthly.Remark = remark;
        // Only success writes a response. On failure nothing is written, and the client receives
        // an empty body.
        if (stockCountMonthly.UpdateStockCount(dbUtil, conn, documentId, invId, StaffId))
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"1\", \"documentId\":\"" + stockCountMonthly.DocumentId + "\", \"shopId\":\"" + stockCountMonthly.ShopId + "\"}");
        }        
    }

    /// <summary>
    /// LoadData is a core module to get all data of stock count document and
    /// then generate JSON to display as table form
    /// </summary>
    protected void LoadData()
    {

        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));


        //Check receipt document in current month must be approved.
        StockCountMonthly objStockCountMonthly = new StockCountMonthly(invId);

        // Lists receipt documents of the month that stop the count. If there are any, they are
        // serialized and returned as JSON instead of count data.
        List<Document> docList = objStockCountMonthly.checkReceiptDocument(conn, cYear, cMonth, langId);

        if (docList.Count == 0)
        {
            //Cal date range in month
            DateTime dateFrom = new DateTime(cYear, cMonth, 1);
            DateTime dateTo = new DateTime(cYear, cMonth, DateTime.DaysInMonth(cYear, cMonth));
            //Check Date Hold
            StockCountMonthly stockCountMonthly = new StockCountMonthly(invId, dateTo);

            //Get all material
            InventoryStockCount.Material material = new InventoryStockCount.Material();
            material.DocumentTypeID = 7;
            material.DocumentTypeIdStr = "22,23";
            // True when the month's count document has already been approved. An approved month
            // only gets a read-only message.
            Boolean flag = stockCountMonthly.CheckMonthlyDocIsApprove(dbUtil, conn);
            // Counting is allowed from the last day of the month onward. Today is compared at
            // midnight, so the last day itself qualifies.
            if (DateTime.Today >= dateTo)// หยุดนับสต๊อดสินค้าตามวันที่กำหนด
            {
                if (!flag)
                {
                    // A nonzero DocumentId means a count document already exists for the month. It
                    // is recalculated and then listed from its stored lines.
                    if (stockCountMonthly.DocumentId != 0)
                    {
                        //Recalculate data if stock count is not approved
                        if (!flag)
                        {
                            // Refreshes the stored system amounts from the live stock data before
                            // the list is read, so the page shows current summaries beside the
                            // saved counts.
                            RecalculateStockCount(invId, stockCountMonthly.DocumentId, StaffId);
                        }
                        List<InventoryStockCount.Material> materialList = material.MaterialMonthlyList(dbUtil, conn, invId, stockCountMonthly.DocumentId);
                        GenerateXMLData(materialList, material.Remark, stockCountMonthly.DocumentId, stockCountMonthly.DocumentStatus);
                    }
                    else
                    {
                        // No document exists yet. The month's stock data is loaded and saved as a
                        // new document.
                        GetMonthlyStockCountColumn();
                        GetMonthlyStockData(dateFrom, dateTo);

                        if (dtStockCountData.Rows.Count > 0)
                        {

                            if (SaveStockCountMaterial())
                            {
                                // After a successful save the whole lookup runs again with fresh
                                // objects, so the answer is built from the stored document.
                                LoadData();
                            }
                        }
                        else
                        {
                            // No materials have stock for the month, so the empty found:false
                            // answer is sent.
                            GenerateXMLData();
                        }
                    }
                }
                else
                {
                    Response.Clear();
                    Response.ContentType = "application/json";
                    Response.Write("{\"approve\":\"1\", " +
                                    "\"mesg\":\"คุณได้ทำการอนุมัติการนับสต๊อกรายเดือนแล้ว คุณจะไม่สามารถแก้ไขข้อมูลได้.\"}");
                }
            }
            else
            {
                Response.Clear();
                Response.ContentType = "application/json";
                // Before the month's last day the client only gets lastdayOfMonth false.
                Response.Write("{\"lastdayOfMonth\":false}");
            }
        }
        else
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string strJson = js.Serialize(docList);

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(strJson);
        }
    }

    /// <summary>
    /// Cancels the stock count document given in the request, as document type 7 for the shop and
    /// staff. On success it answers cancel 1 with a message, and on failure it answers the empty
    /// object "{}".
    /// </summary>
    protected void CancelDocument()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));

        CancelDocument cancelDocument = new CancelDocument(documentId, invId,7, StaffId);

        StringBuilder jsonBuilder = new StringBuilder();
        jsonBuilder.Append("{");
        if (cancelDocument.CancelStockCountDocument(dbUtil, conn))
        {
            jsonBuilder.Append("\"cancel\":\"1\", \"msg\":\"ยกเลิกการนับสต๊อกเรียบร้อย...\"");
        }
        jsonBuilder.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(jsonBuilder.ToString());
    }

    /// <summary>
    /// Check docuemnt is the stock transfer document
    /// </summary>
    private bool CheckTransferDocument(int shopId, int currYear, int currMonth)
    {
        bool isDoc = false;
        // The check is made for the month after the one being counted. Month 12 rolls over to
        // month 1 of the next year.
        DateTime newDate = new DateTime(currYear, currMonth, 1);
        if (currMonth == 12)
        {
            newDate = new DateTime(currYear + 1, 1, 1);
        }
        else
        {
            newDate = new DateTime(currYear, currMonth + 1, 1);
        }
        // Counts approved (status 2) documents of type 10 for the shop dated in that following
        // month. A count above zero means one exists.
        MySqlCommand cmd = new MySqlCommand(" SELECT COUNT(DocumentID) " +
                                         " FROM Document " +
                                         " WHERE DocumentTypeID=10 " +
                                         " AND ShopID=@shopId " +
                                         " AND DocumentYear=@documentYear " +
                                         " AND DocumentMonth=@documentMonth" +
                                         " AND DocumentStatus=2", conn);
        cmd.Parameters.AddWithValue("@shopId", shopId);
        cmd.Parameters.AddWithValue("@documentYear", newDate.Year);
        cmd.Parameters.AddWithValue("@documentMonth", newDate.Month);

        MySqlDataReader reader = cmd.ExecuteReader();
        if (reader.Read())
        {
            if (reader.GetInt32(0) > 0)
            {
                isDoc = true;
            }
        }

        // The reader has to be closed before the shared connection runs its next command, because
        // a MySQL connection allows only one open reader.
        reader.Close();

        return isDoc;
    }

    /// <summary>
    /// MonthltStock function to approve stock count document.
    /// </summary>
    protected Boolean MonthlyStock()
    {
        string msg = "";
        // Unlike SaveData, the remark is passed on exactly as received, with nothing removed.
        string remark = Request.Params.Get("remark");
        int invId = int.Parse(Request.Params.Get("invId"));
        int StaffId = int.Parse(Request.Params.Get("StaffID"));
        int cYear = Convert.ToInt32(Request.Params.Get("cYear"));
        int cMonth = Convert.ToInt32(Request.Params.Get("cMonth"));
        DateTime dateTo = new DateTime(cYear, cMonth, DateTime.DaysInMonth(cYear, cMonth));
        // Application.Lock makes approvals run one at a time across all requests. Both branches
        // below release it before returning.
        Application.Lock();
        DataTable dtDetail = new DataTable();
        InvClass inv = new InvClass();
        // Runs the library's monthly stock routine for the month-end month and year. The shop id
        // is passed twice and the staff id once, and msg receives any error text.
        if (inv.MonthlyStock(ref msg, ref dtDetail, 1, invId, dateTo.Month, dateTo.Year, true, "", invId, StaffId, remark, conn))
        {
            StockCountMonthly stockCountMonthly = new StockCountMonthly(invId);
            // After a successful run, the month's count document is marked as approved by the
            // staff member.
            stockCountMonthly.UpdateApproveByStockDocument(conn, cYear, cMonth, StaffId);
            Application.UnLock();
            return true;
        }
        else
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar, "MonthlyStock",
                              "MonthlyStock", msg);
            Application.UnLock();
            return false;
        }
    }

    /// <summary>
    /// Getting a stock count column
    /// </summary>
    protected void GetMonthlyStockCountColumn()
    {
        // Loads the column layout that GetMonthlyStockData needs, so it must be called first.
        dtStockCountColumn = StockCardModule.StockCountColumn(dbUtil, conn);        
    }

    /// <summary>
    /// Getting a data to display a stock count value
    /// </summary>
    /// <param name="dateFrom">Date from</param>
    /// <param name="dateTo">Date to</param>
    protected void GetMonthlyStockData(DateTime dateFrom, DateTime dateTo)
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        // Fills dtStockCountData for the shop from the request over the given range. It replaces
        // any data from an earlier call in the same request.
        dtStockCountData = StockCardModule.MonthlyStockCountViewDetail(dbUtil, conn, dtStockCountColumn, invId, dateFrom, dateTo, 1, 1, 1, 1, "1");        
    }

    /// <summary>
    /// GenerateXMLData for calling when page load and display all items rule through with
    /// stock count column and material group. Then the system will generate a tablue of data for display.
    /// and a part.
    /// </summary>
    protected void GenerateXMLData()
    {
        StringBuilder JsonBuilder = new StringBuilder();

        JsonBuilder.Append("{");
        // Paging fields are fixed, with total and records left empty.
        JsonBuilder.Append("\"page\":\"1\",\"total\":\"\",\"records\":\"\",");

        if (dtStockCountData.Rows.Count > 0)
        {
            JsonBuilder.Append("\"rows\":[");
            
            for (int i = 0; i <= dtStockCountData.Rows.Count - 1; i++)
            {
                decimal calResult = 0;                
                string mcountamount = "";
                // The raw Summary in the small unit is sent as unitSmallAmount, next to its value
                // converted into the count unit.
                decimal unitSmallAmount = Convert.ToDecimal(dtStockCountData.Rows[i]["Summary"]);

                calResult = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");      
                mcountamount = calResult.ToString(formatClass.MaterialQtyFormat, culture);

                string mdiffdisplay = "";

                JsonBuilder.Append("{");
                JsonBuilder.Append("\"id\":\"" + (i + 1) + "\",");
                // Quotes, apostrophes and tabs are removed because the text goes into the JSON
                // string without escaping.
                JsonBuilder.Append("\"mcode\": \"" + dtStockCountData.Rows[i]["MaterialCode"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                JsonBuilder.Append("\"mname\":\"" + dtStockCountData.Rows[i]["MaterialName"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                JsonBuilder.Append("\"summary\":\"" + calResult.ToString(formatClass.MaterialQtyFormat, culture)  + "\",");
                JsonBuilder.Append("\"unitSmallAmount\":\"" + unitSmallAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                // For rows that were never saved, the count and the remaining amount both default
                // to the converted summary.
                JsonBuilder.Append("\"mcountremain\":\"" + mcountamount + "\",");
                JsonBuilder.Append("\"mcountamount\":\"" + mcountamount + "\",");
                // Nothing has been counted yet, so both difference fields are empty.
                JsonBuilder.Append("\"mdiffdisplay\":\"" + mdiffdisplay + "\",");
                JsonBuilder.Append("\"mdiff\":\"" + "" + "\",");
                JsonBuilder.Append("\"munit\":\"" + dtStockCountData.Rows[i]["StockCountUnitName"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                JsonBuilder.Append("\"mcostperunit\":\"" + "" + "\",");
                JsonBuilder.Append("\"mtotalcost\":\"" + "" + "\",");
                JsonBuilder.Append("\"mid\":\"" + dtStockCountData.Rows[i]["MaterialID"].ToString() + "\",");
                JsonBuilder.Append("\"munitlargeid\":\"" + dtStockCountData.Rows[i]["UnitLargeID"].ToString() + "\",");
                JsonBuilder.Append("\"countunitid\":\"" + dtStockCountData.Rows[i]["UnitSmallID"].ToString() + "\",");
                // Status 0 and id 0 mark the row as not belonging to any saved document.
                JsonBuilder.Append("\"documentStatus\":0,\"documentId\":0");
                JsonBuilder.Append("}");

                // A comma is added after every row except the last, which keeps the array valid
                // JSON.
                if (i < dtStockCountData.Rows.Count - 1)
                {
                    JsonBuilder.Append(",");
                }
            }
            // The rows array is closed here, and the object gets an empty remark and found true.
            JsonBuilder.Append("],\"remark\":\"" + "" + "\", \"found\":true");
        }
        else
        {
            JsonBuilder.Append("\"found\":false");
        }
        // Both branches end with document status 0 and id 0, so the client treats the data as
        // unsaved.
        JsonBuilder.Append(",\"documentStatus\":0,\"documentId\":0}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(JsonBuilder.ToString());
    }

    /// <summary>
    /// GenerateXMLData for displaying a material group and create some stock count nubmer
    /// and display in the table of page. This function use for make a JSON format for display
    /// in a table of the screen.
    /// </summary>
    /// <param name="materialList">Material list in the selected document</param>
    /// <param name="remark">remark of document</param>
    /// <param name="documentId">Document id in selected document</param>
    /// <param name="documentStatus">Document status</param>
    protected void GenerateXMLData(List<InventoryStockCount.Material> materialList, string remark, int documentId, int documentStatus)
    {
        StringBuilder jsonBuilder = new StringBuilder();

        jsonBuilder.Append("{");
        jsonBuilder.Append("\"page\":1,\"total\":0,\"records\":0,");

        if (materialList.Count > 0)
        {
            jsonBuilder.Append("\"rows\":[");

            for (int i = 0; i <= materialList.Count - 1; i++)
            {
                // Both strings are formatted first and then changed below, depending on whether
                // the material was counted and on the sign of the difference.
                string mcountamount = materialList[i].MaterialAmount.ToString(formatClass.MaterialQtyFormat, culture);
                string diffamt = materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                // A count of -1 or less means the material was not counted. The count and
                // difference are shown blank, and UnitSmallAmount is set to 0 on the list item
                // itself.
                if (materialList[i].MaterialAmount <= -1)
                {
                    mcountamount = "";
                    diffamt = "";
                    materialList[i].UnitSmallAmount = 0;
                }
                else if (materialList[i].DiffAmount > 0)
                {
                    // A positive difference gets a leading "+". For example, 3 shows as "+3" in
                    // the number format.
                    diffamt = "+" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                }
                else if (materialList[i].DiffAmount < 0)
                {
                    // A negative difference is wrapped in a span element so the client can style
                    // it.
                    diffamt = "<span>" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
                }

                jsonBuilder.Append("{");
                jsonBuilder.Append("\"id\":" + (i + 1) + ",");
                jsonBuilder.Append("\"mcode\": \""+ materialList[i].MaterialCode.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t",string.Empty).Trim() +"\",");
                jsonBuilder.Append("\"mname\":\"" + materialList[i].MaterialName.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                // Both summary and mcountremain come from ProductDiscountAmount, which holds the
                // system amount here.
                jsonBuilder.Append("\"summary\":\"" + materialList[i].ProductDiscountAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                jsonBuilder.Append("\"unitSmallAmount\":\"" + materialList[i].UnitSmallAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                jsonBuilder.Append("\"mcountremain\":\"" + materialList[i].ProductDiscountAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                jsonBuilder.Append("\"mcountamount\":\"" + mcountamount + "\",");
                jsonBuilder.Append("\"mdiffdisplay\":\"" + diffamt + "\",");
                // mdiff always carries the plain formatted difference, even for uncounted rows
                // whose display text is blank.
                jsonBuilder.Append("\"mdiff\":\"" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                jsonBuilder.Append("\"munit\":\"" + materialList[i].MaterialUnitName + "\",");
                jsonBuilder.Append("\"mcostperunit\":\"" + "" + "\",");
                jsonBuilder.Append("\"mtotalcost\":\"" + "" + "\",");
                jsonBuilder.Append("\"mid\":\"" + materialList[i].MaterialId.ToString() + "\",");
                jsonBuilder.Append("\"munitlargeid\":\"" + materialList[i].MaterialUnitLargeId.ToString() + "\",");
                jsonBuilder.Append("\"countunitid\":\"" + materialList[i].MaterialUnitSmallId.ToString() + "\",");
                jsonBuilder.Append("\"documentStatus\":\"" + materialList[i].DocumentStatus + "\", ");
                jsonBuilder.Append("\"documentId\":\"" + materialList[i].DocumentId + "\"");
                jsonBuilder.Append("}");

                if (i < materialList.Count - 1)
                {
                    jsonBuilder.Append(",");
                }
            }
            // When the list is empty, no rows key is written, but found is still true.
            jsonBuilder.Append("],");
        }
        // A null remark is replaced by an empty string so the Replace calls below do not throw.
        if (remark == null)
        {
            remark = "";
        }
        // The remark is stripped of apostrophes, tabs and newlines and then JSON-escaped. The
        // status and id are written as numbers, while the rows carry them as strings.
        jsonBuilder.Append("\"remark\":\"" + HttpUtility.JavaScriptStringEncode(remark.Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Trim()) + "\", \"found\":true,\"documentStatus\":" + documentStatus + ",\"documentId\":" + documentId);
        jsonBuilder.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(jsonBuilder.ToString());
    }

    /// <summary>
    /// Looks up the staff member who approved the type 10 transfer document pointing at this
    /// document. The LEFT JOIN turns a missing staff member into empty strings, and a document
    /// without such a transfer gives a Staffs object that was only constructed.
    /// </summary>
    private Staffs getApproveStaff(int refDocId, int refShopId)
    {
        Staffs staffData = new Staffs();
        string sql = "SELECT b.StaffCode, b.StaffFirstName, b.StaffLastName " +
                     " FROM  Document a " +
                     " LEFT JOIN Staffs b " +
                     " ON a.ApproveBy=b.StaffID " +
                     " WHERE a.DocumentIDRef=@refDocId" +
                     " AND a.DocIDRefShopID=@refShopId" +
                     " AND a.DocumentTypeID=10 AND a.DocumentStatus=2";

        MySqlCommand cmd = new MySqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("@refDocId", refDocId);
        cmd.Parameters.AddWithValue("@refShopId", refShopId);
        MySqlDataReader reader = cmd.ExecuteReader();
        if (reader.Read())
        {
            // DBNull checks keep the fields empty when the joined staff row is missing.
            staffData.StaffCode = (reader["StaffCode"] != DBNull.Value ? reader.GetString("StaffCode") : "");
            staffData.StaffFirstName = (reader["StaffFirstName"] != DBNull.Value ? reader.GetString("StaffFirstName") : "");
            staffData.StaffLastName = (reader["StaffLastName"] != DBNull.Value ? reader.GetString("StaffLastName") : "");
        }
        reader.Close();

        return staffData;
    }

    /// <summary>
    /// Returns the last update time of the approved transfer document referencing this document, or
    /// DateTime.MinValue when none exists or the value is null.
    /// </summary>
    private DateTime getTransferApproveDate(int refDocId, int refDocShopId)
    {
        DateTime dateTime = DateTime.MinValue;
        string sql = "SELECT UpdateDate FROM Document " +
                     " WHERE DocumentIDRef=@refDocId" +
                     " AND DocIDRefShopID=@refDocShopId" +
                     " AND DocumentTypeID=10 AND DocumentStatus=2";

        MySqlCommand cmd = new MySqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("@refDocId", refDocId);
        cmd.Parameters.AddWithValue("@refDocShopId", refDocShopId);
        MySqlDataReader reader = cmd.ExecuteReader();
        if (reader.Read())
        {
            // UpdateDate is the only selected column, so index 0 reads it.
            dateTime = (reader["UpdateDate"] != DBNull.Value ? reader.GetDateTime(0) : dateTime);
        }
        reader.Close();
        return dateTime;
    }

    /// <summary>
    /// GetHistoryXMLData to display a stock count history with format JSON.
    /// </summary>
    /// <param name="stockCountHistoryList">Stock count history list.</param>
    protected void GenerateHistoryXMLData(List<StockCountHistory> stockCountHistoryList)
    {
        StringBuilder jsonBuilder = new StringBuilder();

        jsonBuilder.Append("{");
        // Paging fields are fixed. The rows array is written even when the list is empty, which
        // gives "rows":[].
        jsonBuilder.Append("\"page\":\"1\",\"total\":\"1\",\"records\":\"\",");
        jsonBuilder.Append("\"rows\":[");

        if (stockCountHistoryList.Count > 0)
        {
            // Declared outside the loop, so a status other than 1, 2 or 99 keeps the previous
            // row's value, or an empty string on the first row.
            string mstatus = "";
            for (int i = 0; i <= stockCountHistoryList.Count - 1; i++)
            {
                if (stockCountHistoryList[i].DocumentStatus.ToString() == "1")
                {
                    mstatus = "1";
                }
                else if (stockCountHistoryList[i].DocumentStatus.ToString() == "2")
                {
                    mstatus = "2";
                }
                else if (stockCountHistoryList[i].DocumentStatus.ToString() == "99")
                {
                    mstatus = "99";
                }

                string approveDate;
                // The approval date is queried twice per row, and getApproveStaff adds a third
                // query, so each history row costs three round trips.
                if (getTransferApproveDate(stockCountHistoryList[i].DocumentId, stockCountHistoryList[i].ShopId) > DateTime.MinValue)
                {
                    approveDate = getTransferApproveDate(stockCountHistoryList[i].DocumentId, stockCountHistoryList[i].ShopId).ToString(formatClass.FullDateTimeFormat, culture);
                }
                else
                {
                    approveDate = "-";
                }

                // The approving staff member is the one on the transfer document, not the staff
                // member who made the count.
                Staffs staff = getApproveStaff(stockCountHistoryList[i].DocumentId, stockCountHistoryList[i].ShopId);

                jsonBuilder.Append("{");
                jsonBuilder.Append("\"id\" : \"" + (i + 1).ToString() + "\",");
                jsonBuilder.Append("\"countdate\": \"" + stockCountHistoryList[i].DocumentDate.ToString(formatClass.FullDateFormat, culture) + "\",");
                jsonBuilder.Append("\"updateDate\": \"" + approveDate + "\",");
                // The name is joined from code, first and last name with single spaces, and
                // written without escaping.
                jsonBuilder.Append("\"staffname\":\"" + stockCountHistoryList[i].StaffCode + " " + stockCountHistoryList[i].StaffFirstName + " " + stockCountHistoryList[i].StaffLastName + "\",");
                jsonBuilder.Append("\"approveStaffName\":\"" + staff.StaffCode + " " + staff.StaffFirstName + " " + staff.StaffLastName + "\",");
                jsonBuilder.Append("\"status\":\"" + mstatus + "\",");
                jsonBuilder.Append("\"documentId\":\"" + stockCountHistoryList[i].DocumentId.ToString() + "\",");
                jsonBuilder.Append("\"inv\":\"" + stockCountHistoryList[i].ShopId.ToString() + "\",");
                jsonBuilder.Append("\"documentStatus\":\"" + mstatus + "\",");
                // ToShortDateString uses the server thread's culture, not the culture from
                // formatClass.
                jsonBuilder.Append("\"stock_date_hide\":\"" + stockCountHistoryList[i].DocumentDate.ToShortDateString() + "\",");
                // The remark gets the same stripping and JSON escaping as in the detail view.
                jsonBuilder.Append("\"remark\":\"" + HttpUtility.JavaScriptStringEncode(stockCountHistoryList[i].Remark.Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Trim()) + "\"");                
                jsonBuilder.Append("}");

                if (i < stockCountHistoryList.Count - 1)
                {
                    jsonBuilder.Append(",");
                }
            }
        }

        jsonBuilder.Append("]");
        jsonBuilder.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(jsonBuilder.ToString());
    }
}
