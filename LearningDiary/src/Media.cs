/*
 * Represents one media file attached to an observation, stored in SQLite and serialized through a
 * data contract. Only the file name is kept, and full and thumbnail paths are built on demand
 * under the directory returned by the platform's IMediaManager service. The same object also
 * builds multipart upload content from the file and notifies bound views when its selection
 * changes.
 */
using System.IO;
using SQLite;
using FFImageLoading.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using XLabs.Forms.Behaviors;
using Xamarin.Forms;
using System.Runtime.Serialization;
using SQLiteNetExtensions.Attributes;
using Xamarin;
using System.ComponentModel;

namespace LearningDiary
{
	/// <summary>
	/// With DataContract, only members marked DataMember are serialized: the type, the file name
	/// and the thumbnail name.
	/// </summary>
	[DataContract]
	public class Media  : INotifyPropertyChanged{
		private bool selectedItem;

		[PrimaryKey, AutoIncrement]
		public int MediaID { get; set; }

		[ForeignKey(typeof(Observation))]
		public int MediaObservationID { get; set; }

		public string MediaFileName { get; set;}

		[Ignore]
		public string Source { 
			get { return MediaFileName; }
		}

		[DataMember(Name="TypeID")]
		public MediaType MediaTypeID { get; set;}

		[DataMember(Name="File")]
		public string FileName { get { return Path.GetFileName(MediaFileName); } }

		[DataMember(Name="ThumbnailFile")]
		[Ignore]
		public string ThumbnailFile { get
			{
				// The original extension is kept, so "clip.mp4" gives "clip_thumb.mp4", which is a
				// different name from the one GetThumbsPath builds.
				return Path.GetFileNameWithoutExtension(MediaFileName) + "_thumb" + Path.GetExtension(MediaFileName);
			}
		}
			
		[Ignore]
		public bool SelectedItem { 
			get{
				return selectedItem;
			}
			set{
				selectedItem = value;
				OnPropertyChanged("SelectedItem");
			}
		}

		[Ignore]
		public bool IsVideo { get{ 
				return (MediaTypeID == MediaType.VIDEO);
			} }
		[Ignore]
		public bool IsPhoto { 
			get{
				return (MediaTypeID == MediaType.PHOTO);
			} }
		[Ignore]
		public bool IsAudio { get{ 
				return (MediaTypeID == MediaType.AUDIO);
			} }
		[Ignore]
		public Aspect ImageAspect { get{ 
				// Audio items use AspectFit, while photos and videos fill their frame.
				return (MediaTypeID!=MediaType.AUDIO)?Aspect.Fill:Aspect.AspectFit;
			} }

		[Ignore]
		public IGesture DeleteMediaGesture { 
			get;
			set;
		} = new RelayGesture<Media>((g, media) => {
			// this method is executed when the RelayGesture fires, i.e. when the selected command execute
			PortfolioViewModel.Instance.SelectedMedias.Remove(media);
			DatabaseManager.DeleteMedia(media);
		});

		public Media()
		{
		}

		public string GetFullPath()
		{
			var mediaDir = DependencyService.Get<IMediaManager>().GetMediaDirectory();				
			return Path.Combine(mediaDir, MediaFileName);
		}

		public string GetThumbsPath()
		{
			var mediaDir = DependencyService.Get<IMediaManager>().GetMediaDirectory();
			// For example, "clip.mp4" becomes "thumb_clip.mp4" and then "thumb_clip.jpg", so
			// thumbnails are always looked up as JPEG files in the media directory.
			var thumbsPath = "thumb_" + MediaFileName;
			thumbsPath = Path.ChangeExtension (thumbsPath, ".jpg");
			return Path.Combine(mediaDir, thumbsPath);
		}

		[Ignore]
		public ImageSource ThumbnailImage { 
			get {
				return ImageSource.FromFile (GetThumbsPath ());
			}
		}

		public StreamContent GetStreamContent()
		{
			var fullpath = GetFullPath();
			// The stream is handed to StreamContent, which becomes responsible for it.
			var stream = DependencyService.Get<IMediaManager>().GetFileStream(fullpath);

			var streamContent = new StreamContent(stream);
			string targetIndex = "";
			string content_Type = "";
			// Each known media type picks the MIME type sent with the upload.
			if (MediaTypeID == MediaType.AUDIO) {
				targetIndex = "Audio";
				content_Type = "audio/mp3";
			} else if (MediaTypeID == MediaType.PHOTO) {
				targetIndex = "Photo";
				content_Type = "image/jpeg";
			} else if (MediaTypeID == MediaType.VIDEO) {
				targetIndex = "Video";
				content_Type = "video/mp4";
			}
			targetIndex += MediaID.ToString ();
			ContentDispositionHeaderValue h = new ContentDispositionHeaderValue ("form-data");
			// For "clip.mp4", the form field name is "clip" and the file name is "clip.mp4".
			h.Name = Path.GetFileNameWithoutExtension (FileName);
			h.FileName= FileName;
			streamContent.Headers.ContentDisposition= h;
			streamContent.Headers.ContentType = new MediaTypeHeaderValue (content_Type);
				
			return streamContent;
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
