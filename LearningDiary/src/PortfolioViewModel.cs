/*
 * Loads a pupil's portfolio of observations into ObservationList, which is shared through a single
 * lazily created instance. When App.IsConnected is true, ReadObservationsForPupil posts the
 * pupil's ID and branch key to the "portfolio" endpoint. It turns each returned JSON table into
 * typed rows, joins them by observation ID into ObsTableForView items, and writes those items to a
 * per-pupil JSON file in the media directory. When offline, it rebuilds the list from that file
 * instead. GetThumbnail sets each photo's ImageSource from a cached file under the media
 * directory, downloading the file first when a branch key is known. IsRelativeMediaPath decides
 * which thumbnail paths it will use at all.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LearningDiary
{
    /// <summary>
    /// View Model containing Observations for Current Pupil
    /// </summary>
    public class PortfolioViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Marked volatile so that a thread reading Instance outside the lock sees a fully
        /// constructed object once the field is non-null.
        /// </summary>
        private static volatile PortfolioViewModel _instance;
        private static object _syncRoot = new Object();

        public static PortfolioViewModel Instance
        {
            // Double-checked locking: the first null test skips the lock once the instance exists,
            // and the second test inside the lock stops two threads that both saw null from each
            // creating an object.
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new PortfolioViewModel();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Rebuilt on every ReadObservationsForPupil call, from the server when connected or from
        /// the stored file when not.
        /// </summary>
        public ObservableCollection<ObsTableForView> ObservationList { get; set; }

        /// <summary>
        /// Emptied at the start of every ReadObservationsForPupil call; nothing in this class adds
        /// to it.
        /// </summary>
        public ObservableCollection<Observation> UnsentObservations { get; set; }

        /// <summary>
        /// Holds the pupil being read, but only when the connected path finds exactly one local
        /// pupil with that ID; otherwise it stays empty after the clear.
        /// </summary>
        public ObservableCollection<Pupil> SelectedChildren { get; set; }
        public ObservableCollection<Media> SelectedMedias { get; set; }

        public PortfolioViewModel()
        {
            ObservationList = new ObservableCollection<ObsTableForView>();
            UnsentObservations = new ObservableCollection<Observation>();
            SelectedChildren = new ObservableCollection<Pupil>();
            SelectedMedias = new ObservableCollection<Media>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the server's error text if the post reports one, null after a connected read
        /// that got data, and an empty string on the offline path whether or not a stored file was
        /// found.
        /// </summary>
        public async Task<string> ReadObservationsForPupil(int pupilID)
        {
            UnsentObservations.Clear();
            SelectedChildren.Clear();
            SelectedMedias.Clear();

            if (App.IsConnected())
            {
                Dictionary<String, Object> parameters = new Dictionary<String, Object>();
                parameters["PupilID"] = pupilID;
                // If the ID matches no local pupil or more than one, no BranchKey is sent and
                // SelectedChildren stays empty.
                Pupil[] pupils = DatabaseManager.GetAllPupils().Where(x => x.PupilID == pupilID).ToArray();
                if (pupils.Length == 1)
                {
                    parameters["BranchKey"] = pupils[0].BranchKey;
                    SelectedChildren.Add(pupils[0]);
                }
                parameters["ObsID"] = "";
                string JSONString = JsonConvert.SerializeObject(parameters, Formatting.Indented);

                Dictionary<string, object> allData = await NetHttp.Instance.CallPost("portfolio", JSONString);

                // An error response returns before ObservationList is touched, so the list keeps
                // whatever it held before the call.
                if (allData.ContainsKey("error"))
                {
                    return allData["error"] as string;
                }

                string data = allData["data"] as string;
                // The "data" string is one JSON object whose ObsTable, ObsDetailTable,
                // ObsPhotoTable, ObsCommentTable, ObsNextStepTable, ObsAssessmentTable and
                // ObsLikeTable arrays are each read into their own typed list below.
                JObject jObj = JObject.Parse(data);
                List<ObsTable> obs = new List<ObsTable>();
                foreach (var i in jObj["ObsTable"])
                {
                    JObject json = (JObject)i;
                    ObsTable row = new ObsTable();
                    row.ObsID = (int)(json["ObsID"]);
                    row.ObsPupilName = json["ObsPupilName"].ToString();
                    row.ObsPupilID = (int)json["ObsPupilID"];
                    row.ObsDate = json["ObsDate"].ToString();
                    row.ObsTitle = json["ObsTitle"].ToString();
                    row.ObsAuthor = json["ObsAuthor"].ToString();
                    row.ObsClass = json["ObsClass"].ToString();
                    obs.Add(row);
                }

                List<ObsDetailTable> obsDetails = new List<ObsDetailTable>();
                foreach (var i in jObj["ObsDetailTable"])
                {
                    JObject json = (JObject)i;
                    ObsDetailTable row = new ObsDetailTable();
                    row.ObsID = (int)json["ObsID"];
                    row.ObsDetailID = (int)json["ObsDetailID"];
                    row.ObsDetailText = json["ObsDetailText"].ToString();
                    obsDetails.Add(row);
                }

                List<ObsPhotoTable> photos = new List<ObsPhotoTable>();
                foreach (var i in jObj["ObsPhotoTable"])
                {
                    JObject json = (JObject)i;
                    ObsPhotoTable row = new ObsPhotoTable();
                    row.ObsDetailID = (int)json["ObsDetailID"];
                    row.PhotoID = (int)json["PhotoID"];
                    row.PhotoTypeID = (int)json["PhotoTypeID"];
                    row.PhotoThumbnailPath = (string)json["PhotoThumbnailPath"];
                    if (row.PhotoThumbnailPath == null) // either we have a thumb or this photo type is not supported yet
                    {
                        row.ImageSource = null;
                    }
                    else
                    {
                        // Uses the first matching pupil's branch key; with no match this passes
                        // null, so GetThumbnail can only use an already cached file and never
                        // downloads.
                        GetThumbnail(row, pupils.FirstOrDefault()?.BranchKey);
                    }
                    photos.Add(row);
                }

                List<ObsCommentTable> comments = new List<ObsCommentTable>();
                foreach (var i in jObj["ObsCommentTable"])
                {
                    JObject json = (JObject)i;
                    ObsCommentTable row = new ObsCommentTable();
                    row.CommentPupilID = (int)json["CommentPupilID"];
                    row.CommentObsID = (int)json["CommentObsID"];
                    row.CommentDate = json["CommentDate"].ToString();
                    row.CommentUserName = json["CommentUserName"].ToString();
                    row.CommentDescription = json["CommentDescription"].ToString();
                    comments.Add(row);
                }

                List<ObsNextStepTable> nextSteps = new List<ObsNextStepTable>();
                foreach (var i in jObj["ObsNextStepTable"])
                {
                    JObject json = (JObject)i;
                    ObsNextStepTable row = new ObsNextStepTable();
                    row.NextStepPupilID = (int)json["NextStepPupilID"];
                    row.NextStepObsID = (int)json["NextStepObsID"];
                    row.NextStepDate = json["NextStepDate"].ToString();
                    row.NextStepText = json["NextStepText"].ToString();
                    row.NextStepComplete = (bool)json["NextStepComplete"];
                    nextSteps.Add(row);
                }

                List<ObsAssessmentTable> assesses = new List<ObsAssessmentTable>();
                foreach (var i in jObj["ObsAssessmentTable"])
                {
                    JObject json = (JObject)i;
                    ObsAssessmentTable row = new ObsAssessmentTable();
                    row.AssessmentObsID = (int)json["AssessmentObsID"];
                    row.AssessmentDate = json["AssessmentDate"].ToString();
                    row.AssessmentArea = json["AssessmentArea"].ToString();
                    row.AssessmentCategory = json["AssessmentCategory"].ToString();
                    row.AssessmentLevel = json["AssessmentLevel"].ToString();
                    row.AssessmentOutcome = json["AssessmentOutcome"].ToString();
                    // The achievement arrives as a hex colour string and is stored as a
                    // Xamarin.Forms Color for display.
                    row.AssessmentAchievement = Color.FromHex(json["AssessmentAchievement"].ToString());
                    assesses.Add(row);
                }

                List<ObsLikeTable> obsLikes = new List<ObsLikeTable>();
                // Read once before the loop because every like row is compared against the same
                // stored UserGUID.
                var settings = DatabaseManager.GetSettings();

                foreach (var i in jObj["ObsLikeTable"])
                {
                    JObject json = (JObject)i;
                    ObsLikeTable row = new ObsLikeTable();
                    row.ObsID = (int)json["ObsID"];
                    row.ObsUserGuid = json["ObsUserID"].ToString();

                    // Keeps only likes made by the current user, so IsLike below reflects this
                    // user's like rather than anyone's.
                    if (row.ObsUserGuid == settings.UserGUID)
                    {
                        obsLikes.Add(row);
                    }
                }

                ObservationList.Clear();

                // A group join: each detail row appears once, paired with the possibly empty set
                // of photos whose ObsDetailID matches it.
                var detailsWithPhotos = from d in obsDetails
                                        join c in photos
                                        on d.ObsDetailID equals c.ObsDetailID into photosj
                                        select new
                                        {
                                            d.ObsDetailID,
                                            d.ObsDetailText,
                                            d.ObsID,
                                            Photos = photosj
                                        };

                // The join to detailsWithPhotos is an inner join, so an observation with no detail
                // row is dropped, and one with two detail rows produces two entries with the same
                // ObsID. Comments, assessments, next steps and likes are group joins, so an
                // observation without any of them still appears, with empty groups.
                var innerJoin = from a in obs
                                join b in detailsWithPhotos on a.ObsID equals b.ObsID
                                join comment in comments on a.ObsID equals comment.CommentObsID into commentsj
                                join assess in assesses on a.ObsID equals assess.AssessmentObsID into assessj
                                join nextStep in nextSteps on a.ObsID equals nextStep.NextStepObsID into nextStepsj
                                join obsLike in obsLikes on a.ObsID equals obsLike.ObsID into obsLikej
                                select new
                                {
                                    ObsID = a.ObsID,
                                    ObsPupilName = a.ObsPupilName,
                                    ObsPupilID = a.ObsPupilID,
                                    ObsDate = a.ObsDate,
                                    ObsTitle = a.ObsTitle,
                                    ObsAuthor = a.ObsAuthor,
                                    ObsClass = a.ObsClass,
                                    ObsDetails = b,
                                    ObsComments = commentsj,
                                    ObsAssesses = assessj,
                                    ObsNextSteps = nextStepsj,
                                    ObsLikes = obsLikej,
                                };

                ObservationList.Clear();

                foreach (var joined in innerJoin)
                {
                    ObsTableForView ob = new ObsTableForView();
                    ob.ObsID = joined.ObsID;
                    ob.ObsPupilName = joined.ObsPupilName;
                    ob.ObsPupilID = joined.ObsPupilID;
                    ob.ObsDate = joined.ObsDate;
                    ob.ObsTitle = joined.ObsTitle;
                    ob.ObsAuthor = joined.ObsAuthor;
                    ob.ObsClass = joined.ObsClass;
                    // The detail text becomes the view item's ObsComment, and that detail's photos
                    // become its Medias.
                    ob.ObsComment = joined.ObsDetails.ObsDetailText;
                    foreach (var ph in joined.ObsDetails.Photos)
                    {
                        ob.Medias.Add(ph);
                    }
                    foreach (var comm in joined.ObsComments)
                    {
                        ob.Comments.Add(comm);
                    }
                    foreach (var assess in joined.ObsAssesses)
                    {
                        ob.Assessments.Add(assess);
                    }
                    foreach (var nextStep in joined.ObsNextSteps)
                    {
                        ob.NextSteps.Add(nextStep);
                    }
                    // True when at least one of the current user's likes matched this observation.
                    ob.IsLike = joined.ObsLikes.Count() > 0;
                    ObservationList.Add(ob);
                }
                try
                {
                    // Caches the built list so the offline path can show it later; any failure
                    // while writing is caught, and the method still returns null.
                    string JsonString = JsonConvert.SerializeObject(ObservationList.ToArray(), Formatting.Indented);
                    // Copies the string's UTF-16 code units byte for byte, two bytes per char, so
                    // a 10-character JSON string becomes a 20-byte buffer.
                    byte[] buff = new byte[JsonString.Length * sizeof(char)];
                    Buffer.BlockCopy(JsonString.ToCharArray(), 0, buff, 0, buff.Length);
                    var media = DependencyService.Get<IMediaManager>();
                    var rootPath = media.GetMediaDirectory();
                    // The file is named after the pupil ID, for example "42.json" for pupil 42,
                    // and is overwritten on each connected read for that pupil.
                    var portfolioPath = pupilID.ToString() + ".json";
                    portfolioPath = Path.Combine(rootPath, portfolioPath);
                    media.Write(portfolioPath, buff, 0, buff.Length);
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            else
            {
                // Not Connected so try to read stored portfolio, in place of whatever the list held
                ObservationList.Clear();
                // A missing file leaves ObservationList empty, and any read or parse failure is
                // caught, so the offline path returns an empty string in every case.
                try
                {
                    var media = DependencyService.Get<IMediaManager>();
                    var rootPath = media.GetMediaDirectory();
                    var portfolioPath = pupilID.ToString() + ".json";
                    portfolioPath = Path.Combine(rootPath, portfolioPath);
                    if (media.IsExist(portfolioPath))
                    {
                        using (var fileStream = media.GetFileStream(portfolioPath))
                        {
                            byte[] buffer = new byte[fileStream.Length];
                            // The file is read whole into memory; its length is cast to int for
                            // the Read call.
                            fileStream.Read(buffer, 0, (int)fileStream.Length);
                            // Reverses the write: every two bytes become one char, so a 20-byte
                            // file gives 10 chars, and an odd trailing byte is not copied.
                            char[] chars = new char[buffer.Length / sizeof(char)];
                            Buffer.BlockCopy(buffer, 0, chars, 0, buffer.Length);
                            ObsTableForView[] arr = JsonConvert.DeserializeObject<ObsTableForView[]>(new string(chars));
                            foreach (var item in arr) // loop round the pupil's Portfolio and download thumbnails
                            {
                                foreach (var ph in item.Medias)
                                {
                                    if (ph.PhotoThumbnailPath == null)  // either we have a thumb or this photo type is not supported yet
                                    {
                                        ph.ImageSource = null;
                                    }
                                    else
                                    {
                                        // Passing a null branch key means the offline path only
                                        // shows thumbnails already cached under the media
                                        // directory and never tries a download.
                                        await GetThumbnail(ph, null);
                                    }
                                }
                                ObservationList.Add(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return "";
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Errors inside are caught, and a non-OK download leaves ImageSource as it was, so a photo
        /// may end up with no image. A path rejected by IsRelativeMediaPath gets a null ImageSource
        /// and is never looked up or fetched.
        /// </summary>
        private async Task GetThumbnail(ObsPhotoTable photo, string branchKey)
        {
            try
            {
                if (!IsRelativeMediaPath(photo.PhotoThumbnailPath))
                {
                    photo.ImageSource = null;
                    return;
                }
                var mediaManager = DependencyService.Get<IMediaManager>();
                var newPath = mediaManager.GetMediaDirectory();
                // Thumbnails are cached under the media directory at the same relative path the
                // server uses, so the file written after a download is found on later calls.
                newPath = Path.Combine(newPath, photo.PhotoThumbnailPath);
                if (mediaManager.IsExist(newPath))
                {
                    photo.ImageSource = ImageSource.FromFile(newPath);
                }
                else if (branchKey != null)
                {
                    Dictionary<String, Object> parameters = new Dictionary<String, Object>();
                    parameters.Add("BranchKey", branchKey);
                    parameters.Add("FileName", photo.PhotoThumbnailPath);
                    string JSONString = JsonConvert.SerializeObject(parameters, Formatting.Indented);
                    // Posts the branch key and the relative file name to "/thumbnail"; on a 200
                    // response the body is saved to the cache path before the ImageSource is
                    // pointed at it.
                    using (HttpWebResponse image = await NetHttp.Instance.SendRequest("/thumbnail", "POST", JSONString))
                    {
                        if (image.StatusCode == HttpStatusCode.OK)
                        {
                            BinaryReader reader = new BinaryReader(image.GetResponseStream());
                            // Reads exactly as many bytes as the response's ContentLength header
                            // states.
                            byte[] bytes = reader.ReadBytes((int)image.ContentLength);
                            mediaManager.Write(newPath, bytes, 0, bytes.Length);
                            photo.ImageSource = ImageSource.FromFile(newPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Accepts only a non-null path with no colon, no leading '/' or '\', and no ".." segment,
        /// so Path.Combine with the media directory yields a path under that directory. For
        /// example, "thumbs/a.jpg" passes, while "C:\a.jpg", "/a.jpg" and "thumbs/../../a.jpg" are
        /// rejected.
        /// </summary>
        private static bool IsRelativeMediaPath(string relativePath)
        {
            if (relativePath == null || relativePath.IndexOf(':') >= 0 || relativePath.StartsWith("/") || relativePath.StartsWith("\\"))
            {
                return false;
            }
            // Both separators are split on, so "a\..\b" is rejected just as "a/../b" is.
            foreach (var segment in relativePath.Split('/', '\\'))
            {
                if (segment == "..")
                {
                    return false;
                }
            }
            return true;
        }
    }
}
