/*
 * Android renderer for CustomEntry that gives the native field the begin_field background and ties
 * the soft keyboard's action key to the shared ReturnType. OnElementChanged first maps ReturnType
 * to an IME action and label through SetReturnType, then handles the key press. On that press the
 * entry gives up focus unless the type is Next, and Completed is raised in every case.
 */
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LearningDiary.CustomEntry), typeof(LearningDiary.Droid.AndCustomEntry))]
namespace LearningDiary.Droid
{
    public class AndCustomEntry : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackground(Resources.GetDrawable(Resource.Drawable.begin_field));
            }

            // Both the native control and the element must be present before the handler is wired;
            // the cast result is checked in the same condition.
            var entry = (CustomEntry)Element;
            if (Control != null && entry != null)
            {
                SetReturnType(entry);

                Control.EditorAction += (object sender, global::Android.Widget.TextView.EditorActionEventArgs args) =>
                {
                    // Next keeps focus so the following field can take it; every other type
                    // unfocuses the entry.
                    if (entry.ReturnType != ReturnType.Next)
                    {
                        entry.Unfocus();
                    }
                    entry.InvokeCompleted();
                };
            }
        }

        /// <summary>
        /// Sets both ImeOptions and the visible label of the action key. Any ReturnType not listed,
        /// such as Default or Done, falls back to Done.
        /// </summary>
        void SetReturnType(CustomEntry entry)
        {
            switch (entry.ReturnType)
            {
                case ReturnType.Go:
                    {
                        Control.ImeOptions = Android.Views.InputMethods.ImeAction.Go;
                        Control.SetImeActionLabel("Go", Android.Views.InputMethods.ImeAction.Go);
                        break;
                    }
                case ReturnType.Next:
                    {
                        Control.ImeOptions = Android.Views.InputMethods.ImeAction.Next;
                        Control.SetImeActionLabel("Next", Android.Views.InputMethods.ImeAction.Next);
                        break;
                    }
                case ReturnType.Send:
                    {
                        Control.ImeOptions = Android.Views.InputMethods.ImeAction.Send;
                        Control.SetImeActionLabel("Send", Android.Views.InputMethods.ImeAction.Send);
                        break;
                    }
                case ReturnType.Search:
                    {
                        Control.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
                        Control.SetImeActionLabel("Search", Android.Views.InputMethods.ImeAction.Search);
                        break;
                    }
                default:
                    {
                        Control.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
                        Control.SetImeActionLabel("Done", Android.Views.InputMethods.ImeAction.Done);
                        break;
                    }
            }
        }
    }
}
