using System;
using System.Xml;
using System.Web.UI;
using System.IO;
using System.Reflection;
using System.Xml.Xsl;

namespace IQFormsScripts
{
    public class QuestionnaireHelper
    {
        public QuestionnaireHelper() { }
        /// <summary>
        /// Includes a JavaScript resource on a Page or User control.
        /// </summary>
        /// <param name="manager">A reference to the Page's ClientScriptManager class (or the UserControl's Page's ClientScript property).</param>
        /// <param name="resourceName">The resource name. This is usually "NamespaceNoTrailingPeriod.FolderNameNoTrailingPeriod.FileName.extension" if class file is in root of project into default namespace. Changes if in subdirectory.</param>
        /// <example><code>IncludeJavaScript(ClientScript, "IQFormsScripts.JavaScript.jquery-1.11.1.min.js");</code></example>
        public static void IncludeJavaScript(ClientScriptManager manager, string resourceName)
        {
            Type t = typeof(QuestionnaireHelper);
            manager.RegisterClientScriptResource(t, resourceName);
        }

        /// <summary>
        /// Includes a CSS stylesheet resource on a Page or User control.
        /// </summary>
        /// <param name="manager">A reference to the Page's ClientScriptManager class (or the UserControl's Page's ClientScript property).</param>
        /// <param name="resourceName">The resource name. This is usually "NamespaceNoTrailingPeriod.FolderNameNoTrailingPeriod.FileName.extension" if class file is in root of project into default namespace. Changes if in subdirectory.</param>
        private static void IncludeCss(ClientScriptManager manager, string resourceName)
        {
            Type t = typeof(QuestionnaireHelper);
            string strCSSlink = "<link href=\"" + manager.GetWebResourceUrl(t, resourceName) + "\" type=\"text/css\" rel=\"stylesheet\" />";

            // Each stylesheet is keyed by its resource name; a repeated key would make
            // ClientScriptManager drop the later link.

            // The link tag is passed as a script block with addScriptTags false, so the markup is
            // emitted as written rather than wrapped in a script element.
            manager.RegisterClientScriptBlock(t, "cssFile_" + resourceName, strCSSlink, false);
        }

        /// <summary>
        /// Includes all of the JavaScript resources needed for the scripting to function in the user's browser.
        /// </summary>
        /// <param name="manager">A reference to the Page's ClientScriptManager class (or the UserControl's Page's ClientScript property).</param>
        public static void Include_Instrument_JS(ClientScriptManager manager)
        {
            // Order matters: jQuery must load before jquery-migrate, jQuery UI, Bootstrap and the
            // plugins, and questions.js comes last because it depends on all of them. Resources
            // are registered in array order.
            string[] resourceNames = new[] { "IQFormsScripts.JavaScript.jquery-1.11.1.min.js",
                                                   "IQFormsScripts.JavaScript.jquery-migrate-1.2.1.min.js",
                                                   "IQFormsScripts.JavaScript.jquery-ui.min.js",
                                                   "IQFormsScripts.JavaScript.bootstrap-3.1.1.js",
                                                   "IQFormsScripts.JavaScript.jquery.maskedinput.min.js",
                                                   "IQFormsScripts.JavaScript.jquery.runner.js",
                                                   "IQFormsScripts.JavaScript.questions.js" };

            foreach (var s in resourceNames)
            {
                IncludeJavaScript(manager, s);
            }
        }

        /// <summary>
        /// Includes all of the CSS resources needed for the scripting to function in the user's browser.
        /// </summary>
        /// <param name="manager">A reference to the Page's ClientScriptManager class (or the UserControl's Page's ClientScript property).</param>
        public static void Include_Instrument_CSS(ClientScriptManager manager)
        {
            // The Cerulean theme is listed after base Bootstrap so its rules override it, and
            // instruments.css comes last so local styles win.
            string[] resourceNames = new[] { "IQFormsScripts.CSS.bootstrap.min.css", 
                                                   "IQFormsScripts.CSS.bootstrap.cerulean.min.css",
                                                   "IQFormsScripts.CSS.instruments.css"};

            foreach (var s in resourceNames)
            {
                IncludeCss(manager, s);
            }
        }

