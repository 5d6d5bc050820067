using System;
using Xamarin.Forms;

/// <summary>
/// The record video view.
/// </summary>
namespace LearningDiary
{
	/// <summary>
	/// used for capturing the video
	/// </summary>
	public class RecordVideoView : BoxView
	{		
		/// <summary>
		/// The get video handler.
		/// </summary>
		public EventHandler GetVideo;

        /// <summary>
        /// The view keeps no state besides GetVideo, which is set by whoever uses it.
        /// </summary>
        public RecordVideoView()
        {
        }
    }
}
