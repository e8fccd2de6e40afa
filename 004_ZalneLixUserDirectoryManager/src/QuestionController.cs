/*
 * Loads dynamic question definitions and one user's stored answer through DataProvider.Instance(),
 * with CBO mapping reader rows onto QuestionInfo. GetQuestions passes the result of
 * Utils.IsDRIntegrate() as the module id.
 */
using System.Collections;
using DotNetNuke.Common.Utilities;
using ZalneLix.UserDirectoryManager.Utilities;

namespace ZalneLix.UserDirectoryManager
{
    public class QuestionController
    {

        public ArrayList GetQuestions()
        {

            return CBO.FillCollection(DataProvider.Instance().GetQuesions(Utils.IsDRIntegrate()),
                                      typeof (QuestionInfo));
        }

        public QuestionInfo GetQuestionValue(System.Guid questID, int userID)
        {
            QuestionInfo questionInfo = new QuestionInfo();
            // FillObject maps the first row, and ProcessTemplate treats a null result as no
            // answer.
            return (QuestionInfo)CBO.FillObject(DataProvider.Instance().GetQuestionValue(questID, userID), questionInfo.GetType());
        }
    }
}
