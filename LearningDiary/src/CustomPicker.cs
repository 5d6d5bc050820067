/*
 * Declares a Picker subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace LearningDiary
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {
        }
    }
}
