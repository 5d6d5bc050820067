/*
 * Android renderer for CustomEditor that replaces the native text view's background with the
 * begin_field drawable once the native control exists.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LearningDiary.CustomEditor), typeof(LearningDiary.Droid.AndCustomEditor))]
namespace LearningDiary.Droid
{
    public class AndCustomEditor : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackground(Resources.GetDrawable(Resource.Drawable.begin_field));
            }
        }
    }
}
