/*
 * Defines the stored settings row, holding the PIN, access and refresh tokens, user identity,
 * language choices, last viewed pupil and notification flags, keyed by an auto-increment Id.
 */
using SQLite;

namespace LearningDiary
{
	public class Settings
	{
		/// <summary>
		/// Stays 0 until the first insert assigns it, which SaveSettings uses to choose between
		/// insert and update.
		/// </summary>
		[PrimaryKeyAttribute, AutoIncrementAttribute]
        public int Id { get; set; }
		public string PINCode { get; set; }

        public string AccessToken { get; set; }
        public string RefresshToken { get; set; }
        public int TokenExpirendSecs { get; set; }
        public long LastAcessTickSecs { get; set; }

        public string UserGUID { get; set; }

        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string UserTitle { get; set; }
        public bool CommentLanguageAgree { get; set; }

        public string DefaultLanguage { get; set; }

        /// <summary>
        /// Both the initializer and the constructor set this to -1; rows loaded from the database
        /// carry their stored value.
        /// </summary>
        public int LastViewedPupilID { get; set; } = -1;
        public int NotificationFlags { get; set; }

        public Settings()
        {
            LastViewedPupilID = -1;
        }
    }
}
