// Stand-in for Xamarin.Forms.Platform.Android: the renderer and effect base classes the app
// derives from. They are registered by their export attributes; nothing creates or draws them.
using System;
using AButton = Android.Widget.Button;
using AEditText = Android.Widget.EditText;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context)
        {
        }

        /// <summary>
        /// Never set in this stub, so it is always null; Xamarin.Forms sets it and then calls
        /// OnElementChanged.
        /// </summary>
        public TElement Element { get; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        /// <summary>
        /// Always null here; Xamarin.Forms sets it through SetNativeControl.
        /// </summary>
        public TNativeView Control { get; }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
    }

    public class EntryRenderer : ViewRenderer<Entry, AEditText>
    {
    }

    public class EditorRenderer : ViewRenderer<Editor, AEditText>
    {
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, AEditText>
    {
    }

    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }
}
