/*
 * Holds plain records about pupil observations and their details, comments, next steps,
 * assessments and likes, with no logic of their own. Records relate only through shared integer
 * IDs, such as an observation ID or pupil ID, which callers must keep consistent.
 */
using SQLiteNetExtensions.Attributes;
using SQLite;
using Xamarin.Forms;

namespace LearningDiary
{   
    /// <summary>
    /// With no access modifier this class is internal by default, so only code in this assembly can
    /// use it.
    /// </summary>
    class ObsTable
    {        
        public int ObsID;
        public string ObsPupilName;
        public int ObsPupilID;
        public string ObsDate;
        public string ObsTitle;
        public string ObsAuthor;
        public string ObsClass;
    }

    internal class ObsDetailTable
    {        
        /// <summary>
        /// Links this detail back to the ObsTable record with the same ObsID.
        /// </summary>
        public int ObsID;
        public int ObsDetailID;
        public string ObsDetailText;
    }

    public class ObsCommentTable
    {        
        public string CommentDate { get; set; }
        public int CommentPupilID;
        public int CommentObsID;
        public string CommentUserName { get; set; }
        public string CommentDescription { get; set; }
    }

    public class ObsNextStepTable
    {        
        public string NextStepDate { get; set; }
        public int NextStepPupilID;
        public int NextStepObsID;
        public string NextStepText { get; set; }
        /// <summary>
        /// Being a bool field, it starts as false, so a new next step counts as not complete until
        /// it is set.
        /// </summary>
        public bool NextStepComplete;
    }

    public class ObsAssessmentTable
    {        
        public int AssessmentObsID;
        public string AssessmentDate { get; set; }
        public string AssessmentArea { get; set; }
        public string AssessmentCategory { get; set; }
        public string AssessmentLevel { get; set; }
        public string AssessmentOutcome { get; set; }
        /// <summary>
        /// Holds a Xamarin.Forms Color rather than text.
        /// </summary>
        public Color AssessmentAchievement { get; set; }
    }

    public class ObsLikeTable
    {
        public int ObsID { get; set; }

        public string ObsUserGuid { get; set; }
    }
}