        /// <summary>
        /// Registers all JavaScript and CSS resources needed for questionnaires to function
        /// </summary>
        /// <param name="qPage">An instance of the page to register the resources for</param>
        public static void RegisterResources(Page qPage)
        {
            ClientScriptManager cm = qPage.ClientScript;
            // Stylesheets are registered before scripts.
            Include_Instrument_CSS(cm);
            Include_Instrument_JS(cm);
        }

        /// <summary>
        /// Retrieves the XML document from the embedded resources.
        /// </summary>
        /// <param name="strFileName">The name of the string containing the XML document.</param>
        public static XmlDocument GetXMLDocument(string strFileName)
        {
            Type t = typeof(QuestionnaireHelper);
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // This overload prefixes the name with the namespace of QuestionnaireHelper, so
            // "XML.xslQuestionnaire.xslt" resolves to "IQFormsScripts.XML.xslQuestionnaire.xslt".
            // A missing resource returns null rather than throwing.
            Stream myStream = myAssembly.GetManifestResourceStream(t, strFileName);
            XmlDocument xDoc = new XmlDocument(); 
            try
            {
                // A null stream is turned into a FileNotFoundException carrying the requested
                // name, instead of failing inside Load.
                if (myStream == null) throw new FileNotFoundException("Could not find embedded mappings resource file.", strFileName);
                xDoc.Load(myStream);
            }
            catch (Exception ex) { throw ex; }
            finally { if (myStream != null) myStream.Dispose(); }
            return xDoc;
        }

        /// <summary>
        /// Retrieves the server-side URL for the XSLT for Instrument Questionnaires
        /// </summary>
        /// <param name="manager">Client Script Manager with which to request the resource from</param>
        /// <returns>Fully qualified path to the XSLT resource</returns>
        public static string GetXSLURL(ClientScriptManager manager)
        {
            // This full resource name must match the one GetXMLDocument resolves from
            // "XML.xslQuestionnaire.xslt" through the type's namespace.
            string xslURN = "IQFormsScripts.XML.xslQuestionnaire.xslt";

            Type t = typeof(QuestionnaireHelper);
            // The result is a WebResource.axd address the browser can request, not a file path on
            // the server.
            return manager.GetWebResourceUrl(t, xslURN);
        }

        /// <summary>
        /// Transforms the Instrument data from XML into HTML markup and interactive controls
        /// </summary>
        /// <param name="strXMLinput">Xml document containing vendor instrument data</param>
        /// <param name="strXSLTinput">String representation of embedded xsl transform file</param>
        /// <returns>HTML representation of instrument in xml data input</returns>
        protected static string TransformXML(string strXMLinput, string strXSLTinput)
        {
            string htmlOutput = string.Empty;

            // A new transform is compiled on every call; nothing is cached between requests.
            XslCompiledTransform transform = new XslCompiledTransform();

            using (StringReader stringInput = new StringReader(strXSLTinput))
            using (XmlReader xslInput = XmlReader.Create(stringInput))
            {
                transform.Load(xslInput);
            }

            using (StringWriter results = new StringWriter())
            using (XmlReader xmlInput = XmlReader.Create(new StringReader(strXMLinput)))
            {
                // No argument list is passed, so the stylesheet runs with default parameter
                // values. The XML is read with default reader settings.
                transform.Transform(xmlInput, null, results);
                htmlOutput = results.ToString();
            }
            return htmlOutput;
        }

        /// <summary>
        /// Transforms Instrument XML data into HTML markup and interactive controls.
        /// </summary>
        /// <param name="strXMLinput">XML Data representing an instrument</param>
        /// <returns>HTML markup according to the specifications of the xslt embedded transform</returns>
        public static string TransformInstrumentXML(string strXMLinput)
        {
            // The stylesheet is loaded as an XmlDocument and reserialized through InnerXml, so
            // TransformXML parses the same text a second time.
            string strXSLT = GetXMLDocument("XML.xslQuestionnaire.xslt").InnerXml;
            return TransformXML(strXMLinput, strXSLT);
        }
    }
}
