// Stand-in for the hosted beta-testing service's surveys (BetaRegistrationCore.SurveyFeedback,
// SurveyBugReport), which no registry serves here: the questions a tester answers, by number.
using System.Collections.Generic;
using System.Linq;

namespace BetaRegistrationCore
{
    /// <summary>
    /// A survey: its name and its questions, numbered from 1.
    /// </summary>
    public abstract class Survey
    {
        protected Survey(string name, int questionCount)
        {
            this.name = name;
            Questions = Enumerable.Range(1, questionCount).Select(id => new SurveyQuestion(id)).ToList();
        }

        public string name { get; private set; }

        public List<SurveyQuestion> Questions { get; private set; }
    }

    public class SurveyQuestion
    {
        public SurveyQuestion(int id)
        {
            this.id = id;
        }

        public int id { get; private set; }

        public string answer { get; private set; }

        public void AnswerQuestion(string answer)
        {
            this.answer = answer;
        }
    }

    /// <summary>
    /// Feedback: title, description, feedback type.
    /// </summary>
    public class SurveyFeedback : Survey
    {
        public SurveyFeedback() : base("feedback", 3)
        {
        }
    }

    /// <summary>
    /// Bug report: title, description, and the answers to the form's three choices.
    /// </summary>
    public class SurveyBugReport : Survey
    {
        public SurveyBugReport() : base("bug_report", 5)
        {
        }
    }
}
