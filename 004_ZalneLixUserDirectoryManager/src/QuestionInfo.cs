/*
 * Data holder for one dynamic question and, when filled by GetQuestionValue, one user's Response;
 * CBO fills it by matching reader column names to these property names. ProcessTemplate reads only
 * DynamicQuestionID, Question and Response, and the flags are plain int properties rather than
 * bool.
 */
using System;

namespace ZalneLix.UserDirectoryManager
{
    public class QuestionInfo
    {
        public QuestionInfo()
        {
        }

        /// <summary>
        /// Key passed with a user id to GetQuestionValue to fetch that user's answer.
        /// </summary>
        public Guid DynamicQuestionID { get; set; }
        /// <summary>
        /// Question text that DR_ tokens are matched against, with spaces compared as underscores.
        /// </summary>
        public string Question { get; set; }
        public string Response { get; set; }
        public string HelpText { get; set; }
        public string QuestionType { get; set; }
        public int IsRequired { get; set; }
        public int DNNField { get; set; }
        public int PortalID { get; set; }
        public int ModuleID { get; set; }
        public int UserViewable { get; set; }
        public string OptionType { get; set; }
        public int SortOrder { get; set; }
        public int MaxLength { get; set; }
        public int InActive { get; set; }
        public string ExampleText { get; set; }
        public string RequiredFieldText { get; set; }
        public string DefaultValue { get; set; }
        public string ShortFieldName { get; set; }
        public int UseSQL { get; set; }
        public string SQLText { get; set; }
        public string JavaValidation { get; set; }
        public int IsReadOnly { get; set; }
        public int IsHidden { get; set; }
        public int TextboxLength { get; set; }
        public int PullInQuery { get; set; }
        public int PushToQuery { get; set; }
        public int PullInSession { get; set; }
        public int PushToSession { get; set; }
    }
}
