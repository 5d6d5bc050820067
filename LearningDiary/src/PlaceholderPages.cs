using Xamarin.Forms;

namespace LearningDiary
{
    /// <summary>
    /// Registration is not offered: PinCodeEntryPage hides its register button.
    /// </summary>
    public class RegistrationPage : LearningDiaryBasePage
    {
        public RegistrationPage(UserModel user)
        {
        }
    }

    /// <summary>
    /// Named by menus that nothing shows.
    /// </summary>
    public class UserGuidePage : LearningDiaryBasePage
    {
    }
}
