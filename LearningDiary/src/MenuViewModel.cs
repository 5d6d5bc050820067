/*
 * Builds the entries of a menu, choosing in the constructor between a five-item list that starts
 * with a child-selection entry and a four-item list without it. The list is exposed through
 * MenuList, whose setter raises PropertyChanged so bound views refresh when the whole collection
 * is replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using LearningDiary.Resources;

namespace LearningDiary
{
	public class MenuViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing store for MenuList; assigning it directly skips the change notification.
		/// </summary>
		public ObservableCollection<MenuModel> _menuList { get; private set; }

		public ObservableCollection<MenuModel> MenuList
		{
			get { return _menuList; }
			set
			{
				// Only replacing the collection notifies here; item additions and removals are
				// reported by ObservableCollection itself.
				_menuList = value;
				if (PropertyChanged != null)
					OnPropertyChanged("MenuList");
			}
		}

		public MenuViewModel(bool hasMultipleChildren)
		{
			// True yields five entries with SelectChild first; false yields the other four
			// unchanged.
			if(hasMultipleChildren)
			{
				MenuList = new ObservableCollection<MenuModel>
				{
					new MenuModel
					{
						// Only MyPreferences gets a page type; every other entry has null
						// TargetType.
						IconName = "person_white.png",
						TargetType = null,
						Name = AppResources.SelectChild
					},
					new MenuModel
					{
						IconName = "camera_icon_white.png",
						TargetType = null,
						Name = AppResources.TakePhoto
					},
					new MenuModel
					{
						IconName = "video_icon_white.png",
						TargetType = null,
						Name = AppResources.TakeVideo
					},
					new MenuModel
					{
						IconName = "cogwheel.png",
						TargetType = typeof(MyPreferencesPage),
						Name = AppResources.MyPreferences
					},
					new MenuModel
					{
						IconName = "sign-out-option.png",
						TargetType = null,
						Name = AppResources.SignOut
					}
				};
			}
			else
			{
				MenuList = new ObservableCollection<MenuModel>
				{
					new MenuModel
					{
						IconName = "camera_icon_white.png",
						TargetType = null,
						Name = AppResources.TakePhoto
					},
					new MenuModel
					{
						IconName = "video_icon_white.png",
						TargetType = null,
						Name = AppResources.TakeVideo
					},
					new MenuModel
					{
						IconName = "cogwheel.png",
						TargetType = typeof(MyPreferencesPage),
						Name = AppResources.MyPreferences
					},
					new MenuModel
					{
						IconName = "sign-out-option.png",
						TargetType = null,
						Name = AppResources.SignOut
					}
				};
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// Nothing is raised during construction, since no handler can subscribe before the
			// constructor finishes.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	}
}
