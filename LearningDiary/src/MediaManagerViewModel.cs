/*
 * Holds the state for a media manager page: a fixed three-entry menu, a replaceable list of media
 * and the current selection. Setting the selection is forwarded to subscribers of SelectItemEvent,
 * and deleting a media item removes it from both the bound list and the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LearningDiary.Resources;
using System.Collections.ObjectModel;

namespace LearningDiary
{
	public class MediaManagerViewModel : INotifyPropertyChanged
	{		
		/// <summary>
		/// This is a public delegate field rather than an event, and it is invoked with the
		/// selected Media as the sender and null event arguments.
		/// </summary>
		public EventHandler SelectItemEvent;

		private Media selectedItem;

		public ObservableCollection<MenuModel> MenuList { get; private set; }
			
		private ObservableCollection<Media> _mediaList = new ObservableCollection<Media>();
		public ObservableCollection<Media> MediaList 
		{
			get { return _mediaList; }
			set
			{
				_mediaList = value;
				if (PropertyChanged!=null)
				{
					// Replacing the whole collection raises this notification, so bindings switch
					// to the new list.
					OnPropertyChanged("MediaList");
				}
			}
		}

		public Media SelectedItem
		{
			get { return selectedItem; }
			set
			{
				selectedItem = value;
				if (SelectItemEvent!=null)
				{
					SelectItemEvent(selectedItem,null);
				}
			}
		}

		public MediaManagerViewModel()
		{
			ObservableCollection<MenuModel> menuTmp = new System.Collections.ObjectModel.ObservableCollection<MenuModel>();
			menuTmp.Add(new MenuModel { TargetType = typeof(MyPreferencesPage), Name = AppResources.MyPreferences });
			// The sign-out entry carries no page type, unlike the other two entries.
			menuTmp.Add(new MenuModel { TargetType = null, Name = AppResources.SignOut });
			menuTmp.Add(new MenuModel { TargetType = typeof(UserGuidePage), Name = AppResources.UserGuide });
			MenuList = menuTmp;
		}
		public void DeleteMedia(Media media)
		{
			// Removing the item from the observable list updates the bound view first, and then
			// the stored row is deleted.
			MediaList.Remove(media);
			DatabaseManager.DeleteMedia(media);
		}
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
