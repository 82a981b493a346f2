/*
 * Renders a questionnaire stored in Oracle as HTML followed by a startup script, and turns the
 * posted form back into response rows. Rendering goes through GetQuestionnaireHTML. It nests
 * module, topic, question, response and option rows from stored procedures into one XML tree and
 * hands that tree to QuestionnaireHelper.TransformInstrumentXML. It then appends a script that
 * carries skip-pattern JSON, mask JSON and any client code taken from the module rows. Posting
 * back goes through GetResponses or GetInstrumentResponses, which decode the grp-prefixed form
 * fields into one anonymous object per answer. Both halves share the page session: START_DATE is
 * written at render and read back as each row's CREATED_DATE.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using DataAccess;
using Newtonsoft.Json;

namespace IQFormsScripts
{
    public class CQuestionnaire
    {
        private DataAccess.CDataConnection m_DBConn { get; set; }
        private DateTime m_dtStartDate { get; set; }
        private DateTime m_dtCompletedDate { get; set; }
        private Page m_Page { get; set; }

        /// <summary>
        /// Takes a connection the caller already holds; this class never connects it, so it must be
        /// usable before the first fetch.
        /// </summary>
        public CQuestionnaire(DataAccess.CDataConnection DBConn, Page WebPage)
        {
            m_Page = WebPage;
            m_DBConn = DBConn;
        }

        /// <summary>
        /// Creates and connects its own Oracle connection at construction time, so every later
        /// fetch on this instance uses it.
        /// </summary>
        public CQuestionnaire(string ConnectionString, Page WebPage)
        {
            m_Page = WebPage;
            m_DBConn = new DataAccess.CDataConnection();
            m_DBConn.Connect(ConnectionString, CDataConnection.NETDBConType.NETCON_ORACLE, false);
        }

        /// <summary>
        /// Filled from the module rows by GetQuestionnaireCustomLogic while the XML is built, and
        /// read by InitializeQJS afterwards. It keeps its value between calls, so a render whose
        /// module fetch returns null uses whatever an earlier render left here.
        /// </summary>
        private String ClientSideCode { get; set; }

        //get module from database
        private DataSet GetModuleDS(long lMID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);

            CDataSet cDataSet = new CDataSet();

            DataSet ModuleResults = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetModuleRS",
            cParamList, out nStatus, out sMessage);

            // Every fetch helper in this class follows this pattern: a zero status returns the
            // set, and any other status returns null with the message dropped, so callers only
            // ever see null.
            if (nStatus == 0)
                return ModuleResults;

            return null;
        }

        //get module topics from database
        private DataSet GetModuleTopicDS(long lMID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);

            CDataSet cDataSet = new CDataSet();

            DataSet TopicResults = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetModuleTopicRS",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return TopicResults;

            return null;
        }

        //get topic questions from database
        private DataSet GetQuestionDS(long lMID, long lTID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);
            // Questions are keyed by module and topic together, so the same topic ID under another
            // module gives other questions.
            cParamList.AddInputParameter("pi_nTID", lTID);

            CDataSet cDataSet = new CDataSet();

            DataSet QuestionResults = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetQuestionRS",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return QuestionResults;

            return null;
        }

        //get question responses
        private DataSet GetResponseDS(long lMID, long lTID, long lQID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);
            cParamList.AddInputParameter("pi_nTID", lTID);
            cParamList.AddInputParameter("pi_nQID", lQID);

            CDataSet cDataSet = new CDataSet();

            DataSet ResponseResults = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetResponseRS",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return ResponseResults;

            return null;
        }

        //get checkbox/radio_button/list_option
        private DataSet GetStaticDataDS(long lMID, long lTID, long lQID, long lRID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);
            cParamList.AddInputParameter("pi_nTID", lTID);
            cParamList.AddInputParameter("pi_nQID", lQID);
            // Options are narrowed down to one response, which is why GetQuestionnaire parses RID
            // before asking for them.
            cParamList.AddInputParameter("pi_nRID", lRID);

            CDataSet cDataSet = new CDataSet();

            DataSet OptionResults = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetStatData",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return OptionResults;

            return null;
        }

        /// <summary>
        /// Builds the nested document
        /// MODULES/MODULE/TOPICS/TOPIC/QUESTIONS/QUESTION/RESPONSES/RESPONSE/OPTIONS/OPTION. It
        /// renames each generic DataSet row and hangs child rows, fetched per ID, beneath it.
        /// Returns an empty string when the module fetch fails.
        /// </summary>
        private String GetQuestionnaire(long lMID)
        {
            String sOutputXML = String.Empty;
            DataSet ds = GetModuleDS(lMID);

            if (ds != null)
            {
                // Must run before the script is written, because InitializeQJS later reads the
                // ClientSideCode this call sets.
                GetQuestionnaireCustomLogic(ds);

                // DataSet.GetXml names the root NewDataSet and every row Table; the renames below
                // give those generic names their place in the tree.
                XDocument xdoc = XDocument.Parse(ds.GetXml());
                xdoc.Element("NewDataSet").Name = "MODULES";
                foreach (XElement moduleEle in xdoc.Element("MODULES").Elements())
                {
                    if (moduleEle.Name.ToString() == "Table")
                    {
                        moduleEle.Name = "MODULE";
                        foreach (XElement moduleChildEle in moduleEle.Elements())
                        {
                            // A column named MODULE inside a row that is now also named MODULE is
                            // renamed, so the title is not confused with the row element.
                            if(moduleChildEle.Name.ToString() == "MODULE")
                            {
                                moduleChildEle.Name = "MODULE_TITLE";
                            }
                        }
                        moduleEle.Add(new XElement("TOPICS"));

                        // Topics are fetched with the method's own lMID, so each MODULE row
                        // receives the same topic list.
                        DataSet dsTopic = GetModuleTopicDS(lMID);
                        if (dsTopic != null)
                        {
                            XDocument xdocTopic = XDocument.Parse(dsTopic.GetXml());
                            foreach (XElement topicEle in xdocTopic.Element("NewDataSet").Elements())
                            {
                                if (topicEle.Name.ToString() == "Table")
                                {
                                    topicEle.Name = "TOPIC";
                                    // QUESTIONS is added before the children are walked, so it is
                                    // visited too but matches no name below.
                                    topicEle.Add(new XElement("QUESTIONS"));
                                    foreach (XElement topicListEle in topicEle.Elements())
                                    {
                                        // lTID is declared inside the loop, so it is zero for
                                        // every child except TID; the question fetch happens in
                                        // that same iteration.
                                        long lTID = 0;
                                        if (topicListEle.Name.ToString() == "TID")
                                        {
                                            // Convert.ToInt32 throws on text that is not a whole
                                            // number or lies outside int range. The exception
                                            // leaves this method and is caught in
                                            // GetQuestionnaireHTML, which then shows the not-found
                                            // message.
                                            lTID = Convert.ToInt32(topicListEle.Value);
                                            DataSet dsQuestion = GetQuestionDS(lMID, lTID);
                                            if (dsQuestion != null)
                                            {
                                                XDocument xdocQuestion = XDocument.Parse(dsQuestion.GetXml());
                                                foreach (XElement questionEle in xdocQuestion.Element("NewDataSet").Elements())
                                                {
                                                    if (questionEle.Name.ToString() == "Table")
                                                    {
                                                        questionEle.Name = "QUESTION";
                                                        questionEle.Add(new XElement("RESPONSES"));
                                                        foreach (XElement questionListEle in questionEle.Elements())
                                                        {
                                                            long lQID = 0;
                                                            if (questionListEle.Name.ToString() == "QID")
                                                            {
                                                                // Same rule as for TID: lQID is only set, and
                                                                // responses only fetched, in the iteration that
                                                                // visits the QID child.
                                                                lQID = Convert.ToInt32(questionListEle.Value);
                                                                DataSet dsResponse = GetResponseDS(lMID, lTID, lQID);
                                                                if (dsResponse != null)
                                                                {
                                                                    XDocument xdocResponse = XDocument.Parse(dsResponse.GetXml());
                                                                    foreach (XElement responseEle in xdocResponse.Element("NewDataSet").Elements())
                                                                    {
                                                                        if (responseEle.Name.ToString() == "Table")
                                                                        {
                                                                            responseEle.Name = "RESPONSE";
                                                                            questionEle.Add(new XElement("RESPONSES"));

                                                                            foreach (XElement responseListEle in responseEle.Elements())
                                                                            {
                                                                                //get static data
                                                                                long lRID = 0;
                                                                                // RID is read from the row rather than from the
                                                                                // child being visited, so every child sees the same
                                                                                // value. TryParse yields 0 for unparsable text, but
                                                                                // a row with no RID element makes .Value throw, and
                                                                                // the whole render falls back to not-found.
                                                                                Int64.TryParse(responseEle.Element("RID").Value, out lRID);
                                                                                if (responseListEle.Name.ToString() == "RESPONSE")
                                                                                {
                                                                                    // Renamed so the text column does not share the
                                                                                    // RESPONSE name of its parent row.
                                                                                    responseListEle.Name = "RESPONSE_TEXT";
                                                                                }

                                                                                if (responseListEle.Name.ToString() == "DISPLAY_TYPE")
                                                                                {
                                                                                    // Only display types 4 and 22 get an OPTIONS list;
                                                                                    // any other value leaves the response without one.
                                                                                    if (responseListEle.Value == "4"
                                                                                        || responseListEle.Value == "22")
                                                                                    {
                                                                                        responseEle.Add(new XElement("OPTIONS"));
                                                                                        DataSet dsStatic = GetStaticDataDS(lMID, lTID, lQID, lRID);
                                                                                        if (dsStatic != null)
                                                                                        {
                                                                                            XDocument xdocStatic = XDocument.Parse(dsStatic.GetXml());
                                                                                            foreach (XElement staticEle in xdocStatic.Element("NewDataSet").Elements())
                                                                                            {
                                                                                                if (staticEle.Name.ToString() == "Table")
                                                                                                {
                                                                                                    staticEle.Name = "OPTION";
                                                                                                }
                                                                                                // Every element of the option set is copied in, not
                                                                                                // only the rows renamed from Table.
                                                                                                responseEle.Element("OPTIONS").Add(staticEle);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }


                                                                            // LINQ to XML copies an element that already has a
                                                                            // parent when it is added elsewhere. The response
                                                                            // must therefore be complete before this line; later
                                                                            // changes to responseEle would not reach the output.
                                                                            questionEle.Element("RESPONSES").Add(responseEle);

                                                                        }

                                                                    }
                                                                }


                                                            }
                                                        }
                                                        // Added only after all its responses are attached,
                                                        // for the same copy reason.
                                                        topicEle.Element("QUESTIONS").Add(questionEle);
                                                    }
                                                }

                                            }

                                        }

                                    }
                                    // Added last, after every question of the topic has been
                                    // attached, because the topic too is copied here.
                                    moduleEle.Element("TOPICS").Add(topicEle);
                                }

                            }
                        }
                    }
                }


                
                // XDocument.ToString writes no XML declaration and indents the elements.
                sOutputXML = xdoc.ToString();
            }
            return sOutputXML;
        }

        //return a string for any calling class
        public string GetQuestionnaireHTML(long lMID)
        {
            // The render time is stored in the session as a string in the server's culture format.
            // GetInstrumentResponses writes it out as CREATED_DATE, so a post read before any
            // render gets an empty CREATED_DATE.
            m_Page.Session["START_DATE"] = DateTime.Now.ToString();
            String sOutput = "<div>Questionnaire not found!</div>";

            String sOutputXML = string.Empty;
            try
            {
                sOutputXML = GetQuestionnaire(lMID);

                XmlDocument xdoc = new XmlDocument();
                // An empty string from a failed module fetch makes LoadXml throw, which lands in
                // the catch below and ends as the not-found message.
                xdoc.LoadXml(sOutputXML);
                XmlNodeList xTopicList = xdoc.GetElementsByTagName("TOPIC");
                // A module that has no TOPIC element at all is treated as not found rather than
                // transformed.
                if (xTopicList.Count > 0)
                {
                    //Transform the XML into instrument.
                    sOutputXML = QuestionnaireHelper.TransformInstrumentXML(sOutputXML);
                }
                else
                {
                    sOutputXML = string.Empty;
                }
                
            }
            catch (Exception)
            {
                // Every exception in the try, including one from the transform, is swallowed here
                // and ends as the not-found message.
                sOutputXML = string.Empty;
            }

            sOutput = string.IsNullOrEmpty(sOutputXML) ? sOutput : sOutputXML;
            // The lazy pattern stops at the first closing angle bracket, so only the declaration
            // goes; for example, <?xml version="1.0"?><div> becomes <div>.
            sOutput = Regex.Replace(sOutput, @"\<\?xml.*?\>", string.Empty); // remove xml tag

            //append qjs here.
            sOutput += InitializeQJS(lMID);
            // The script from InitializeQJS has been added even to the not-found message. It runs
            // outside the try above, so a failure while building it reaches the caller.
            return sOutput;
        }

        //custom logic here....
        private void GetQuestionnaireCustomLogic(DataSet ds)
        {
            // Reset first, so a module without client code does not inherit code from an earlier
            // call.
            ClientSideCode = string.Empty;

            if (ds != null)
            {
                foreach (DataTable table in ds.Tables)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        // Every table of the module set must have a CLIENTSIDE_CODE column, or
                        // IsNull throws. When several rows hold a value, the last row read wins.
                        if (!row.IsNull("CLIENTSIDE_CODE"))
                        {
                            ClientSideCode = row["CLIENTSIDE_CODE"].ToString();
                        }
                    }

                }
            }
        }


        //access the database here get all the question properties/masks
        private DataSet GetSkipPatternDS(long lMID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);

            CDataSet cDataSet = new CDataSet();

            DataSet SkipResult = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetSkipPatternRS",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return SkipResult;

            return null;
        }


        /// <summary>
        /// Builds the skip-pattern JSON by hand from rid, skip_show and skip_hide. For example, rid
        /// 5 with skip_show 'a','b' and a null skip_hide gives {"skipPattern": [{"rid":5,"checked":
        /// {"show": ["a","b"], "hide": []}}]}. No rows give {"skipPattern": []}, and a failed fetch
        /// gives an empty string.
        /// </summary>
        private string GetSkipPattern(long lMID)
        {
            string qOption = string.Empty;
            DataSet ds = GetSkipPatternDS(lMID);

            if (ds != null)
            {
                bool hasData = false;
                qOption += "{\"skipPattern\": [";
                // Only the first table is read; a set with no tables throws here, and nothing up
                // to the caller of GetQuestionnaireHTML catches it.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    hasData = true;
                    bool isShowEmpty = false;
                    qOption += "{";
                    // rid is written unquoted, so it must be a number for the result to be valid
                    // JSON; a null rid leaves no value after the colon.
                    qOption += "\"rid\":" + row["rid"].ToString() + ",";
                    qOption += "\"checked\": {";
                    if (!row.IsNull("skip_show"))
                    {
                        isShowEmpty = true;
                        // The stored text is spliced in raw, so it must already be a
                        // comma-separated list of JSON values once its single quotes become double
                        // quotes.
                        qOption += "\"show\": [" + row["skip_show"].ToString().Replace("'", "\"") + "]";
                    }
                    else
                    {
                        isShowEmpty = true;
                        qOption += "\"show\": []";
                    }

                    if (!row.IsNull("skip_hide"))
                    {
                        // Both show branches set this flag, so the separator before hide is always
                        // written.
                        if (isShowEmpty) //add comma if there is an element above.
                        {
                            qOption += ", ";
                        }
                        qOption += "\"hide\": [" + row["skip_hide"].ToString().Replace("'", "\"") + "]";
                    }
                    else
                    {
                        if (isShowEmpty)
                        {
                            qOption += ", ";
                        }
                        qOption += "\"hide\": []";
                    }
                    qOption += "}";
                    qOption += "},";
                }

                //check if there's data
                //trim if there's data
                if (qOption.Length > 1 && hasData)
                {
                    // Drops the comma after the last object. hasData keeps this from cutting off
                    // the opening bracket when no rows were read.
                    qOption = qOption.Substring(0, qOption.Length - 1);
                }
                qOption += "]}";
            }

            return qOption;

        }


        //access the database here get all the question properties/masks
        private DataSet GetMaskDS(long lMID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_nMID", lMID);

            CDataSet cDataSet = new CDataSet();

            DataSet MaskResult = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetMaskRS",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return MaskResult;

            return null;
        }

        //build mask here.
        private string GetMask(long lMID)
        {
            // Same layout as GetSkipPattern under txtMasks. For example, RID 7 with mask A1 gives
            // {"txtMasks": [{"rid": 7,"mask": "A1" }]}. No rows give {"txtMasks": []}, and a
            // failed fetch gives an empty string.
            string qOption = string.Empty;
            DataSet ds = GetMaskDS(lMID);

            if (ds != null)
            {
                bool hasData = false;
                qOption += "{\"txtMasks\": [";
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    hasData = true;
                    qOption += "{";
                    qOption += "\"rid\": " + row["RID"].ToString() + ",";
                    // JsonConvert.ToString quotes and escapes the mask as a JSON string, so unlike
                    // the raw skip lists the mask text may hold any characters.
                    qOption += "\"mask\": " + JsonConvert.ToString(row["MASK"].ToString()) + " ";
                    qOption += "},";
                }

                //find if json has data
                if (qOption.Length > 1 && hasData)
                {
                    qOption = qOption.Substring(0, qOption.Length - 1);
                }
                qOption += "]}";
            }
            return qOption;
        }


        /// <summary>
        /// Looks up by patient and site identifiers passed as strings, and returns null on a
        /// nonzero status like the other helpers.
        /// </summary>
        private DataSet GetNextModuleDS(string strPatientDFN, string strMDWSSiteID)
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            cParamList.AddInputParameter("pi_vPatientID", strPatientDFN);
            cParamList.AddInputParameter("pi_vSiteID", strMDWSSiteID);
            CDataSet cDataSet = new CDataSet();

            DataSet ds = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetNextModuleRS",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return ds;

            return null;
        }

        private DataSet GetNewIntakeIDDS()
        {
            long nStatus = -1;
            String sMessage = "";
            CDataParameterList cParamList = new CDataParameterList("", "", 0);
            CDataSet cDataSet = new CDataSet();

            // The procedure is called with an empty parameter list; its result set is expected to
            // carry an INTAKE_ID column.
            DataSet ds = cDataSet.GetOracleDataSet(m_DBConn,
            "PCK_QUESTIONNAIRES.GetNewIntakeID",
            cParamList, out nStatus, out sMessage);

            if (nStatus == 0)
                return ds;

            return null;
        }

        private long GetNewIntakeID()
        {
            DataSet ds = GetNewIntakeIDDS();
            // The INTAKE_ID column is read through CDataUtils2.GetDSLongValue, which receives the
            // set even when the fetch returned null.
            return CDataUtils2.GetDSLongValue(ds, "INTAKE_ID");
        }

        /// <summary>
        /// Round-trips the anonymous result through JSON so the "d" list becomes a DataTable named
        /// d. Clears both session dates afterwards, so a second call in the same session, without
        /// rendering the form again, gives an empty CREATED_DATE.
        /// </summary>
        public DataSet GetResponses()
        {
            // GetInstrumentResponses reads START_DATE, so the session dates may only be cleared
            // after it returns.
            object response = GetInstrumentResponses();
            string json = JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented);
            // Newtonsoft maps each array property of the JSON object to a table of the same name,
            // which here is the single d list.
            DataSet ds = JsonConvert.DeserializeObject<DataSet>(json);
            m_Page.Session["START_DATE"] = null;
            m_Page.Session["COMPLETED_DATE"] = null;
            return ds;
        }

        //return responses from the instruments.
        public object GetInstrumentResponses()
        {
            // One intake ID is fetched per call, and every row built in this call carries it.
            long intakeID = GetNewIntakeID();
            // Set before the loop, so every row built in this call carries the same completion
            // time.
            m_Page.Session["COMPLETED_DATE"] = DateTime.Now.ToString();

            List<object> responses = new List<object>();
            foreach (string reqForm in m_Page.Request.Form)
            {
                // A case-sensitive prefix test: only these fields are read, and everything else in
                // the post is ignored.
                if (reqForm.StartsWith("grp")) //response starts with keyword 'grp'
                {
                    string outputRes = m_Page.Request.Form[reqForm].ToString();
                    //get moduleID, topicID, questionID, responseID, answer, otherOptionText?
                    string[] outTab = outputRes.Split('|');
                    // Names are split on underscores: segments 2 to 4 are MID, TID and QID,
                    // optional segments 5 to 7 are RID, OID and other text, and segment 1 is never
                    // read. For example, grpselect_x_10_2_7_40 gives MID 10, TID 2, QID 7, RID 40
                    // and OID 0.
                    string[] arrSplit = reqForm.Split('_');

                    // A name with fewer than five segments throws IndexOutOfRange and a
                    // non-numeric segment throws FormatException; nothing in this method catches
                    // either.
                    long MID = Convert.ToInt32(arrSplit[2]);
                    long TID = Convert.ToInt32(arrSplit[3]);
                    long QID = Convert.ToInt32(arrSplit[4]);
                    long RID = 0;

                    if (arrSplit.GetLength(0) > 5)
                    {
                        RID = Convert.ToInt32(arrSplit[5]);
                    }

                    long OID = 0;
                    if (arrSplit.GetLength(0) > 6)
                    {
                        OID = Convert.ToInt32(arrSplit[6]);
                    }

                    string strOtherText = string.Empty;
                    if (arrSplit.GetLength(0) > 7)
                    {
                        // Other text taken from the name stops at the next underscore, because the
                        // name was split on it.
                        strOtherText = arrSplit[7];
                    }

                    string strAns = string.Empty;
                    long parentID = 0;
                    bool checkRadioOrSelect = false;
                    bool checkGroup = false;

                    //if it's a group radio control
                    if (reqForm.ToLower().IndexOf("grpradio_") >= 0)
                    {
                        // A radio value has five pipe fields: answer, RID, parent RID (may be
                        // empty), OID and other text. These replace the RID, OID and text taken
                        // from the name. For example, Yes|12||3| gives answer Yes, RID 12, parent
                        // 0, OID 3 and empty text. A value with fewer fields throws.
                        strAns = outTab[0];
                        RID = Convert.ToInt32(outTab[1]);
                        OID = Convert.ToInt32(outTab[3]);
                        strOtherText = outTab[4];
                        if (outTab[2] != "")
                        {
                            parentID = Convert.ToInt32(outTab[2]);
                        }
                    }

                    //if it's a group checkbox control
                    if (reqForm.ToLower().IndexOf("grpcheck_") >= 0)
                    {
                        // A checkbox group posts its checked values joined by commas, and each
                        // entry has the radio layout. Each entry adds its own row at once, and
                        // this flag stops the shared add below from writing one more. Answers and
                        // text must hold no comma or pipe.
                        checkGroup = true;
                        string[] arrList = outputRes.Split(',');
                        foreach (string strList in arrList)
                        {
                            outTab = strList.Split('|');
                            strAns = outTab[0];
                            RID = Convert.ToInt32(outTab[1]);
                            OID = Convert.ToInt32(outTab[3]);
                            strOtherText = outTab[4];

                            if (outTab[2].Length > 0)
                            {
                                parentID = Convert.ToInt32(outTab[2]);
                            }
                            responses.Add(new
                            {
                                MID,
                                TID,
                                QID,
                                RID,
                                RESPONSE_OTHER_TEXT = strOtherText,
                                PARENT_RID = parentID,
                                ANSWER = strAns,
                                OID,
                                INTAKE_ID = intakeID,
                                CREATED_DATE = Convert.ToString(m_Page.Session["START_DATE"]),
                                COMPLETED_DATE = m_Page.Session["COMPLETED_DATE"].ToString(),
                                SESSION_ID = HttpContext.Current.Session.SessionID
                            });
                        }

                    }

                    //if it's a group select control
                    if (reqForm.ToLower().IndexOf("grpselect_") >= 0)
                    {
                        // A select value with a pipe gives the answer before it and the parent RID
                        // after it, or 0 if that is not a number. A value without a pipe sets the
                        // skip flag, so no row is written. RID and OID stay the ones taken from
                        // the name.
                        outputRes = m_Page.Request.Form[reqForm].ToString();
                        if (outputRes.Split('|').Length > 1)
                        {
                            parentID = 0;
                            strAns = outputRes.Split('|')[0];
                            Int64.TryParse(outputRes.Split('|')[1], out parentID);
                        }
                        else
                        {
                            checkRadioOrSelect = true;
                        }
                    }

                    //if it's a group control text
                    if (reqForm.ToLower().IndexOf("grpctrltext_") >= 0)
                    {
                        // Text fields take the whole posted value as the answer, and an empty
                        // value is skipped.
                        strAns = m_Page.Request.Form[reqForm].ToString();
                        if (strAns.Length <= 0)
                        {
                            checkRadioOrSelect = true;
                        }
                    }

                    // The kind tests use IndexOf on the lowercased name, so a grp field matching
                    // none of the four kinds still gets here. It adds a row with an empty answer
                    // and the IDs taken from its name.
                    if (checkGroup == false && checkRadioOrSelect == false)
                    {
                        responses.Add(new
                        {
                            MID,
                            TID,
                            QID,
                            RID,
                            RESPONSE_OTHER_TEXT = strOtherText,
                            PARENT_RID = parentID,
                            ANSWER = strAns,
                            OID,
                            INTAKE_ID = intakeID,
                            CREATED_DATE = Convert.ToString(m_Page.Session["START_DATE"]),
                            COMPLETED_DATE = m_Page.Session["COMPLETED_DATE"].ToString(),
                            SESSION_ID = HttpContext.Current.Session.SessionID
                        });
                    }
                }

            }
            // Wrapped in an object with a single d property, which is the shape GetResponses turns
            // into a table named d.
            return new
            {
                d = responses
            };
        }

        /// <summary>
        /// Writes a jQuery ready handler that only acts when a global question object exists. It
        /// passes the skip and mask JSON to question.setQoptions, runs any module client code and
        /// then calls question.init. A failed fetch passes an empty string in place of that JSON.
        /// </summary>
        private string InitializeQJS(long lMID)
        {
            // Both builders query the database again for lMID, and exceptions from them are not
            // caught here.
            string strSkip = GetSkipPattern(lMID);
            string strMask = GetMask(lMID);

            string snippet = string.Empty;
            snippet += "<script> ";
            snippet += "\t$(document).ready(function(){ ";
            snippet += "\t    if(typeof(question) === \"object\"){ ";
            // The JSON is placed inside single-quoted script strings, so a single quote in it ends
            // the string; the skip builder turns stored quotes into double quotes for this reason,
            // and the mask JSON has its backslashes and single quotes escaped.
            snippet += "\t        question.setQoptions('" + strSkip + "','" + strMask.Replace("\\", "\\\\").Replace("'", "\\'") + "'); ";
            // The module's client code is inserted verbatim inside the ready handler, so it runs
            // after setQoptions and before init and must be valid script at that spot.
            if (!string.IsNullOrEmpty(ClientSideCode))
            {
                snippet += ClientSideCode;
            }
            snippet += "\t        question.init(); ";
            snippet += "\t    } ";
            snippet += "\t}); ";
            snippet += "</script> ";
            return snippet;
        }
    }
}
