/*
 * Attaches a border colour, black unless set, to any bindable element, which the platform effect
 * registered as "LearningDiary.BorderEffect" reads through GetColor. Adding a LabelBorderEffect to
 * an element's Effects resolves that effect by name. CustomEditor adds no members to Editor.
 */
using Xamarin.Forms;

namespace LearningDiary
{
    /// <summary>
    /// Border colour that the platform's "LearningDiary.BorderEffect" reads from the element.
    /// </summary>
    public static class BorderEffect
    {
        /// <summary>
        /// Attached, so any element can carry it in XAML as BorderEffect.Color without subclassing,
        /// and any element that never sets it reads Color.Black.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(BorderEffect), Color.Black);

        public static Color GetColor(BindableObject view)
        {
            return (Color)view.GetValue(ColorProperty);
        }

        public static void SetColor(BindableObject view, Color value)
        {
            view.SetValue(ColorProperty, value);
        }
    }

    public class LabelBorderEffect : RoutingEffect
    {
        public LabelBorderEffect() : base("LearningDiary.BorderEffect")
        {
        }
    }

    public class CustomEditor : Editor
    {
    }
}
