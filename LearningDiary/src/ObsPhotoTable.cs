/*
 * Describes one photo or video attached to an observation, with display-only members kept out of
 * JSON through JsonIgnore. The play icon is loaded once and shared by every instance, and
 * ImageSource notifies bindings each time it is assigned.
 */
using System.ComponentModel;
using System.Reflection;
using Xamarin.Forms;

namespace LearningDiary
{
	public class ObsPhotoTable : INotifyPropertyChanged
	{
		private static ImageSource _playIcon = 
			ImageSource.FromResource (
			"LearningDiary.Resources.Images.play.png",
			typeof(ImageResourceExtension).GetTypeInfo ().Assembly);
		
 
		ImageSource _imageSource;
		public int ObsDetailID;
		
		public int PhotoTypeID { get; set; }
		
 
		public int PhotoID;

		[Newtonsoft.Json.JsonIgnore]
		public ImageSource PlayIcon { 
			get{return _playIcon;}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		
		public string PhotoThumbnailPath{get;set;}

		[Newtonsoft.Json.JsonIgnore]
		public bool IsVideo{
			get {
				// True only when PhotoTypeID equals MediaType.VIDEO; any other type ID counts as
				// not a video.
				return PhotoTypeID == (int)MediaType.VIDEO;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public ImageSource ImageSource{
			get { return _imageSource; }
			set {
				_imageSource = value;
				if (PropertyChanged != null){
					PropertyChanged (this, new PropertyChangedEventArgs("ImageSource"));
				}
			}
		}
	}
}
