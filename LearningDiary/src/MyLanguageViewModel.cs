/*
 * Supplies bindable lists for a menu screen: two menu entries with localized names and nine
 * identical "logo" strings, both created once in the constructor and replaceable only from inside
 * the class.
 */
using Xamarin.Forms;
using System.ComponentModel;
using System.Collections.ObjectModel;
using LearningDiary.Resources;


namespace LearningDiary
{
	public class MyLanguageViewModel : INotifyPropertyChanged
	{

		public event PropertyChangedEventHandler PropertyChanged;
		public ObservableCollection<MenuModel> MenuList{get;private set; }
		public ObservableCollection<string> Languages {get;private set; }

		public MyLanguageViewModel()
		{
			// Menu names come from AppResources, so they follow the current culture; the sign-out
			// entry carries no page type, while the user-guide entry points at UserGuidePage.
			MenuList = new ObservableCollection<MenuModel> 
				{
				 new MenuModel { TargetType = null, Name = AppResources.SignOut},
				 new MenuModel { TargetType = typeof(UserGuidePage), Name =AppResources.UserGuide }
				};

			Languages = new ObservableCollection<string> { 
								"logo",
								"logo", 
								"logo",
								"logo",
								"logo",
								"logo",
								"logo",
								"logo",
								"logo"};
		}


		protected void OnPropertyChanged (string propertyName)
		{
			if (PropertyChanged != null) {
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		}
	}
}
