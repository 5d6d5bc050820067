/*
 * Defines an Entry subclass that filters what the user types. On every text change, it rolls the
 * text back to the previous value when the new text is longer than TextMaxLength or, in digit-only
 * mode, contains a non-digit. It also exposes a bindable corner radius and return type. Its
 * Completed event is raised only through InvokeCompleted.
 */
using System;
using Xamarin.Forms;

namespace LearningDiary
{
	public class CustomEntry : Entry
	{
		public event EventHandler Completed;

		//Radius property
		public float Radius
		{
			get { return (float)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create<CustomEntry, float>(
				s => s.Radius, 0.0f, BindingMode.TwoWay);

		public bool IsDigitalOnly { get; set; }
		public int TextMaxLength { get; set; }
        public CustomEntry()
		{
			IsDigitalOnly = false;
			// A value of -1 means there is no length limit, and both length checks in the handler
			// skip it.
			TextMaxLength = -1;
			TextChanged += CustomEntry_TextChanged;
		}

		private void CustomEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (IsDigitalOnly == true)
			{
				if (String.IsNullOrWhiteSpace(e.NewTextValue))
				{
					// Empty or whitespace-only text is accepted as it is, even in digit-only mode.
					return;
				}
				else if (TextMaxLength != -1 && e.NewTextValue.Length > TextMaxLength)
				{
					// For example, with TextMaxLength 4, typing a fifth character restores the old
					// four-character text; setting Text fires this handler again, and that value
					// passes.
					Text = e.OldTextValue;
					return;
				}
				else
				{
					var text = e.NewTextValue;
					for (int i = 0; i < text.Length; i++)
					{
						if (!char.IsDigit(text[i]))
						{
							Text = e.OldTextValue;
							return;
						}
					}
				}
			}
			else if (TextMaxLength != -1 && e.NewTextValue != null && e.NewTextValue.Length > TextMaxLength)
			{
				Text = e.OldTextValue;
				return;
			}
		}

		/// <summary>
		/// Gets or sets the type of the return.
		/// </summary>
		/// <value>The type of the return.</value>
		public ReturnType ReturnType
		{
			get { return (ReturnType)GetValue(ReturnTypeProperty); }
			set { SetValue(ReturnTypeProperty, value); }
		}

		public static readonly BindableProperty ReturnTypeProperty =
			BindableProperty.Create<CustomEntry, ReturnType>(
				s => s.ReturnType, ReturnType.Done, BindingMode.TwoWay);

		public void InvokeCompleted()
		{
			// Completed is raised with null event arguments.
			if (Completed != null)
				Completed(this, null);
		}
	}
}
