/*
 * Android side of the effect resolved as "LearningDiary.BorderEffect". Attaching it sets the
 * control's background from the shared Color property, and detaching restores the unselected
 * drawable.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using LearningDiary.Droid;
using System;

[assembly: Xamarin.Forms.ResolutionGroupName("LearningDiary")]
[assembly: Xamarin.Forms.ExportEffect(typeof(BorderEffect), "BorderEffect")]
namespace LearningDiary.Droid
{
    public class BorderEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Black picks the plain selected border; any other colour picks
                // entry_valid_select. A failure, such as a missing Control, is only logged.
                if (global::LearningDiary.BorderEffect.GetColor(Element) == Xamarin.Forms.Color.Black)
                {
                    Control.SetBackground(Control.Resources.GetDrawable(Resource.Drawable.entry_select));
                }
                else
                {
                    Control.SetBackground(Control.Resources.GetDrawable(Resource.Drawable.entry_valid_select));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        protected override void OnDetached()
        {
            try
            {
                Control.SetBackground(Control.Resources.GetDrawable(Resource.Drawable.entry_unselect));
            }
            catch
            {
            }
        }
    }
}
