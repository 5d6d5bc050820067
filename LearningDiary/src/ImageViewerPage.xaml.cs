/*
 * Shows an image given as a string and closes the top modal page, without animation, on an event.
 */
using System;

using Xamarin.Forms;

namespace LearningDiary
{
	public partial class ImageViewerPage : LearningDiaryBasePage
	{
		public ImageViewerPage()
		{
			InitializeComponent();
		}

		async void BackgroundClicked (object sender, EventArgs args)
		{
			await Navigation.PopModalAsync (false);
		}

		public string Image{
			// The string converts implicitly to an ImageSource.
			set { ContentImage.Source = value;}
		}
	}
}
