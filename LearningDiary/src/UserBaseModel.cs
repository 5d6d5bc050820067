/*
 * Plain data holder for a user's title, names, email address and language code.
 */
namespace LearningDiary
{
    public class UserBaseModel
    {
        public string Title { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public LanguageCodes LanguageCode { get; set; }
    }
}
