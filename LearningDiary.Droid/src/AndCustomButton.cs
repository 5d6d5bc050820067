/*
 * Android renderer for CustomButton that turns off the platform's automatic upper-casing, so
 * button text shows in the case it was given.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LearningDiary.CustomButton), typeof(LearningDiary.Droid.AndCustomButton))]
namespace LearningDiary.Droid
{
    public class AndCustomButton : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (this.Control != null)
            {
                this.Control.SetAllCaps(false);
            }
        }
    }
}
