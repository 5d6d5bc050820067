/*
 * Wraps one static SQLite connection that every method here uses, so CreateDatabase must run
 * before any other call. Most save methods insert when the key is 0 and update otherwise; pupils,
 * branches and observations use the replace or WithChildren variants instead.
 * LoadLoginDatasFromServer fetches "/parentpupil" and, once the server answers without an error,
 * clears the cached parents, branches, pupils and links. It then refills pupils, branches and
 * parent-pupil links from the returned JSON through the save methods below. Media rows are tied to
 * files, so deleting one also removes its file and thumbnail through the platform media manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using SQLiteNetExtensions.Extensions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace LearningDiary
{
    static class DatabaseManager
    {
        /// <summary>
        /// Null until CreateDatabase assigns it, so calling any other method first fails with a
        /// NullReferenceException.
        /// </summary>
        static SQLite.SQLiteConnection database;

        public static void CreateDatabase()
        {
            // The platform's ISQLite implementation, registered with DependencyService, supplies
            // the connection.
            database = DependencyService.Get<ISQLite>().GetConnection();

            // sqlite-net creates a table only when it is missing, so calling this on every start
            // keeps the stored rows.
            database.CreateTable<Settings>();
            database.CreateTable<UserModel>();

            database.CreateTable<Parent>();
            database.CreateTable<Media>();
            database.CreateTable<Branch>();
            database.CreateTable<Observation>();
            database.CreateTable<Pupil>();
            database.CreateTable<ParentPupil>();

            database.CreateTable<ObservationPupil>();
        }

        /// <summary>
        /// Drops the same nine tables that CreateDatabase makes; they must be created again before
        /// any further reads or writes.
        /// </summary>
        public static void ResetDatabase()
        {
            database.DropTable<Settings>();
            database.DropTable<UserModel>();

            database.DropTable<Parent>();
            database.DropTable<Media>();
            database.DropTable<Branch>();
            database.DropTable<Observation>();
            database.DropTable<Pupil>();
            database.DropTable<ParentPupil>();

            database.DropTable<ObservationPupil>();
        }

        #region SETTINGS
        /// <summary>
        /// An Id of 0 means the row is not stored yet; Insert then fills in the auto-increment Id,
        /// so saving the same object again updates it.
        /// </summary>
        public static void SaveSettings(Settings model)
        {
            if (model.Id == 0)
                database.Insert(model);
            else
                database.Update(model);
        }

        public static void DeleteSettings(Settings model)
        {
            // Removes only the row with this Id; any other Settings rows stay.
            database.Execute("DELETE FROM Settings WHERE Id = ?", model.Id);
        }

        /// <summary>
        /// Reads all rows and returns the first one, or null when the table is empty.
        /// </summary>
        public static Settings GetSettings()
        {
            return database.Table<Settings>().ToList().FirstOrDefault();
        }
        #endregion

        #region USER INFO
        public static void SaveUserInfo(UserModel model)
        {
            if (model.Id == 0)
                database.Insert(model);
            else
                database.Update(model);
        }

        public static UserModel GetUserInfo()
        {
            return database.Table<UserModel>().ToList().FirstOrDefault();
        }
        #endregion

        #region PARENT
        public static void SaveParent(Parent model)
        {
            // ParentUserId decides the branch: 0 inserts, and any other value updates the matching
            // row.
            if (model.ParentUserId == 0)
                database.Insert(model);
            else
                database.Update(model);
        }

        public static void DeleteParent(Parent model)
        {
            database.Execute("DELETE FROM Parent WHERE ParentUserId = ?", model.ParentUserId);
        }

        public static Parent GetParent()
        {
            return database.Table<Parent>().ToList().FirstOrDefault();
        }

        #endregion

        #region PUPIL
        public static void SavePupil(Pupil model)
        {
            // A nonzero id, such as a server-supplied PupilID of 42, goes through InsertOrReplace,
            // so row 42 is added or overwritten whether or not it exists.
            if (model.PupilID == 0)
                database.Insert(model);
            else
                database.InsertOrReplace(model);
        }

        public static Pupil GetPupilByPupilID(int PupilID)
        {
            // Loads every pupil with its relationships and filters in memory, so the cost grows
            // with the whole table; returns null when no pupil matches.
            return database.GetAllWithChildren<Pupil>().Where(p => p.PupilID == PupilID).ToList().FirstOrDefault();
        }

        public static List<Pupil> GetAllPupils()
        {
            return database.GetAllWithChildren<Pupil>().ToList();
        }

        #endregion

        #region BRANCH
        public static void SaveBranch(Branch model)
        {
            // Always InsertOrReplace, so a branch whose BranchID is already stored overwrites the
            // old row.
            database.InsertOrReplace(model);
        }

        public static Branch GetBranchByBranchID(int BranchID)
        {
            // Returns null when no branch has this id.
            return database.Table<Branch>().Where(p => p.BranchID == BranchID).ToList().FirstOrDefault();
        }

        public static List<Branch> GetAllBranches()
        {
            return database.Table<Branch>().ToList();
        }
        #endregion

        #region PARENT PUPIL
        public static void SaveParentPupil(ParentPupil model)
        {
            if (model.Id == 0)
                database.Insert(model);
            else
                database.Update(model);
        }

        public static List<ParentPupil> GetAllParentPupils()
        {
            return database.Table<ParentPupil>().ToList();
        }
        #endregion

        #region OBSERVATION
        public static void SaveObservation(Observation model)
        {
            // Both SQLiteNetExtensions calls also write the observation's relationship data, not
            // just its own row.
            if (model.ObservationID == 0)
                database.InsertOrReplaceWithChildren(model);
            else
                database.UpdateWithChildren(model);
        }

        public static List<Observation> GetAllObservation()
        {
            // Newest first, on the assumption that higher ObservationIDs are more recent. Read
            // recursively so each tagged pupil has its branch, which its BranchKey needs.
            return database.GetAllWithChildren<Observation>(recursive: true).OrderByDescending(x => x.ObservationID).ToList();
        }

        public static void DeleteObservation(Observation model)
        {
            // Uses the plain sqlite-net Delete, not a WithChildren variant, removing the row by
            // its key.
            database.Delete(model);
        }
        #endregion

        #region MEDIA
        public static void SaveMedia(Media model)
        {
            if (model.MediaID == 0)
                database.Insert(model);
            else
                database.Update(model);
        }

        public static void DeleteMedia(Media media)
        {
            // Both paths are read from the model before its row is deleted, then used to remove
            // the main file and the thumbnail.
            string filePath = media.GetFullPath();
            string thumbPath = media.GetThumbsPath();

            database.Delete(media);

            IMediaManager manager = DependencyService.Get<IMediaManager>();
            manager.DeleteFile(filePath);
            manager.DeleteFile(thumbPath);
        }
        #endregion

        #region DELETE
        public static void DeleteAllParents()
        {
            database.DeleteAll<Parent>();
        }

        public static void DeleteAllBranches()
        {
            database.DeleteAll<Branch>();
        }

        public static void DeleteAllPupils()
        {
            // Link rows are cleared together with the pupils, so no ParentPupil row is left
            // pointing at a removed pupil.
            database.DeleteAll<ParentPupil>();
            database.DeleteAll<Pupil>();
        }
        #endregion

        public static Media GetMediaFromPath(string path)
        {
            // Matches the stored file name exactly; with duplicates the first is returned, and
            // with none, null.
            Media[] mediaList = database.Table<Media>().Where(x => x.MediaFileName == path).ToArray();

            return mediaList.Length > 0 ? mediaList[0] : null;
        }

        public static Media AddMediaFromPath(string path)
        {
            Media media = new Media
            {
                MediaFileName = path,
            };

            // The extension is lowercased first, so "IMG.JPG" gives ".jpg" and becomes PHOTO; an
            // unlisted extension leaves MediaTypeID at its default.
            string ext = Path.GetExtension(path).ToLowerInvariant();

            if (ext == ".jpg" || ext == ".jpeg")
                media.MediaTypeID = MediaType.PHOTO;
            else if (ext == ".mpeg" || ext == ".mov" || ext == ".mp4" || ext == ".m4v")
                media.MediaTypeID = MediaType.VIDEO;
            else if (ext == ".wav" || ext == ".mp3")
                media.MediaTypeID = MediaType.AUDIO;

            // Goes through SaveMedia, which inserts when MediaID is 0.
            SaveMedia(media);

            return media;
        }

        /// <summary>
        /// Returns null on success, or the server's error text, in which case the cached rows stay
        /// untouched.
        /// </summary>
        public static async Task<string> LoadLoginDatasFromServer()
        {
            string strErrorMessage = null;

            // The response is a keyed result: an "error" entry signals failure, and otherwise
            // "data" carries a JSON string.
            var res = await NetHttp.Instance.CallGet(@"/parentpupil");

            if (res.ContainsKey("error"))
                strErrorMessage = res["error"] as string;
            else
            {
                // The JSON is expected to hold "Pupils", "Branches" and "ParentPupil" arrays,
                // which are read in that order.
                JObject data = JObject.Parse(res["data"] as string);

                // The cached rows are replaced only once the server has answered, so a failed
                // load keeps them for offline use.
                DeleteAllParents();
                DeleteAllBranches();
                DeleteAllPupils();

                foreach (var pupil in data["Pupils"])
                {
                    JObject newPupil = pupil as JObject;
                    Pupil newPupilModel = new Pupil();

                    // A missing property falls back to 0 for ints and null for strings.
                    newPupilModel.PupilID = newPupil.Property("PupilID")?.Value?.Value<int>() ?? default(int);
                    newPupilModel.BranchID = newPupil.Property("BranchID")?.Value?.Value<int>() ?? default(int);
                    newPupilModel.PupilFirstName = newPupil.Property("PupilFirstName")?.Value?.Value<string>();
                    newPupilModel.PupilLastName = newPupil.Property("PupilLastName")?.Value?.Value<string>();
                    // First and last names are joined with a space: "Ann" and "Lee" give "Ann
                    // Lee", and if both are missing the result is a single space.
                    newPupilModel.PupilName = newPupilModel.PupilFirstName + " " + newPupilModel.PupilLastName;
                    newPupilModel.PupilThumbnail = newPupil.Property("PupilThumbnail")?.Value?.Value<string>();

                    // A server PupilID is nonzero, so SavePupil uses InsertOrReplace; a pupil
                    // without one gets 0 and is inserted.
                    DatabaseManager.SavePupil(newPupilModel);
                }

                foreach (var branch in data["Branches"])
                {
                    JObject newBranch = branch as JObject;
                    Branch newBranchModel = new Branch();

                    newBranchModel.BranchID = newBranch.Property("BranchID")?.Value?.Value<int>() ?? default(int);
                    newBranchModel.BranchKey = newBranch.Property("BranchKey")?.Value?.Value<string>();
                    newBranchModel.BranchFriendlyName = newBranch.Property("BranchFriendlyName")?.Value?.Value<string>();
                    newBranchModel.BranchThumbnail = newBranch.Property("BranchThumbnail")?.Value?.Value<string>();

                    DatabaseManager.SaveBranch(newBranchModel);
                }

                foreach (var parentPupil in data["ParentPupil"])
                {
                    JObject newParentPupil = parentPupil as JObject;
                    ParentPupil newParentPupilModel = new ParentPupil();

                    // The server's UserGUID is stored in the link's UserID field.
                    newParentPupilModel.UserID = newParentPupil.Property("UserGUID")?.Value?.Value<string>();
                    newParentPupilModel.PupilID = newParentPupil.Property("PupilID")?.Value?.Value<int>() ?? default(int);

                    // The new model has Id 0, so every load inserts fresh link rows; the
                    // DeleteAllPupils above keeps them from doubling.
                    DatabaseManager.SaveParentPupil(newParentPupilModel);
                }
            }

            // Null here means the load succeeded.
            return strErrorMessage;
        }
    }
}
