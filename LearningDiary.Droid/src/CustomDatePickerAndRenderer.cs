/*
 * Registered for every DatePicker, this renderer restyles the native text field with the
 * begin_field background, black text and a 15 sp size, so pickers match the custom entries.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LearningDiary.Droid;
using Android.Views;
using Android.Graphics;
using Android.Util;

[assembly: ExportRenderer(typeof(DatePicker), typeof(CustomDatePickerAndRenderer))]
namespace LearningDiary.Droid
{
    public class CustomDatePickerAndRenderer : DatePickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackground(Resources.GetDrawable(Resource.Drawable.begin_field));
                Control.SetTextColor(global::Android.Graphics.Color.Black);
                // Sp units follow the user's font-scale setting, unlike plain pixels.
                Control.SetTextSize(ComplexUnitType.Sp, 15f);
            }
        }
    }
}
