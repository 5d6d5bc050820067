/*
 * Registered for every NavigationPage, this renderer hides the hosting activity's native action
 * bar each time a page element is attached, so only Forms content shows.
 */
using global::Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(LearningDiary.Droid.AndCustomNavigationPage))]
namespace LearningDiary.Droid
{
    public class AndCustomNavigationPage : NavigationRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            var activity = (Activity)Context;
            activity.ActionBar.Hide();
        }
    }
}
