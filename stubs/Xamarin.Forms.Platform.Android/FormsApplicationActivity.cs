// Stand-in for Xamarin.Forms.Platform.Android: the activity that shows a Forms app.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            Platform.Load(application);
        }
    }
}
