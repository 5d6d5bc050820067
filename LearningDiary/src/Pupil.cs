/*
 * Represents a pupil stored in SQLite with a foreign key to a Branch and serialized through a data
 * contract. The display image comes from a base64 thumbnail string, or from an embedded default
 * picture when that string is blank. Selection changes raise PropertyChanged for bound views.
 */
using SQLite;
using FFImageLoading.Forms;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using SQLiteNetExtensions.Attributes;
using Xamarin.Forms;
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace LearningDiary
{
	[DataContract]
	public class Pupil : INotifyPropertyChanged
	{
		private bool _isSelected;

		[DataMember, PrimaryKey, AutoIncrement]
		public int PupilID { get; set; }

		[ForeignKey(typeof(Branch))]
		public int BranchID { get; set; }

		[Ignore, OneToOne]
		public Branch BranchData { get; set; }

		/// <summary>
		/// Reading this requires BranchData to have been loaded, because that property is ignored
		/// by plain SQLite queries.
		/// </summary>
		[DataMember, Ignore]
		public string BranchKey { get { return BranchData.BranchKey; } }

		public string PupilFirstName { get; set; }
		public string PupilLastName { get; set; }
		public string PupilName { get; set; }
		public string PupilThumbnail { get;set;}

		[Ignore]
		public ImageSource PupilImage { 
			get {
				ImageSource imgSrc = null;
				if (!string.IsNullOrWhiteSpace (PupilThumbnail)) {
					// Text that is not valid base64 throws a FormatException. The bytes are
					// decoded again on every read of this property.
					byte[] imageAsBytes = Convert.FromBase64String(PupilThumbnail);
					imgSrc = ImageSource.FromStream (() => {
						// A fresh MemoryStream is created for every request over the same bytes,
						// so the image can be loaded more than once.
						return new MemoryStream(imageAsBytes);
					});
				} else {
					// The embedded resource is resolved from the assembly that contains
					// TranslateExtension.
					imgSrc = ImageSource.FromResource("LearningDiary.Resources.Images.person2.png",typeof(TranslateExtension).GetTypeInfo().Assembly);
				}

				return imgSrc;
			}
		}

		[Ignore]
		public bool IsSelected { 
			get {
				return _isSelected;
			}
			set {
				_isSelected = value;
				OnPropertyChanged ("IsSelected");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged (this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
