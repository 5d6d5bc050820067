// Stand-in for the app's REST server: the in-memory store, seeded from the data file, with the
// tokens it issued and the files uploaded to it. Every public member takes one lock.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace ApiServer
{
    public class ParentRow
    {
        public string UserGUID { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Title { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public int LanguageCode { get; set; }
        public int NotificationValue { get; set; }
        public List<int> PupilIDs { get; set; } = new List<int>();

        public string FullName => FirstName + " " + LastName;
    }

    public class BranchRow
    {
        public int BranchID { get; set; }
        public string BranchKey { get; set; } = "";
        public string BranchFriendlyName { get; set; } = "";
        public string BranchThumbnail { get; set; } = "";
    }

    public class PupilRow
    {
        public int PupilID { get; set; }
        public int BranchID { get; set; }
        public string PupilFirstName { get; set; } = "";
        public string PupilLastName { get; set; } = "";
        public string PupilThumbnail { get; set; } = "";
    }

    public class ObsRow
    {
        public int ObsID { get; set; }
        public string ObsPupilName { get; set; } = "";
        public int ObsPupilID { get; set; }
        public string ObsDate { get; set; } = "";
        public string ObsTitle { get; set; } = "";
        public string ObsAuthor { get; set; } = "";
        public string ObsClass { get; set; } = "";
    }

    public class DetailRow
    {
        public int ObsID { get; set; }
        public int ObsDetailID { get; set; }
        public string ObsDetailText { get; set; } = "";
    }

    public class PhotoRow
    {
        public int ObsDetailID { get; set; }
        public int PhotoID { get; set; }
        public int PhotoTypeID { get; set; }
        public string PhotoThumbnailPath { get; set; } = "";
    }

    public class CommentRow
    {
        public int CommentPupilID { get; set; }
        public int CommentObsID { get; set; }
        public string CommentDate { get; set; } = "";
        public string CommentUserName { get; set; } = "";
        public string CommentDescription { get; set; } = "";
    }

    public class NextStepRow
    {
        public int NextStepPupilID { get; set; }
        public int NextStepObsID { get; set; }
        public string NextStepDate { get; set; } = "";
        public string NextStepText { get; set; } = "";
        public bool NextStepComplete { get; set; }
    }

    public class AssessmentRow
    {
        public int AssessmentObsID { get; set; }
        public string AssessmentDate { get; set; } = "";
        public string AssessmentArea { get; set; } = "";
        public string AssessmentCategory { get; set; } = "";
        public string AssessmentLevel { get; set; } = "";
        public string AssessmentOutcome { get; set; } = "";
        public string AssessmentAchievement { get; set; } = "";
    }

    public class LikeRow
    {
        public int ObsID { get; set; }
        public string ObsUserID { get; set; } = "";
    }

    /// <summary>
    /// The shape of the data file. Files maps a stored file name to its bytes in base64.
    /// </summary>
    public class SeedData
    {
        public List<ParentRow> Parents { get; set; } = new List<ParentRow>();
        public List<BranchRow> Branches { get; set; } = new List<BranchRow>();
        public List<PupilRow> Pupils { get; set; } = new List<PupilRow>();
        public List<ObsRow> ObsTable { get; set; } = new List<ObsRow>();
        public List<DetailRow> ObsDetailTable { get; set; } = new List<DetailRow>();
        public List<PhotoRow> ObsPhotoTable { get; set; } = new List<PhotoRow>();
        public List<CommentRow> ObsCommentTable { get; set; } = new List<CommentRow>();
        public List<NextStepRow> ObsNextStepTable { get; set; } = new List<NextStepRow>();
        public List<AssessmentRow> ObsAssessmentTable { get; set; } = new List<AssessmentRow>();
        public List<LikeRow> ObsLikeTable { get; set; } = new List<LikeRow>();
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// One photo of a new observation: its type and the stored thumbnail's file name.
    /// </summary>
    public record NewPhoto(int TypeID, string ThumbnailName);

    public class Store
    {
        public const int TokenLifetimeSeconds = 1209600;

        private readonly object sync = new object();
        private readonly SeedData data;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, (string UserGUID, DateTime Expires)> accessTokens = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();

        public Store(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            data = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), options) ?? new SeedData();
            foreach (var file in data.Files)
            {
                files[file.Key] = Convert.FromBase64String(file.Value);
            }
        }

        /// <summary>
        /// A readable date in the app's own comment format, e.g. "Dec 13th 2026".
        /// </summary>
        public static string ReadableDate(DateTime d)
        {
            string suffix = "th";
            if (d.Day == 1 || d.Day == 21 || d.Day == 31)
            {
                suffix = "st";
            }
            else if (d.Day == 2 || d.Day == 22)
            {
                suffix = "nd";
            }
            else if (d.Day == 3 || d.Day == 23)
            {
                suffix = "rd";
            }
            return d.ToString("MMM d'" + suffix + "' yyyy", CultureInfo.InvariantCulture);
        }

        public ParentRow? CheckPassword(string username, string password)
        {
            lock (sync)
            {
                return data.Parents.FirstOrDefault(p => string.Equals(p.Username, username, StringComparison.OrdinalIgnoreCase) && p.Password == password);
            }
        }

        /// <summary>
        /// Takes a refresh token once: it is dropped here and a new one comes with the new tokens.
        /// </summary>
        public ParentRow? UseRefreshToken(string refreshToken)
        {
            lock (sync)
            {
                if (!refreshTokens.Remove(refreshToken, out var userGuid))
                {
                    return null;
                }
                return data.Parents.FirstOrDefault(p => p.UserGUID == userGuid);
            }
        }

        public (string Access, string Refresh) IssueTokens(ParentRow parent)
        {
            lock (sync)
            {
                string access = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
                string refresh = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
                accessTokens[access] = (parent.UserGUID, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds));
                refreshTokens[refresh] = parent.UserGUID;
                return (access, refresh);
            }
        }

        public ParentRow? ParentForAccessToken(string accessToken)
        {
            lock (sync)
            {
                if (!accessTokens.TryGetValue(accessToken, out var entry) || entry.Expires < DateTime.UtcNow)
                {
                    return null;
                }
                return data.Parents.FirstOrDefault(p => p.UserGUID == entry.UserGUID);
            }
        }

        public List<PupilRow> PupilsOf(ParentRow parent)
        {
            lock (sync)
            {
                return data.Pupils.Where(p => parent.PupilIDs.Contains(p.PupilID)).ToList();
            }
        }

        public List<BranchRow> BranchesOf(ParentRow parent)
        {
            lock (sync)
            {
                var branchIds = PupilsOf(parent).Select(p => p.BranchID).ToList();
                return data.Branches.Where(b => branchIds.Contains(b.BranchID)).ToList();
            }
        }

        public string BranchKeyOf(PupilRow pupil)
        {
            lock (sync)
            {
                return data.Branches.FirstOrDefault(b => b.BranchID == pupil.BranchID)?.BranchKey ?? "";
            }
        }

        public void SetNotificationValue(ParentRow parent, int value)
        {
            lock (sync)
            {
                parent.NotificationValue = value;
            }
        }

        /// <summary>
        /// False when another parent already signs in with that email.
        /// </summary>
        public bool UpdateProfile(ParentRow parent, string title, string firstName, string lastName, string email, int languageCode)
        {
            lock (sync)
            {
                if (data.Parents.Any(p => p != parent && string.Equals(p.Username, email, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
                parent.Title = title;
                parent.FirstName = firstName;
                parent.LastName = lastName;
                parent.Username = email;
                parent.LanguageCode = languageCode;
                return true;
            }
        }

        /// <summary>
        /// The pupil's observations and every row that hangs off them, in the portfolio shape.
        /// </summary>
        public object Portfolio(int pupilId)
        {
            lock (sync)
            {
                var obs = data.ObsTable.Where(o => o.ObsPupilID == pupilId).ToList();
                var obsIds = obs.Select(o => o.ObsID).ToHashSet();
                var details = data.ObsDetailTable.Where(d => obsIds.Contains(d.ObsID)).ToList();
                var detailIds = details.Select(d => d.ObsDetailID).ToHashSet();
                return new
                {
                    ObsTable = obs,
                    ObsDetailTable = details,
                    ObsPhotoTable = data.ObsPhotoTable.Where(p => detailIds.Contains(p.ObsDetailID)).ToList(),
                    ObsCommentTable = data.ObsCommentTable.Where(c => obsIds.Contains(c.CommentObsID)).ToList(),
                    ObsNextStepTable = data.ObsNextStepTable.Where(n => obsIds.Contains(n.NextStepObsID)).ToList(),
                    ObsAssessmentTable = data.ObsAssessmentTable.Where(a => obsIds.Contains(a.AssessmentObsID)).ToList(),
                    ObsLikeTable = data.ObsLikeTable.Where(l => obsIds.Contains(l.ObsID)).ToList()
                };
            }
        }

        /// <summary>
        /// The observation when it belongs to one of the parent's pupils, else null.
        /// </summary>
        public ObsRow? ObservationOf(ParentRow parent, int obsId)
        {
            lock (sync)
            {
                return data.ObsTable.FirstOrDefault(o => o.ObsID == obsId && parent.PupilIDs.Contains(o.ObsPupilID));
            }
        }

        /// <summary>
        /// Newest first, so the comment leads the list in the next portfolio.
        /// </summary>
        public void AddComment(CommentRow comment)
        {
            lock (sync)
            {
                data.ObsCommentTable.Insert(0, comment);
            }
        }

        public void SetLike(ParentRow parent, int obsId, bool isLike)
        {
            lock (sync)
            {
                data.ObsLikeTable.RemoveAll(l => l.ObsID == obsId && l.ObsUserID == parent.UserGUID);
                if (isLike)
                {
                    data.ObsLikeTable.Add(new LikeRow { ObsID = obsId, ObsUserID = parent.UserGUID });
                }
            }
        }

        public byte[]? GetFile(string name)
        {
            lock (sync)
            {
                return files.TryGetValue(name, out var bytes) ? bytes : null;
            }
        }

        /// <summary>
        /// Keeps the file under its own name, or under "n_name" when that name is taken, and
        /// returns the name used.
        /// </summary>
        public string SaveFile(string name, byte[] bytes)
        {
            lock (sync)
            {
                string stored = name;
                for (int n = 1; files.ContainsKey(stored); n++)
                {
                    stored = n + "_" + name;
                }
                files[stored] = bytes;
                return stored;
            }
        }

        /// <summary>
        /// Adds one observation for the pupil, newest first, with one detail row and a photo row
        /// per media.
        /// </summary>
        public ObsRow AddObservation(ParentRow parent, PupilRow pupil, string title, string text, DateTime observed, List<NewPhoto> photos)
        {
            lock (sync)
            {
                var obs = new ObsRow
                {
                    ObsID = data.ObsTable.Select(o => o.ObsID).DefaultIfEmpty(0).Max() + 1,
                    ObsPupilName = pupil.PupilFirstName + " " + pupil.PupilLastName,
                    ObsPupilID = pupil.PupilID,
                    ObsDate = ReadableDate(observed),
                    ObsTitle = title,
                    ObsAuthor = parent.FullName,
                    ObsClass = "Home"
                };
                data.ObsTable.Insert(0, obs);
                var detail = new DetailRow
                {
                    ObsID = obs.ObsID,
                    ObsDetailID = data.ObsDetailTable.Select(d => d.ObsDetailID).DefaultIfEmpty(0).Max() + 1,
                    ObsDetailText = text
                };
                data.ObsDetailTable.Add(detail);
                foreach (var photo in photos)
                {
                    data.ObsPhotoTable.Add(new PhotoRow
                    {
                        ObsDetailID = detail.ObsDetailID,
                        PhotoID = data.ObsPhotoTable.Select(p => p.PhotoID).DefaultIfEmpty(0).Max() + 1,
                        PhotoTypeID = photo.TypeID,
                        PhotoThumbnailPath = photo.ThumbnailName
                    });
                }
                return obs;
            }
        }
    }
}
