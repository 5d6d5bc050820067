using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LearningDiary
{
    /// <summary>
    /// A home observation written on the device; IsNeedSent stays true until the server has it.
    /// </summary>
    public class Observation
    {
        [PrimaryKey, AutoIncrement]
        public int ObservationID { get; set; }

        public string Title { get; set; }
        public string ObservationText { get; set; }

        public DateTime DateTimeObserved { get; set; }
        public DateTime DateTimeRecorded { get; set; }
        public DateTime? DateTimeCompleted { get; set; }

        public bool IsNeedSent { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Media> Medias { get; set; }

        [ManyToMany(typeof(ObservationPupil))]
        public List<Pupil> Pupils { get; set; }
    }

    /// <summary>
    /// Link row between an observation and a tagged pupil.
    /// </summary>
    public class ObservationPupil
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(Observation))]
        public int ObservationID { get; set; }

        [ForeignKey(typeof(Pupil))]
        public int PupilID { get; set; }
    }

    /// <summary>
    /// Link row between the signed-in parent (UserID holds the server's UserGUID) and a pupil.
    /// </summary>
    public class ParentPupil
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string UserID { get; set; }

        public int PupilID { get; set; }
    }

    public enum MediaType
    {
        PHOTO = 1,
        AUDIO = 2,
        VIDEO = 3
    }

    public enum CommentWriteMode
    {
        WrittenParent,
        WrittenChild
    }

    /// <summary>
    /// SelectTag picks the one child whose portfolio is shown; Tag ticks the children of a new
    /// observation.
    /// </summary>
    public enum ChildrenPageOption
    {
        SelectTag,
        Tag
    }

    public enum LanguageCodes
    {
        English = 0,
        Welsh = 1
    }

    public class LanguageInfo
    {
        public LanguageCodes LanguageCode { get; set; }
        public string LanguageName { get; set; }
        public string Description { get; set; }
    }

    public class MenuModel
    {
        public string IconName { get; set; }
        public Type TargetType { get; set; }
        public string Name { get; set; }
    }
}
