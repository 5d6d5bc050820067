using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace LearningDiary
{
	/// <summary>
	/// Base for app screens: white background, navigation bar hidden everywhere except Windows,
	/// where OnAppearing decides it per host.
	/// </summary>
	public class LearningDiaryBasePage : ContentPage
	{
		public EventHandler MenuClickEvent;
		/// <summary>
		/// Captured on the constructing thread, so the page must be created on the UI thread or the
		/// call throws.
		/// </summary>
		readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();

		/// <summary>
		/// Initializes a new instance of the LearningDiary.LearningDiaryBasePage class.
		/// </summary>
		public LearningDiaryBasePage()
		{   
			BackgroundColor = Color.White;

			// Hiding here keeps non-Windows pages free of a bar; Windows defers the choice to
			// OnAppearing because Parent is not yet set.
			if (Device.OS != TargetPlatform.Windows) {
				NavigationPage.SetHasNavigationBar(this, false);
			}
		}

		/// <summary>
		/// On Windows, shows the navigation bar with the app colours when the page is hosted
		/// directly under the root page, and hides it otherwise.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (Device.OS == TargetPlatform.Windows)
			{
				//Lets make sure that our App view has the global template
				NavigationPage page = this.Parent as NavigationPage;
				if (page != null)
				{   
					// Only a NavigationPage sitting directly under RootPage shows the bar; deeper
					// stacks hide both the page and its host.
					if (page.Parent is RootPage)
					{
						NavigationPage.SetHasNavigationBar(this, true);
						NavigationPage.SetHasNavigationBar(page, true);
						page.BarTextColor = Color.White;
						page.BarBackgroundColor = Color.FromHex("#0066CC");
					}
					else
					{
						NavigationPage.SetHasNavigationBar(this, false);
						NavigationPage.SetHasNavigationBar(page, false);
					}
				}
			}
		}

		/// <summary>
		/// Returns true at once on non-Android platforms; on Android it asks only when not already
		/// granted, and any exception counts as denied.
		/// </summary>
		public async Task<bool> RequestCameraPermission()
		{
			try
			{
				if (Device.OS != TargetPlatform.Android)
					return true;

				var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
				if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
				{
					// The rationale alert is awaited first so the system prompt never covers it.
					if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera))
					{
						await DisplayAlert("Allow camera access", "The application needs access to the camera in order to take photos and video.", "OK");
					}

					var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
					// The request result replaces the checked status, so the check below sees the
					// user's answer.
					status = results[Plugin.Permissions.Abstractions.Permission.Camera];
				}

				if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
				{
					await DisplayAlert("Camera access denied", "Can not continue, try again.", "OK");
					return false;
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Takes a photo via the camera and saves it to the album.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		public async Task CameraButtonClicked(object sender, EventArgs args)
		{
			// Media must be initialized before its availability flags are read.
			await Plugin.Media.CrossMedia.Current.Initialize();
			if (!await RequestCameraPermission())
			{
				return;
			}

			var MediaService = Plugin.Media.CrossMedia.Current;

			if (!MediaService.IsCameraAvailable || !MediaService.IsTakePhotoSupported)
			{
				await DisplayAlert(LearningDiary.Resources.AppResources.Failed, LearningDiary.Resources.AppResources.NoCameraAvailable, LearningDiary.Resources.AppResources.Ok);
				return;
			}			

			var photoOptions = new Plugin.Media.Abstractions.StoreCameraMediaOptions
			{
				SaveToAlbum = true
			};
			// The returned file is discarded; the photo is kept only through SaveToAlbum.
			await MediaService.TakePhotoAsync(photoOptions);
		}   

		/// <summary>
		/// Records a video with the camera and saves it to the album, as CameraButtonClicked does
		/// for a photo.
		/// </summary>
		public async Task VideoButtonClicked(object sender, EventArgs args)
		{
			await Plugin.Media.CrossMedia.Current.Initialize();
			if (!await RequestCameraPermission())
			{
				return;
			}

			var MediaService = Plugin.Media.CrossMedia.Current;

			if (!MediaService.IsCameraAvailable || !MediaService.IsTakeVideoSupported)
			{
				await DisplayAlert(LearningDiary.Resources.AppResources.Failed, LearningDiary.Resources.AppResources.NoCameraAvailable, LearningDiary.Resources.AppResources.Ok);
				return;
			}

			await MediaService.TakeVideoAsync(new Plugin.Media.Abstractions.StoreVideoOptions
			{
				SaveToAlbum = true
			});
		}

		/// <summary>
		/// This method pushes/presents the App's Global master page
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		public void MenuButtonClicked(object sender, EventArgs args)
		{
			// Toggles the master menu, so a second tap closes it.
			App.rootPage.IsPresented = !App.rootPage.IsPresented;
		}
	}
}
