/*
 * Serves one questionnaire page. A first request renders the HTML of the module named by the mid
 * query value, along with the scripts and styles it needs. The submit post back hides the button
 * and binds the grid to the stored responses.
 */
using System;
using System.Configuration;
using System.Web.UI;

namespace IQFormsScripts.Example
{
    /// <summary>
    /// Default.aspx?mid=<id> renders the questionnaire of module mid; its post back shows the
    /// collected answers.
    /// </summary>
    public partial class Default : Page
    {
        protected System.Web.UI.WebControls.Literal litQuestionnaire;
        protected System.Web.UI.WebControls.Button btnSubmit;
        protected System.Web.UI.WebControls.GridView gvResponses;

        protected void Page_Load(object sender, EventArgs e)
        {
            CQuestionnaire questionnaire = new CQuestionnaire(ConfigurationManager.ConnectionStrings["IQForms"].ConnectionString, this);
            if (IsPostBack)
            {
                btnSubmit.Visible = false;
                gvResponses.DataSource = questionnaire.GetResponses().Tables["d"];
                gvResponses.DataBind();
            }
            else
            {
                QuestionnaireHelper.RegisterResources(this);
                // A missing mid converts to 0, and a non-numeric one makes Convert.ToInt64 throw.
                litQuestionnaire.Text = questionnaire.GetQuestionnaireHTML(Convert.ToInt64(Request.QueryString["mid"]));
            }
        }
    }
}
