/*
 * Renders a grid's users as an HTML table inside one literal, filling a stored per-user template
 * for each user. On the first request, Page_Load needs a grid user list in session plus template
 * and portalid query values. It picks the user IDs, loadTemplate reads and HTML-decodes the
 * template markup, and buildXmlData wraps one processTemplate result per user in a table row.
 * getFieldsFromTemplate finds the bracketed placeholders once, and processTemplate swaps each one
 * for a user, profile or question value.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using ZalneLix.UserDirectoryManager.Utilities;
using DotNetNuke.Entities.Users;
using ZalneLix.UserDirectoryManager.Data;
using System.Data.SqlClient;
using System.Xml;

namespace ZalneLix.UserDirectoryManager.GV
{
	public class HtmlExport : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal _litResult;
		
	
		protected override void OnInit(EventArgs e)
		{			
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.Page.IsPostBack)
			{
				

				// All three values must be present or the literal stays as declared; the session
				// list is required even when the tabmoduleid branch below does not use it.
				if(Session[Const._sess_Grid_Users] != null && Request.QueryString["template"] != null && Request.QueryString["portalid"] != null)
				{
					string _templateName = Request.QueryString["template"];
					// int.Parse throws on a non-numeric portalid, so a bad query string fails the
					// request instead of rendering nothing.
					int _portalID = int.Parse(Request.QueryString["portalid"]);

					// The template text is HTML-decoded so that encoded markup such as &lt;b&gt;
					// becomes real tags before placeholders are replaced; an empty template stays
					// empty.
					string _template = Server.HtmlDecode(loadTemplate(_templateName));

					System.Collections.ArrayList _arrUsers;
					// With tabmoduleid given, user IDs are queried fresh using that module's sort
					// settings, and moduleid must then also be present and numeric or int.Parse
					// throws; without it, the IDs held in session are used as they stand.
					if( Request.QueryString["tabmoduleid"] != null)
					{
						int _tabmoduleid = int.Parse(Request.QueryString["tabmoduleid"]);
						int _moduleid = int.Parse(Request.QueryString["moduleid"]);

						DotNetNuke.Entities.Modules.ModuleController _adapater = new DotNetNuke.Entities.Modules.ModuleController();
						System.Collections.Hashtable settings = _adapater.GetModuleSettings(_moduleid);
						string direction = Utilities.Utils.GetSettings("UDMGVHtmlSortDir", "asc", settings).ToString();
						string _sortfield = Utilities.Utils.GetSettings("UDMGVHtmlSortField", "userid", settings).ToString().ToLower();

						int totalRecords = 0;
						DataProvider _adapterUsers = DataProvider.Instance();
						// Page 1 and a page size of 20 are passed as the paging arguments;
						// totalRecords is filled but not read here.
						System.Data.IDataReader drUsers   = _adapterUsers.MDPro_GetUsersQuick( _portalID, null, null, 0, null, null, null, 0, null, null, null, 0, null, "OR", 1, 20, _tabmoduleid, _sortfield, string.Empty, string.Empty, direction, ref totalRecords, "A", "A", "A");
						_arrUsers = Utilities.Utils.GetUserIDsFromDataReader(drUsers);
					}
					else
						_arrUsers = Session[Const._sess_Grid_Users] as ArrayList;

					_litResult.Text += buildXmlData(_arrUsers, _template, _portalID);				
				}
				
			}

		}

		private string loadTemplate(string templateName)
		{
			// Both the requested file and the templates folder are resolved to absolute paths; a
			// name such as ../x resolves outside the folder, and the method then returns an empty
			// template.
			string _templateTemp = this.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/templates/" +  templateName);
			string _templatePath = System.IO.Path.GetFullPath(Server.MapPath(_templateTemp));
			// The trailing separator is forced so that a sibling folder whose name merely begins
			// with templates, e.g. templatesOld, does not pass the prefix check.
			string _templateDir = System.IO.Path.GetFullPath(Server.MapPath(this.ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/templates"))).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
			if (!_templatePath.StartsWith(_templateDir, StringComparison.OrdinalIgnoreCase))
				return "";
			XmlDocument _xmlDocTemp = new XmlDocument();
			_xmlDocTemp.XmlResolver = null;
			_xmlDocTemp.Load(_templatePath);
			XmlNode _tRows = _xmlDocTemp.SelectSingleNode("template");

			// Reads the usertemplate child of the root template element, with the empty string as
			// the value used when it is absent.
			return DotNetNuke.Common.Utilities.XmlUtils.GetNodeValue(_tRows, "usertemplate", "");
		}

		private static string buildXmlData(System.Collections.ArrayList arrUsers, string template, int portalID)
		{
			// An empty user list gives just an empty table element; each user's filled template
			// sits in its own single-cell row.
			string _xmlData = "<table>";
			System.Collections.ArrayList tempFields = getFieldsFromTemplate(template);
			foreach(int _userid in arrUsers)
			{
				UserInfo _userInfo = UserController.GetUserById(portalID, _userid);
				_xmlData += "<tr><td>" + processTemplate(template, tempFields, _userInfo, portalID) + "</td></tr>";

			}
			_xmlData += @"</table>";

			return _xmlData;
		}

		private static System.Collections.ArrayList getFieldsFromTemplate(string templateText)
		{
			System.Collections.ArrayList retVal = new System.Collections.ArrayList();
			if (!String.IsNullOrEmpty(templateText))
			{
				// Matches a bracketed word, optionally followed by whitespace and a second word:
				// [Email] and [User Name] match, while [Last Login Date] does not because it has
				// three words. Duplicates are kept in order of appearance.
				System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(@"\[\w+\s*\w*\]");
				System.Text.RegularExpressions.Match _regexMatch = _regex.Match(templateText);			
				while(_regexMatch.Success)
				{
					retVal.Add(_regexMatch.Value);
					_regexMatch =_regexMatch.NextMatch();
				}
			}		
			return retVal;
		}



		private static string processTemplate(string templateText, System.Collections.IList fields, UserInfo userInfo, int portalID)
		{
			string _tempField;
			
			System.Collections.ArrayList _allQuestions = null;
			QuestionController _adapter = new QuestionController();

			string retVal = templateText;
            DotNetNuke.Entities.Profile.ProfilePropertyDefinitionCollection properties = DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(portalID, false, false);
			DotNetNuke.Common.Lists.ListController objListController = new DotNetNuke.Common.Lists.ListController();

			if(Utilities.Utils.IsDRIntegrate() != 0)
				_allQuestions = _adapter.GetQuestions();

			for (int i = 0; i < fields.Count; i++)
			{
				// Strips the brackets, so [User Name] becomes User Name for the case-sensitive
				// switch; the bracketed form stays the search text, so every occurrence in the
				// template is replaced.
				_tempField = fields[i].ToString().Replace("[", "").Replace("]", "");

				switch(_tempField)
				{
					case "User Name":
						retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.Username));
						break;
					case "Display Name":
						retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.DisplayName));
						break;
					case "Email":
                        retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlDecode(Utilities.Utils.FormatEmail(userInfo.Email)));
						break;
					case "Create Date":
						retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.Membership.CreatedDate.ToString()));
						break;
					case "LastLogin Date":
						retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(userInfo.Membership.LastLoginDate.ToString()));
						break;
					default:
						
						// A token containing DR_ is matched against dynamic questions:
						// [DR_Favorite Color] becomes Favorite_Color and is compared with each
						// question text after its spaces also become underscores. If no question
						// matches, the placeholder is left in the output.
						if(_tempField.Contains("DR_"))
						{
							if (Utilities.Utils.IsDRIntegrate() != 0)
							{
								if (_allQuestions != null){
									foreach (QuestionInfo _q in _allQuestions)
									{
										if(_tempField.Replace("DR_", "").Replace(" ", "_") != _q.Question.Replace(" ", "_"))
											continue;
										QuestionInfo _userAnswer = _adapter.GetQuestionValue(_q.DynamicQuestionID, userInfo.UserID);
										if (_userAnswer != null)
											retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(_userAnswer.Response));
										else
											retVal = retVal.Replace(fields[i].ToString(), "");										
									}							
								}
							}
							else
								retVal = retVal.Replace(fields[i].ToString(), "");	
								
							
						}
						else
						{
							DotNetNuke.Entities.Profile.ProfilePropertyDefinition property; 
							// Any other token is looked up as a profile property name; an unknown
							// name is replaced with an empty string.
							property = properties.GetByName(_tempField); 
							if (property != null) 
							{ 
								string _propVal = userInfo.Profile.GetPropertyValue(property.PropertyName); 
								if (property.PropertyName.ToUpper() == "WEBSITE")
								{								
									if (string.IsNullOrEmpty(_propVal))								
										retVal = retVal.Replace(fields[i].ToString(), "");								
									else
                                        retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(_propVal));
								}
								else
								{								
									retVal = retVal.Replace(fields[i].ToString(), HttpUtility.HtmlEncode(_propVal));
								}  
							}
							else
								retVal = retVal.Replace(fields[i].ToString(), "");
						}
						break;
				}

			}

			return retVal;
		}
	}
}
