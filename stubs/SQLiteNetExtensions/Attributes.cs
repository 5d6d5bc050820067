// Stand-in for SQLiteNetExtensions: the attributes that mark foreign keys and relationships.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>
    /// Marks a column that holds the primary key of a row of <see cref="ForeignType"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }

    /// <summary>
    /// Base of the relationship attributes; derives from IgnoreAttribute so sqlite-net maps no column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    public class OneToOneAttribute : RelationshipAttribute
    {
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType)
        {
            IntermediateType = intermediateType;
        }

        public Type IntermediateType { get; }
    }
}
