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
        /// Volatile, so a thread that skips the lock in Instance never sees a reference to a
        /// half-built view model.
        /// </summary>
        private static volatile PortfolioViewModel _instance;
        private static object _syncRoot = new Object();

        /// <summary>
        /// Double-checked lock: two threads can both see null at the outer check, but only the one
        /// that re-checks inside the lock first constructs the instance.
        /// </summary>
        public static PortfolioViewModel Instance
        {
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

        public ObservableCollection<ObsTableForView> ObservationList { get; set; }

        public ObservableCollection<Observation> UnsentObservations { get; set; }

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
        /// Returns the server's error text, null after a successful online load, or "" from the
        /// offline path. Online, every parse and join step runs outside any try, so a malformed
        /// reply throws to the caller.
        /// </summary>
        public async Task<string> ReadObservationsForPupil(int pupilID)
        {
            UnsentObservations.Clear();
            SelectedChildren.Clear();
            SelectedMedias.Clear();

            if (App.IsConnected())
            {
                Dictionary<String, Object> dd = new Dictionary<String, Object>();
                dd["PupilID"] = pupilID;
                // BranchKey comes from the local pupil table and is sent only when exactly one
                // local pupil has this ID.
                Pupil[] pupils = DatabaseManager.GetAllPupils().Where(x => x.PupilID == pupilID).ToArray();
                if (pupils.Length == 1)
                {
                    dd["BranchKey"] = pupils[0].BranchKey;
                    SelectedChildren.Add(pupils[0]);
                }
                dd["ObsID"] = "";
                string JSONString = JsonConvert.SerializeObject(dd, Formatting.Indented);

                Dictionary<string, object> allData = await NetHttp.Instance.CallPost("portfolio", JSONString);

                string ret = null;
                // Returning here leaves ObservationList and the cached file as they were, so the
                // previous portfolio stays on screen.
                if (allData.ContainsKey("error"))
                {
                    ret = allData["error"] as string;
                    return ret;
                }

                string data = allData["data"] as string;
                JObject jObj = JObject.Parse(data);
                List<ObsTable> obs = new List<ObsTable>();
                foreach (var i in jObj["ObsTable"])
                {
                    JObject json = (JObject)i;
                    ObsTable task = new ObsTable();
                    // Explicit JToken casts throw when a field is missing or null, so one bad row
                    // aborts the whole load.
                    task.ObsID = (int)(json["ObsID"]);
                    task.ObsPupilName = json["ObsPupilName"].ToString();
                    task.ObsPupilID = (int)json["ObsPupilID"];
                    task.ObsDate = json["ObsDate"].ToString();
                    task.ObsTitle = json["ObsTitle"].ToString();
                    task.ObsAuthor = json["ObsAuthor"].ToString();
                    task.ObsClass = json["ObsClass"].ToString();
                    obs.Add(task);
                }

                List<ObsDetailTable> obsDetails = new List<ObsDetailTable>();
                foreach (var i in jObj["ObsDetailTable"])
                {
                    JObject json = (JObject)i;
                    ObsDetailTable task = new ObsDetailTable();
                    task.ObsID = (int)json["ObsID"];
                    task.ObsDetailID = (int)json["ObsDetailID"];
                    task.ObsDetailText = json["ObsDetailText"].ToString();
                    obsDetails.Add(task);
                }

                List<ObsPhotoTable> photos = new List<ObsPhotoTable>();
                foreach (var i in jObj["ObsPhotoTable"])
                {
                    JObject json = (JObject)i;
                    ObsPhotoTable task = new ObsPhotoTable();
                    task.ObsDetailID = (int)json["ObsDetailID"];
                    task.PhotoID = (int)json["PhotoID"];
                    task.PhotoTypeID = (int)json["PhotoTypeID"];
                    task.PhotoThumbnailPath = (string)json["PhotoThumbnailPath"];
                    if (task.PhotoThumbnailPath == null) // either we have a thumb or this photo type is not supported yet
                    {
                        task.ImageSource = null;
                    }
                    else
                    {
                        GetThumbnail(task, pupils.FirstOrDefault()?.BranchKey);
                    }
                    photos.Add(task);
                }

                List<ObsCommentTable> comments = new List<ObsCommentTable>();
                foreach (var i in jObj["ObsCommentTable"])
                {
                    JObject json = (JObject)i;
                    ObsCommentTable task = new ObsCommentTable();
                    task.CommentPupilID = (int)json["CommentPupilID"];
                    task.CommentObsID = (int)json["CommentObsID"];
                    task.CommentDate = json["CommentDate"].ToString();
                    task.CommentUserName = json["CommentUserName"].ToString();
                    task.CommentDescription = json["CommentDescription"].ToString();
                    comments.Add(task);
                }

                List<ObsNextStepTable> nextSteps = new List<ObsNextStepTable>();
                foreach (var i in jObj["ObsNextStepTable"])
                {
                    JObject json = (JObject)i;
                    ObsNextStepTable task = new ObsNextStepTable();
                    task.NextStepPupilID = (int)json["NextStepPupilID"];
                    task.NextStepObsID = (int)json["NextStepObsID"];
                    task.NextStepDate = json["NextStepDate"].ToString();
                    task.NextStepText = json["NextStepText"].ToString();
                    task.NextStepComplete = (bool)json["NextStepComplete"];
                    nextSteps.Add(task);
                }

                List<ObsAssessmentTable> assesses = new List<ObsAssessmentTable>();
                foreach (var i in jObj["ObsAssessmentTable"])
                {
                    JObject json = (JObject)i;
                    ObsAssessmentTable task = new ObsAssessmentTable();
                    task.AssessmentObsID = (int)json["AssessmentObsID"];
                    task.AssessmentDate = json["AssessmentDate"].ToString();
                    task.AssessmentArea = json["AssessmentArea"].ToString();
                    task.AssessmentCategory = json["AssessmentCategory"].ToString();
                    task.AssessmentLevel = json["AssessmentLevel"].ToString();
                    task.AssessmentOutcome = json["AssessmentOutcome"].ToString();
                    string assessAchieveStr = json["AssessmentAchievement"].ToString();
                    // Expects a hex colour string such as "#FF0000", which becomes red.
                    Color assessAchieve = Color.FromHex(assessAchieveStr);

                    task.AssessmentAchievement = assessAchieve;
                    assesses.Add(task);
                }

                List<ObsLikeTable> obsLinks = new List<ObsLikeTable>();
                JToken JVal = jObj["ObsLikeTable"];
                var settings = DatabaseManager.GetSettings();

                foreach (var i in JVal)
                {
                    JObject json = (JObject)i;
                    ObsLikeTable task = new ObsLikeTable();
                    task.ObsID = (int)json["ObsID"];
                    task.ObsUserGuid = json["ObsUserID"].ToString();

                    // Only likes by the signed-in user are kept, so IsLike reflects this user's
                    // own like rather than anyone's.
                    if (task.ObsUserGuid == settings.UserGUID)
                    {
                        obsLinks.Add(task);
                    }
                }

                ObservationList.Clear();

                // Group join: a detail with no photos still appears, with an empty Photos
                // sequence.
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

                // The join to details is an inner join: an observation with no detail row is
                // dropped, and one with two detail rows yields two entries. The remaining joins
                // are group joins and give empty sequences when nothing matches.
                var innerJoin = from a in obs
                                join b in detailsWithPhotos on a.ObsID equals b.ObsID
                                join comment in comments on a.ObsID equals comment.CommentObsID into commentsj
                                join assess in assesses on a.ObsID equals assess.AssessmentObsID into assessj
                                join nextStep in nextSteps on a.ObsID equals nextStep.NextStepObsID into nextStepsj
                                join obsLink in obsLinks on a.ObsID equals obsLink.ObsID into obsLinkj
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
                                    ObsLinks = obsLinkj,
                                };

                ObservationList.Clear();

                foreach (var aa in innerJoin)
                {
                    ObsTableForView ob = new ObsTableForView();
                    ob.ObsID = aa.ObsID;
                    ob.ObsPupilName = aa.ObsPupilName;
                    ob.ObsPupilID = aa.ObsPupilID;
                    ob.ObsDate = aa.ObsDate;
                    ob.ObsTitle = aa.ObsTitle;
                    ob.ObsAuthor = aa.ObsAuthor;
                    ob.ObsClass = aa.ObsClass;
                    ob.ObsComment = aa.ObsDetails.ObsDetailText;
                    foreach (var ph in aa.ObsDetails.Photos)
                    {
                        ob.Medias.Add(ph);
                    }
                    foreach (var comm in aa.ObsComments)
                    {
                        ob.Comments.Add(comm);
                    }
                    foreach (var assess in aa.ObsAssesses)
                    {
                        ob.Assessments.Add(assess);
                    }
                    foreach (var nextStep in aa.ObsNextSteps)
                    {
                        ob.NextSteps.Add(nextStep);
                    }
                    // True when at least one like row survives the filter by the current user's
                    // GUID.
                    ob.IsLike = aa.ObsLinks.Count() > 0 ? true : false;
                    ObservationList.Add(ob);
                }
                try
                {
                    // Cache file is "<pupilID>.json" in the media directory, for example pupil 42
                    // is stored as "42.json". It is overwritten on every successful online load
                    // and read back by the offline path.
                    string JsonString = JsonConvert.SerializeObject(ObservationList.ToArray(), Formatting.Indented);
                    // Raw UTF-16 code units, two bytes per char in platform byte order, with no
                    // encoding header. A 10-char string becomes 20 bytes. The offline path
                    // reverses this exactly, so both sides must change together.
                    byte[] buff = new byte[JsonString.Length * sizeof(char)];
                    Buffer.BlockCopy(JsonString.ToCharArray(), 0, buff, 0, buff.Length);
                    var media = DependencyService.Get<IMediaManager>();
                    var rootPath = media.GetMediaDirectory();
                    var portfolioPath = pupilID.ToString() + ".json";
                    portfolioPath = Path.Combine(rootPath, portfolioPath);
                    media.Write(portfolioPath, buff, 0, buff.Length);
                }
                catch (Exception ex)
                {

                }
                return ret;
            }
            else
            {
                // Not Connected so try to read stored portfolio, in place of whatever the list held
                ObservationList.Clear();
                try
                {
                    var media = DependencyService.Get<IMediaManager>();
                    var rootPath = media.GetMediaDirectory();
                    var portfolioPath = pupilID.ToString() + ".json";
                    portfolioPath = Path.Combine(rootPath, portfolioPath);
                    if (media.IsExist(portfolioPath))
                    {
                        using (var filStr = media.GetFileStream(portfolioPath))
                        {
                            byte[] buffer = new byte[filStr.Length];
                            filStr.Read(buffer, 0, (int)filStr.Length);
                            // Halving the byte count undoes the two-bytes-per-char layout written
                            // above.
                            char[] chars = new char[buffer.Length / sizeof(char)];
                            Buffer.BlockCopy(buffer, 0, chars, 0, buffer.Length);
                            ObsTableForView[] arr = JsonConvert.DeserializeObject<ObsTableForView[]>(new string(chars));
                            // ImageSource is reassigned for every photo after deserialising, from
                            // the thumbnail path.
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
                                        // A null branchKey means no network request, so offline
                                        // only thumbnails already saved on the device are shown.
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

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Points the photo at a local file under the media directory, downloading it first when it
        /// is missing and a branch key is given. Any failure leaves ImageSource unchanged.
        /// </summary>
        private async Task GetThumbnail(ObsPhotoTable photo, string branchKey)
        {
            try
            {
                // Paths that fail the check get no image and never reach Path.Combine or the
                // download.
                if (!IsRelativeMediaPath(photo.PhotoThumbnailPath))
                {
                    photo.ImageSource = null;
                    return;
                }
                var rootPath = DependencyService.Get<IMediaManager>();
                var newPath = rootPath.GetMediaDirectory();
                newPath = Path.Combine(newPath, photo.PhotoThumbnailPath);
                // A thumbnail already on disk is reused without any server call.
                if (rootPath.IsExist(newPath))
                {
                    photo.ImageSource = ImageSource.FromFile(newPath);
                }
                else if (branchKey != null)
                {
                    Dictionary<String, Object> dd = new Dictionary<String, Object>();
                    dd.Add("BranchKey", branchKey);
                    dd.Add("FileName", photo.PhotoThumbnailPath);
                    string JSONString = JsonConvert.SerializeObject(dd, Formatting.Indented);
                    using (HttpWebResponse image = await NetHttp.Instance.SendRequest("/thumbnail", "POST", JSONString))
                    {
                        if (image.StatusCode == HttpStatusCode.OK)
                        {
                            BinaryReader reader = new BinaryReader(image.GetResponseStream());
                            byte[] myByteArray = reader.ReadBytes((int)image.ContentLength);
                            // Saved to the same path checked above, so the next load finds it on
                            // disk.
                            rootPath.Write(newPath, myByteArray, 0, myByteArray.Length);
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
        /// Accepts only a relative path that stays under the directory it is combined with.
        /// Path.Combine returns the second part alone when that part is rooted, so ':' (drive
        /// letter or URI scheme) and a leading slash or backslash are rejected. "thumbs/1.jpg"
        /// passes, while "a/../b.jpg" and "C:\x.jpg" fail.
        /// </summary>
        private static bool IsRelativeMediaPath(string relativePath)
        {
            if (relativePath == null || relativePath.IndexOf(':') >= 0 || relativePath.StartsWith("/") || relativePath.StartsWith("\\"))
            {
                return false;
            }
            // Both separators are split on, so "..\\x" is caught as well as "../x".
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
