/*
 * Subclasses the Xamarin.Forms DatePicker without adding any members, giving views a separate
 * type.
 */
using Xamarin.Forms;

namespace LearningDiary
{
    public class CustomDatePicker : DatePicker
    {
        public CustomDatePicker()
        {
        }
    }
}
