namespace ZalneLix.UMS.UI.UserControls.QueryActions.Actions
{
    using System;

    using ZalneLix.UMS.Tools.Actions;

    using DotNetNuke.Entities.Modules;

    using Prinorex.MooTools;

    /// <summary>
    /// ASCX - editor pre prazdnu akciu.
    /// </summary>
    public class UMS_Action_NoActionEditor : PortalModuleBase,IQMAActionEditor
    {
        /// <summary>
        /// Navrati definiciu akcie vo formate pre konfiguraciu akcie.
        /// </summary>
        /// <returns></returns>
        public string GetActionParams()
        {
            // Returns the text of an empty list, with no ActionSymbol or ActionVersion entry,
            // unlike the other editors. There is nothing to configure, so InitializeEditor ignores
            // both arguments.
            MooXmlStringList param = new MooXmlStringList();
            return param.GetText();
        }

        /// <summary>
        /// Inicializuje editor na zaklade definicie akcie prilozenej k ID akcie.
        /// </summary>
        public void InitializeEditor(int ActionQueryId, bool readFromConfig)
        {
            // Do nothing
            return;
        }

        /// <summary>
        /// Event Page_Load.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                
            }
        }       
      
        #region Web Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify.
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            InitializeComponent();
        }
        #endregion
    }
}
