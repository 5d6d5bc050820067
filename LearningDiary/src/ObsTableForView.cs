/*
 * Holds one observation for display: pupil, date, title, author and class, plus its media,
 * comments, assessments and next steps in observable collections that the constructor creates
 * empty. Icons are loaded once from embedded images and shared across instances. Derived members
 * such as LikeIcon, HasMedias and CommentsCountDescription are computed on each read, so changes
 * reach bindings only through PropertyChanged: IsLike announces LikeIcon, and any change to the
 * constructor's Comments collection announces every property.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using LearningDiary.Resources;

namespace LearningDiary
{
	// renamed from MyObsPhotoList to ObsTableForView as it contains all tables not just the photo table
	public class ObsTableForView : INotifyPropertyChanged
	{
		/// <summary>
		/// Both thumb images are static, so every observation returns one of the same two
		/// ImageSource objects from LikeIcon.
		/// </summary>
		private static ImageSource blueImage = 
			ImageSource.FromResource (
			"LearningDiary.Resources.Images.thumb_blue.png",
			typeof(ImageResourceExtension).GetTypeInfo ().Assembly);
		
		private static ImageSource greenImage = 
			ImageSource.FromResource (
			"LearningDiary.Resources.Images.thumb_green.png",
			typeof(ImageResourceExtension).GetTypeInfo ().Assembly);

		private static ImageSource _commentIcon = 
			ImageSource.FromResource (
			"LearningDiary.Resources.Images.interface-3.png",
			typeof(ImageResourceExtension).GetTypeInfo ().Assembly);
		
		private static ImageSource _nextStepsIcon = 
			ImageSource.FromResource (
			"LearningDiary.Resources.Images.footprints.png",
			typeof(ImageResourceExtension).GetTypeInfo ().Assembly);
		
		private static ImageSource _assessmentsIcon = 
			ImageSource.FromResource (
			"LearningDiary.Resources.Images.a-mark.png",
			typeof(ImageResourceExtension).GetTypeInfo ().Assembly);
		public string ObsPupilName{get;set;}
		public int ObsPupilID{get;set;}
		public string ObsDate{get;set;}
		public string ObsTitle{get;set;}
		public string ObsAuthor{get;set;}
		public string ObsClass{get;set;}
		public int ObsID;

		// The string of this is not used in the UI. It's the HTML equivalent for the Author - ObsAuthor - old app 
		public string ObsComment{get;set;}

		[Newtonsoft.Json.JsonIgnore]
		public  ImageSource CommentIcon{
			get{return _commentIcon;}
		}

		[Newtonsoft.Json.JsonIgnore]
		public ImageSource NextStepsIcon{
			get{return _nextStepsIcon;}
		}

		[Newtonsoft.Json.JsonIgnore]
		public ImageSource AssessmentsIcon{
			get{return _assessmentsIcon;}
		}

		bool _isLike;
		public bool IsLike {
			get { return _isLike; }
			set {
				// The notification names LikeIcon rather than IsLike, so bindings on the icon
				// re-read it after the flag changes.
				_isLike = value;
				OnPropertyChanged("LikeIcon");
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public ImageSource LikeIcon{
			get{
				if(IsLike){
					return greenImage;
				}
				return blueImage;
			}
		}

		public ObservableCollection<ObsPhotoTable> Medias{get;set;}

		public ObservableCollection<ObsCommentTable> Comments{get;set;}

		[Newtonsoft.Json.JsonIgnore]
		public bool HasMedias{
			get{
				// False on a fresh instance, since the constructor starts Medias empty.
				return Medias.Any();
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public string CommentsCountDescription{
			get{
				//I don't think this never hits, but just in case
				if (Comments == null) {
					return "";
				}

				// Example: three comments give "(3)"; zero comments give an empty string, as does
				// a null collection.
				if(Comments.Count > 0) {
					return String.Format("({0})",Comments.Count);
				}
				return "";
			}
		}

		public ObservableCollection<ObsAssessmentTable> Assessments {get;set;}

		public ObservableCollection<ObsNextStepTable> NextSteps {get;set;}

		 public ObsTableForView()
		{
			Comments = new ObservableCollection<ObsCommentTable>();
			// This subscription is what refreshes CommentsCountDescription when comments are added
			// or removed.
			Comments.CollectionChanged += Comments_CollectionChanged;

			 

			Medias = new ObservableCollection<ObsPhotoTable>();


			Assessments = new ObservableCollection<ObsAssessmentTable>();
			 NextSteps = new ObservableCollection<ObsNextStepTable>();
		}

		void Comments_CollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// An empty property name tells bindings that all properties of this object may have
			// changed.
			OnPropertyChanged("");
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged (string propertyName)
		{
			if (PropertyChanged != null) {
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		}
		
		public string ByColonText{
			// Appends a colon and a space to the localized word.
			get { return AppResources.By + ": ";}
		}
		
		public string OnColonText{
			get { return AppResources.On + ": ";}
		}
	}
}
