/*
 * Drives the monthly stock count page over HTTP and checks its JSON answers. Call fills in default
 * query values and parses the reply, and Row, Text and DocumentId pick fields out of it. Each test
 * works on its own invId, so the counts one test creates, saves, approves or cancels stay apart
 * from the others. Several tests chain calls in which a later request reads what an earlier one
 * wrote, so their order of calls matters.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Xunit;

/// <summary>
/// Calls the page served by ./run.sh test as the stock count screen does and reads its JSON.
/// Each test has its own shops of tests/data.sql, whose January 2026 leaves Coffee 2.50 boxes and Milk 1.50 packs.
/// </summary>
public class MonthlyStockDataXMLTests
{
    /// <summary>
    /// One client is shared by all tests, and each request waits on .Result.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Requests the page; langId, StaffID, cMonth and cYear default to 2, 1, 1 and 2026.
    /// </summary>
    private static JsonElement Call(string query)
    {
        // A default is added only when the key followed by '=' is absent, e.g.
        // "action=load&invId=1&cMonth=2" gains "&langId=2&StaffID=1&cYear=2026" but keeps month 2.
        foreach (string pair in new[] { "langId=2", "StaffID=1", "cMonth=1", "cYear=2026" })
        {
            if (!query.Contains(pair.Split('=')[0] + "="))
            {
                query += "&" + pair;
            }
        }
        // Blocking on .Result means a failing request reaches the test as an AggregateException.
        string json = client.GetStringAsync("http://127.0.0.1:8080/Inventory/DataXML/MonthlyStockDataXML.aspx?" + query).Result;
        return JsonDocument.Parse(json).RootElement;
    }

    private static string Row(JsonElement answer, int index, string name)
    {
        return answer.GetProperty("rows")[index].GetProperty(name).GetString();
    }

    private static string Text(JsonElement answer, string name)
    {
        return answer.GetProperty(name).GetString();
    }

    private static int DocumentId(JsonElement answer)
    {
        return answer.GetProperty("documentId").GetInt32();
    }

    [Fact]
    public void LoadMakesTheMonthsCountOnce()
    {
        // A 501-character remark makes the load answer save "0"; the next load shows Coffee at
        // 2.50 with no count and Milk at 1.50, and a further load returns the same documentId, so
        // loading reuses the pending count.
        Assert.Equal("0", Text(Call("action=load&invId=1&remark=" + new string('x', 501)), "save"));
        JsonElement count = Call("action=load&invId=1");
        Assert.Equal("2.50", Row(count, 0, "summary"));
        Assert.Equal("", Row(count, 0, "mcountamount"));
        Assert.Equal("1.50", Row(count, 1, "summary"));
        Assert.Equal(DocumentId(count), DocumentId(Call("action=load&invId=1")));
    }

    [Fact]
    public void LoadAnswersPendingReceiptsAndMonthsNotOver()
    {
        // For invId 2 the load answers an array whose first document is named Receipt in language
        // 2; a load for the year after the current one answers lastdayOfMonth false.
        Assert.Equal("Receipt", Text(Call("action=load&invId=2")[0], "DocumentTypeName"));
        JsonElement notOver = Call("action=load&invId=1&cYear=" + (DateTime.Today.Year + 1));
        Assert.False(notOver.GetProperty("lastdayOfMonth").GetBoolean());
    }

    [Fact]
    public void PageChangeAnswersTheMonthsMaterials()
    {
        JsonElement page = Call("action=pageChange&invId=1");
        Assert.True(page.GetProperty("found").GetBoolean());
        Assert.Equal("M002", Row(page, 1, "mcode"));
        Assert.Equal("1.50", Row(page, 1, "mcountamount"));
    }

    [Fact]
    public void UpdateStockCountAnswersTheDifference()
    {
        int documentId = DocumentId(Call("action=load&invId=6"));
        string update = "action=updateStockCount&invId=6&documentId=" + documentId + "&materialId=1&unitLargeId=1&summaryAmount=2.5&countAmount=";
        // With the system amount at 2.5, a count of 3 gives +0.50 and a count of 2.5 gives 0.00; a
        // count of -1 shows as 0.00 with a difference of -2.50 wrapped in a span, and the reloaded
        // count is 0.00.
        Assert.Equal("+0.50", Text(Call(update + "3"), "diffAmount"));
        Assert.Equal("0.00", Text(Call(update + "2.5"), "diffAmount"));
        JsonElement negative = Call(update + "-1");
        Assert.Equal("0.00", Text(negative, "countAmount"));
        Assert.Equal("<span>-2.50</span>", Text(negative, "diffAmount"));
        Assert.Equal("0.00", Row(Call("action=load&invId=6"), 0, "mcountamount"));
    }

    [Fact]
    public void SaveKeepsTheRemark()
    {
        int documentId = DocumentId(Call("action=load&invId=7"));
        // The '+' in the query arrives as a space, so the remark reads back as "shelf 2".
        Assert.Equal("1", Text(Call("action=save&invId=7&documentId=" + documentId + "&remark=shelf+2"), "save"));
        Assert.Equal("shelf 2", Text(Call("action=load&invId=7"), "remark"));
    }

    [Fact]
    public void CancelDocumentEndsThePendingCount()
    {
        int documentId = DocumentId(Call("action=load&invId=3"));
        Assert.Equal("1", Text(Call("action=cancelDocument&invId=3&documentId=" + documentId), "cancel"));
        // After a cancel the next load makes a new count, and cancelling the old id again answers
        // an empty object.
        Assert.NotEqual(documentId, DocumentId(Call("action=load&invId=3")));
        Assert.Empty(Call("action=cancelDocument&invId=3&documentId=" + documentId).EnumerateObject());
    }

    [Fact]
    public void ApproveCarriesCountedAmountsForward()
    {
        int documentId = DocumentId(Call("action=load&invId=4"));
        // Only Coffee is counted, 2 against 2.5; after approval January has no rows, and February
        // starts from Coffee 2.00 and from the uncounted Milk at its system amount 1.50.
        Call("action=updateStockCount&invId=4&documentId=" + documentId + "&materialId=1&unitLargeId=1&summaryAmount=2.5&countAmount=2");
        Assert.Equal("1", Text(Call("action=approve&invId=4&documentId=" + documentId), "approve"));
        Assert.False(Call("action=load&invId=4").TryGetProperty("rows", out _));
        JsonElement february = Call("action=load&invId=4&cMonth=2");
        Assert.Equal("2.00", Row(february, 0, "summary"));
        Assert.Equal("1.50", Row(february, 1, "summary"));
    }

    [Fact]
    public void AutoTransferCountsEveryMaterialAtTheSystemsAmount()
    {
        Assert.Equal("0", Text(Call("action=autoTransfer&invId=5&documentId=0&remark=" + new string('x', 501)), "save"));
        string remark = "box \"B\" \\ 2";
        // The remark holds quotes and a backslash, so the history and detail answers must carry it
        // through JSON unchanged; an unknown invId 99 answers an empty object.
        Assert.Equal("1", Text(Call("action=autoTransfer&invId=5&documentId=0&remark=" + Uri.EscapeDataString(remark)), "approve"));
        JsonElement history = Call("action=history&invId=5&dateFrom=1&monthFrom=1&yearFrom=2026&dateTo=31&monthTo=1&yearTo=2026");
        Assert.Equal(remark, Row(history, 0, "remark"));
        Assert.Equal(remark, Text(Call("action=historyDetail&invId=5&documentStatus=2&documentId=" + Row(history, 0, "documentId")), "remark"));
        Assert.Equal("2.50", Row(Call("action=load&invId=5&cMonth=2"), 0, "summary"));
        Assert.Empty(Call("action=autoTransfer&invId=99&documentId=0").EnumerateObject());
    }

    [Fact]
    public void CarriedForwardMonthIsNotApprovedAgain()
    {
        Call("action=autoTransfer&invId=9&documentId=0");
        // Once the month is carried forward, both approve and autoTransfer answer -2; invId 12
        // answers save "0".
        Assert.Equal("-2", Text(Call("action=approve&invId=9&documentId=0"), "approve"));
        Assert.Equal("-2", Text(Call("action=autoTransfer&invId=9&documentId=0"), "approve"));
        Assert.Equal("0", Text(Call("action=autoTransfer&invId=12&documentId=0"), "save"));
    }

    [Fact]
    public void GetCountDateAnswersTheLastCarryForward()
    {
        JsonElement never = Call("action=getCountDate&invId=8");
        Assert.Equal("0", Text(never, "isLastCount"));
        // With no carry forward yet, lastCountMonth is the month before today's, so this check
        // depends on the date the test runs.
        Assert.Equal(DateTime.Today.AddMonths(-1).Month.ToString(), Text(never, "lastCountMonth"));
        Call("action=autoTransfer&invId=8&documentId=0");
        JsonElement carried = Call("action=getCountDate&invId=8");
        Assert.Equal("1", Text(carried, "isTransfer"));
        // After January is carried forward, the answer dates the carry forward 01/02/2026 and
        // moves lastCountMonth to 2.
        Assert.Equal("01/02/2026", Text(carried, "lastTransfer"));
        Assert.Equal("2", Text(carried, "lastCountMonth"));
    }

    [Fact]
    public void HistoryListsTheCountsNewestFirst()
    {
        int january = DocumentId(Call("action=load&invId=10"));
        Call("action=save&invId=10&documentId=" + january + "&remark=january");
        Call("action=approve&invId=10&StaffID=2&documentId=" + january);
        // February's first count is cancelled and a second one is loaded, so the history holds
        // three rows: the new pending February count, the cancelled one (99), then the approved
        // January count.
        Call("action=cancelDocument&invId=10&documentId=" + DocumentId(Call("action=load&invId=10&cMonth=2")));
        int february = DocumentId(Call("action=load&invId=10&cMonth=2"));

        string range = "action=history&invId=10&dateFrom=1&monthFrom=1&yearFrom=2026&dateTo=28&monthTo=2&yearTo=2026";
        JsonElement history = Call(range);
        Assert.Equal(february.ToString(), Row(history, 0, "documentId"));
        Assert.Equal("1", Row(history, 0, "status"));
        Assert.Equal("99", Row(history, 1, "status"));
        Assert.Equal("31/01/2026", Row(history, 2, "countdate"));
        Assert.Equal("S01 Somchai Jaidee", Row(history, 2, "staffname"));
        Assert.Equal("S02 Anna Smith", Row(history, 2, "approveStaffName"));
        Assert.NotEqual("-", Row(history, 2, "updateDate"));
        Assert.Equal("january", Row(history, 2, "remark"));
        // A range that covers only March finds none of these counts.
        Assert.Equal(0, Call(range.Replace("monthFrom=1", "monthFrom=3").Replace("monthTo=2", "monthTo=3")).GetProperty("rows").GetArrayLength());
    }

    [Fact]
    public void HistoryDetailShowsUncountedMaterialsAsCarriedForward()
    {
        int documentId = DocumentId(Call("action=load&invId=11"));
        Call("action=updateStockCount&invId=11&documentId=" + documentId + "&materialId=1&unitLargeId=1&summaryAmount=2.5&countAmount=2");
        Call("action=save&invId=11&documentId=" + documentId + "&remark=done");
        string detail = "action=historyDetail&invId=11&documentId=" + documentId + "&documentStatus=";
        // While the count is pending, the uncounted Milk line shows an empty count.
        Assert.Equal("", Row(Call(detail + "1"), 1, "mcountamount"));

        Call("action=approve&invId=11&documentId=" + documentId);
        JsonElement approved = Call(detail + "2");
        // After approval Coffee shows 2 - 2.5 = -0.50 wrapped in a span, and the uncounted Milk
        // shows its system amount 1.50 as counted with no difference.
        Assert.Equal("<span>-0.50</span>", Row(approved, 0, "mdiffdisplay"));
        Assert.Equal("1.50", Row(approved, 1, "mcountamount"));
        Assert.Equal("0.00", Row(approved, 1, "mdiff"));
        Assert.Equal("9.00", Row(approved, 1, "unitSmallAmount"));
        Assert.Equal("done", Text(approved, "remark"));
    }

    [Fact]
    public void PageLoadErrorsAreLogged()
    {
        // The log is in the web project's LogFiles folder, four levels above the test's output
        // directory; deleting it first means the check sees only this request's line.
        string log = Path.Combine(AppContext.BaseDirectory, "../../../../src/Web/LogFiles/StockCountMonthly.txt");
        if (File.Exists(log))
        {
            File.Delete(log);
        }
        // A request with langId=0 is expected to write a log line that contains PageLoad.
        Call("action=getCountDate&invId=1&langId=0");
        Assert.Contains("PageLoad", File.ReadAllText(log));
    }
}
