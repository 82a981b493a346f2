/*
 * Tests the questionnaire data access and pages against the example site and its database: the
 * stored procedure call, the rendered form and script, the embedded resources, and the post back
 * that stores answers. Requests share one cookie jar, so every call in a test uses the same
 * ASP.NET session. Submit reads the rendered form and posts it with chosen answers, and Post
 * resends it and parses the grid into rows keyed by column header.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using DataAccess;
using IQFormsScripts;
using Xunit;

/// <summary>
/// The page tests run against the example site that `./build.sh test` starts.
/// </summary>
public class IQFormsScriptsTests
{
    /// <summary>
    /// Four directories above the test binaries; the local files that are compared with what the
    /// site serves are found from here.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    private readonly CookieContainer cookies = new CookieContainer();
    private readonly HttpClient client;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts with an empty cookie jar and
    /// a fresh session.
    /// </summary>
    public IQFormsScriptsTests()
    {
        client = new HttpClient(new HttpClientHandler { CookieContainer = cookies })
        {
            BaseAddress = new Uri(ConfigurationManager.AppSettings["SiteUrl"])
        };
    }

    private string Get(string url)
    {
        // Blocks on the request; a non-success status makes GetStringAsync fail, which surfaces
        // here as an exception.
        return client.GetStringAsync(url).Result;
    }

    [Fact]
    public void GetOracleDataSetCallsTheProcedureByName()
    {
        CDataConnection conn = new CDataConnection();
        conn.Connect(ConfigurationManager.ConnectionStrings["IQForms"].ConnectionString, CDataConnection.NETDBConType.NETCON_ORACLE, false);
        CDataParameterList parameters = new CDataParameterList("", "", 0);
        // The int 1 picks the long overload, so the call becomes SELECT * FROM
        // PCK_QUESTIONNAIRES.GetModuleTopicRS("pi_nMID" => @pi_nMID).
        parameters.AddInputParameter("pi_nMID", 1);
        long status;
        string message;

        DataSet ds = new CDataSet().GetOracleDataSet(conn, "PCK_QUESTIONNAIRES.GetModuleTopicRS", parameters, out status, out message);
        Assert.Equal(0, status);
        Assert.Equal(new[] { "Smoking", "Health" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["TOPIC_TITLE"]));

        ds = new CDataSet().GetOracleDataSet(conn, "PCK_QUESTIONNAIRES.NoSuchProcedure", new CDataParameterList("", "", 0), out status, out message);
        Assert.Null(ds);
        Assert.NotEqual(0, status);
        // PostgreSQL folds the unquoted function name to lower case, so the error message names
        // nosuchprocedure.
        Assert.Contains("nosuchprocedure", message);
    }

    [Fact]
    public void RendersTheSampleModuleWithItsScript()
    {
        string html = Get("Default.aspx?mid=1");

        Assert.Contains("<h2>Intake screening</h2>", html);
        Assert.Contains("<legend>Smoking</legend>", html);
        Assert.Contains("<legend>Health</legend>", html);
        Assert.Contains("id=\"q3\"><label class=\"question-text\">Which of these have you had this week?</label>", html);
        // Option values carry the answer text and its response id between pipes, matching
        // data-rid; the post back test shows how these values and the control names become rows.
        Assert.Contains("<input type=\"radio\" name=\"grpRadio_q1_1_1_1\" value=\"No|2||0|\" data-rid=\"2\">No", html);
        Assert.Contains("<input type=\"checkbox\" name=\"grpCheck_q3_1_2_3\" value=\"Fever|6||0|\" data-rid=\"6\">Fever", html);
        Assert.Contains("<select class=\"form-control\" name=\"grpSelect_q2_1_1_2_3\" data-rid=\"3\"><option value=\"\">", html);
        Assert.Contains("<option value=\"More than 10|3\">More than 10</option>", html);
        Assert.Contains("<input type=\"text\" class=\"form-control\" name=\"grpCtrlText_q4_1_2_4_7\" data-rid=\"7\">", html);
        // The script must come out exactly, tab included: rid 1 being checked shows q2, and rid 7
        // gets a phone mask.
        Assert.Contains("question.setQoptions('{\"skipPattern\": [{\"rid\":1,\"checked\": {\"show\": [\"q2\"], \"hide\": []}}]}'," +
            "'{\"txtMasks\": [{\"rid\": 7,\"mask\": \"(999) 999-9999\" }]}'); document.title = \"Intake screening\";\t        question.init();", html);
    }

    [Fact]
    public void UnknownModuleIsNotFoundAndKeepsItsScript()
    {
        string html = Get("Default.aspx?mid=999");

        Assert.Contains("<div>Questionnaire not found!</div>", html);
        // An unknown module still emits the script, with empty skip and mask lists, so
        // question.init still runs.
        Assert.Contains("question.setQoptions('{\"skipPattern\": []}','{\"txtMasks\": []}'); \t        question.init();", html);
    }

    [Fact]
    public void GetXMLDocumentThrowsForAMissingResource()
    {
        FileNotFoundException ex = Assert.Throws<FileNotFoundException>(() => QuestionnaireHelper.GetXMLDocument("XML.missing.xslt"));
        // The exception carries the resource name as it was asked for.
        Assert.Equal("XML.missing.xslt", ex.FileName);
    }

    [Fact]
    public void RegisteredResourcesAndTheTransformAreServed()
    {
        // Listed in the order the page links them: three stylesheets, then seven scripts.
        string[] files = { "node_modules/bootstrap/dist/css/bootstrap.min.css", "node_modules/bootswatch/cerulean/bootstrap.min.css",
            "002_IQFormsScripts/src/CSS/instruments.css", "node_modules/jquery/dist/jquery.min.js",
            "node_modules/jquery-migrate/dist/jquery-migrate.min.js", "node_modules/jquery-ui-dist/jquery-ui.min.js",
            "node_modules/bootstrap/dist/js/bootstrap.js", "node_modules/jquery.maskedinput/src/jquery.maskedinput.js",
            "node_modules/jquery.runner/build/jquery.runner.js", "002_IQFormsScripts/src/JavaScript/questions.js" };
        MatchCollection links = Regex.Matches(Get("Default.aspx?mid=1"), "<(link|script) (?:href|src)=\"(/WebResource\\.axd[^\"]+)\"");

        Assert.Equal("link link link script script script script script script script", string.Join(" ", links.Cast<Match>().Select(m => m.Groups[1].Value)));
        for (int i = 0; i < files.Length; i++)
        {
            // URLs in attributes are HTML-encoded, so they are decoded before fetching; each
            // served resource must equal its source file.
            Assert.Equal(File.ReadAllText(Path.Combine(Root, files[i])), Get(WebUtility.HtmlDecode(links[i].Groups[2].Value)));
        }

        // A page of the test's own, on the example site, asks for the transform's URL.
        string page = Path.Combine(Root, "002_IQFormsScripts/example/XslUrl.aspx");
        // The page prints the transform's URL, which the second Get then fetches; the page is
        // deleted in finally even when the check fails.
        File.WriteAllText(page, "<%@ Page Language=\"C#\" %><%= IQFormsScripts.QuestionnaireHelper.GetXSLURL(ClientScript) %>");
        try
        {
            Assert.Equal(File.ReadAllText(Path.Combine(Root, "002_IQFormsScripts/src/XML/xslQuestionnaire.xslt")), Get(Get("XslUrl.aspx")));
        }
        finally
        {
            File.Delete(page);
        }
    }

    /// <summary>
    /// Kept between calls so that Post can resend exactly what Submit last built.
    /// </summary>
    private List<KeyValuePair<string, string>> form;

    /// <summary>
    /// Posts the rendered form of the sample module with these answers, and returns the rows of
    /// the grid that the post back shows.
    /// </summary>
    private List<Dictionary<string, string>> Submit(params string[] answers)
    {
        string html = Get("Default.aspx?mid=1");
        // Keeps the post more than a second after the page was served, so the check that
        // COMPLETED_DATE is later than CREATED_DATE can hold even at whole-second precision.
        Thread.Sleep(1100);
        // Picks up the hidden ASP.NET fields such as the view state, without which the server
        // would not treat the request as a post back of this page.
        form = Regex.Matches(html, "type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value)).ToList();
        // Answers come as name, value pairs; a list keeps repeated names, which the checkboxes of
        // one group need.
        for (int i = 0; i < answers.Length; i += 2)
        {
            form.Add(new KeyValuePair<string, string>(answers[i], answers[i + 1]));
        }
        // Naming the button makes the post back come from it.
        form.Add(new KeyValuePair<string, string>("btnSubmit", "Submit"));
        return Post();
    }

    /// <summary>
    /// Posts the last submitted form again and returns the rows of the grid.
    /// </summary>
    private List<Dictionary<string, string>> Post()
    {
        string grid = client.PostAsync("Default.aspx?mid=1", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;

        // The header cells give the column names. Rows are the tr elements that hold td cells, so
        // the header row is skipped, and each cell takes its name by position.
        string[] header = Regex.Matches(grid, "<th scope=\"col\">(\\w+)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        return Regex.Matches(grid, "<tr>\\s*(<td>.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
            .Select(row => Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>").Cast<Match>()
                .Select((cell, i) => new { Name = header[i], Value = WebUtility.HtmlDecode(cell.Groups[1].Value) })
                .ToDictionary(c => c.Name, c => c.Value))
            .ToList();
    }

    [Fact]
    public void CollectsOneRowPerAnswerOnPostBack()
    {
        // grpRadio_q1_1_1_1 with Yes|1||0| is expected as MID 1, TID 1, QID 1, RID 1, OID 0. The
        // blank q5 text box gives no row.
        List<Dictionary<string, string>> rows = Submit(
            "grpRadio_q1_1_1_1", "Yes|1||0|",
            "grpSelect_q2_1_1_2_3", "6 to 10|3",
            "grpCheck_q3_1_2_3", "Cough|4||0|",
            "grpCheck_q3_1_2_3", "Fever|6||0|",
            "grpCtrlText_q4_1_2_4_7", "(555) 123-4567",
            "grpCtrlText_q5_1_2_5_8", "");

        Assert.Equal(new[] { "1 1 1 1 0 Yes", "1 1 2 3 0 6 to 10", "1 2 3 4 0 Cough", "1 2 3 6 0 Fever", "1 2 4 7 0 (555) 123-4567" },
            rows.Select(r => string.Join(" ", r["MID"], r["TID"], r["QID"], r["RID"], r["OID"], r["ANSWER"])));
        // The drop-down's row records the select's own data-rid, 3, as its parent.
        Assert.Equal("3", rows[1]["PARENT_RID"]);
        // All answers of one submission share one intake id and the same created and completed
        // times.
        Assert.Single(rows.Select(r => r["INTAKE_ID"]).Distinct());
        Assert.Single(rows.Select(r => r["CREATED_DATE"] + r["COMPLETED_DATE"]).Distinct());
        Assert.True(DateTime.Parse(rows[0]["CREATED_DATE"], CultureInfo.InvariantCulture) < DateTime.Parse(rows[0]["COMPLETED_DATE"], CultureInfo.InvariantCulture));
        // The stored session id is the ASP.NET session cookie this client holds.
        Assert.Equal(cookies.GetCookies(client.BaseAddress)["ASP.NET_SessionId"].Value, rows[0]["SESSION_ID"]);

        // Opening the module again takes a new intake id; a drop-down left at its first option
        // gives no row.
        List<Dictionary<string, string>> again = Submit("grpRadio_q1_1_1_1", "No|2||0|", "grpSelect_q2_1_1_2_3", "");
        Assert.Equal("2 No", string.Join(" ", again.Single()["RID"], again.Single()["ANSWER"]));
        Assert.NotEqual(rows[0]["INTAKE_ID"], again[0]["INTAKE_ID"]);

        // Posting the same form once more, without opening the module, still collects its answer.
        Assert.Equal("2 No", string.Join(" ", Post().Select(r => r["RID"] + " " + r["ANSWER"])));
    }
}
