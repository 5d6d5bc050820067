using SQLite;
/// <summary>
/// The user model.
/// </summary>
namespace LearningDiary
{
    /// <summary>
    /// Used to store the temporary user details before activating the app
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey, AutoIncrement]        
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the reg code.
        /// </summary>
        /// <value>The reg code.</value>
        public string RegCode { get; set; }
        /// <summary>
        /// Gets or sets the pupil DOB.
        /// </summary>
        /// <value>The pupil DOB.</value>
        public string PupilDOB { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; set; }
        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get; set; }
        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>The email address.</value>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Gets or sets the tel number.
        /// </summary>
        /// <value>The tel no.</value>
        public string TelNo { get; set; }
        /// <summary>
        /// Gets or sets the mob number.
        /// </summary>
        /// <value>The mob no.</value>
        public string MobNo { get; set; }
        /// <summary>
        /// Gets or sets the opt out.
        /// </summary>
        /// <value>The opt out.</value>
        public string OptOut { get; set; }
    }
}
