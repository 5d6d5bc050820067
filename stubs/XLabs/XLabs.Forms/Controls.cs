// Stand-in for XLabs.Forms: the controls (ExtendedLabel, ExtendedPicker, CheckBox, Separator)
// as Forms views with the bindable properties the app sets. Nothing draws them here.
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty IsUnderlineProperty =
            BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(ExtendedLabel), false);

        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
        }
    }

    /// <summary>
    /// A picker whose items are shown by the property named in DisplayProperty.
    /// </summary>
    public class ExtendedPicker : Picker
    {
        public static readonly BindableProperty DisplayPropertyProperty =
            BindableProperty.Create(nameof(DisplayProperty), typeof(string), typeof(ExtendedPicker), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // This stub shows each item through the picker's ItemDisplayBinding, whereas
                    // XLabs fills the picker's Items by reading the named property of each item. A
                    // null or empty name clears the binding, so the items show by ToString.
                    var path = (string)newValue;
                    ((ExtendedPicker)bindable).ItemDisplayBinding = string.IsNullOrEmpty(path) ? null : new Binding(path);
                });

        public string DisplayProperty
        {
            get { return (string)GetValue(DisplayPropertyProperty); }
            set { SetValue(DisplayPropertyProperty, value); }
        }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var checkBox = (CheckBox)bindable;
                    checkBox.CheckedChanged?.Invoke(checkBox, EventArgs.Empty);
                });

        public static readonly BindableProperty DefaultTextProperty =
            BindableProperty.Create(nameof(DefaultText), typeof(string), typeof(CheckBox), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CheckBox), Color.Default);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(CheckBox), -1.0);

        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
    }

    public enum StrokeType
    {
        Solid,
        Dashed
    }

    /// <summary>
    /// A line between items, with space before and after it.
    /// </summary>
    public class Separator : View
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Separator), Color.Default);

        public static readonly BindableProperty ThicknessProperty =
            BindableProperty.Create(nameof(Thickness), typeof(double), typeof(Separator), 1.0);

        public static readonly BindableProperty SpacingBeforeProperty =
            BindableProperty.Create(nameof(SpacingBefore), typeof(double), typeof(Separator), 0.0);

        public static readonly BindableProperty SpacingAfterProperty =
            BindableProperty.Create(nameof(SpacingAfter), typeof(double), typeof(Separator), 0.0);

        public static readonly BindableProperty StrokeTypeProperty =
            BindableProperty.Create(nameof(StrokeType), typeof(StrokeType), typeof(Separator), StrokeType.Solid);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public double SpacingBefore
        {
            get { return (double)GetValue(SpacingBeforeProperty); }
            set { SetValue(SpacingBeforeProperty, value); }
        }

        public double SpacingAfter
        {
            get { return (double)GetValue(SpacingAfterProperty); }
            set { SetValue(SpacingAfterProperty, value); }
        }

        public StrokeType StrokeType
        {
            get { return (StrokeType)GetValue(StrokeTypeProperty); }
            set { SetValue(StrokeTypeProperty, value); }
        }
    }
}
