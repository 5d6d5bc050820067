/*
 * A SQLite table row for a branch: an auto-numbered ID, a key, a display name and a thumbnail.
 */
using SQLite;

namespace LearningDiary
{

    public class Branch
    {
        [PrimaryKey, AutoIncrement]
        public int BranchID { get; set; }

        public string BranchKey { get; set; }

        public string BranchFriendlyName { get; set; }

        public string BranchThumbnail { get; set; }


    }
}
