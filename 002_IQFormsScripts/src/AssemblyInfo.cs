using System.Web.UI;

// The resources QuestionnaireHelper registers, served through WebResource.axd.
[assembly: WebResource("IQFormsScripts.JavaScript.jquery-1.11.1.min.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.JavaScript.jquery-migrate-1.2.1.min.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.JavaScript.jquery-ui.min.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.JavaScript.bootstrap-3.1.1.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.JavaScript.jquery.maskedinput.min.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.JavaScript.jquery.runner.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.JavaScript.questions.js", "text/javascript")]
[assembly: WebResource("IQFormsScripts.CSS.bootstrap.min.css", "text/css")]
[assembly: WebResource("IQFormsScripts.CSS.bootstrap.cerulean.min.css", "text/css")]
[assembly: WebResource("IQFormsScripts.CSS.instruments.css", "text/css")]
[assembly: WebResource("IQFormsScripts.XML.xslQuestionnaire.xslt", "text/xml")]
