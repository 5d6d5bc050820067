// Stand-in for SQLiteNetExtensions: stores objects together with their relationships.
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        /// <summary>
        /// Inserts or replaces the element (a new autoincrement row gets its key), then stores its relationships.
        /// With <paramref name="recursive"/>, related objects are stored first, each with its own relationships.
        /// </summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() => Save(conn, element, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance)));
        }

        /// <summary>
        /// Updates the element's row, then stores its relationships as the element now holds them.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() =>
            {
                SetOwnKeys(conn, element, false, null);
                conn.Update(element);
                SaveRelationships(conn, element, false, null);
            });
        }

        static void Save(SQLiteConnection conn, object element, bool recursive, HashSet<object> saved)
        {
            if (!saved.Add(element))
            {
                return;
            }
            SetOwnKeys(conn, element, recursive, saved);
            InsertOrReplace(conn, element);
            SaveRelationships(conn, element, recursive, saved);
        }

        // sqlite-net's InsertOrReplace would store an autoincrement key of 0 as is, so a new row is inserted instead.
        static void InsertOrReplace(SQLiteConnection conn, object element)
        {
            if (conn.GetMapping(element.GetType()).HasAutoIncPK && Relations.IsUnsaved(conn, element))
            {
                conn.Insert(element);
            }
            else
            {
                conn.InsertOrReplace(element);
            }
        }

        // OneToOne and ManyToOne with the key on this element: the key takes the related object's primary key.
        static void SetOwnKeys(SQLiteConnection conn, object element, bool recursive, HashSet<object> saved)
        {
            var type = element.GetType();
            foreach (var (property, attribute) in Relations.Of(type).Where(r => Relations.IsSingle(r.Attribute)))
            {
                var key = Relations.ForeignKey(type, property.PropertyType);
                var related = property.GetValue(element);
                if (key == null || related == null)
                {
                    continue;
                }
                if (recursive)
                {
                    Save(conn, related, true, saved);
                }
                if (!Relations.IsUnsaved(conn, related))
                {
                    Relations.SetValue(key, element, Relations.PrimaryKey(conn, related));
                }
            }
        }

        // OneToMany (and OneToOne with the key on the other side) and ManyToMany, once the element has its key.
        // A null value counts as not loaded and leaves the stored rows alone.
        static void SaveRelationships(SQLiteConnection conn, object element, bool recursive, HashSet<object> saved)
        {
            var type = element.GetType();
            var pk = Relations.PrimaryKey(conn, element);
            foreach (var (property, attribute) in Relations.Of(type))
            {
                var value = property.GetValue(element);
                if (value == null)
                {
                    continue;
                }
                var entityType = Relations.EntityType(property, attribute);
                var items = Relations.Items(value);
                if (attribute is ManyToManyAttribute manyToMany)
                {
                    SaveLinks(conn, manyToMany.IntermediateType, type, entityType, pk, items, recursive, saved);
                }
                else if (!Relations.IsSingle(attribute) || (attribute is OneToOneAttribute && Relations.ForeignKey(type, entityType) == null))
                {
                    SaveChildren(conn, type, entityType, pk, items, recursive, saved);
                }
            }
        }

        // Each child points at the parent and is stored; children that pointed at it before and are gone lose the key.
        static void SaveChildren(SQLiteConnection conn, Type type, Type childType, object pk, List<object> children, bool cascade, HashSet<object> saved)
        {
            var key = Relations.RequiredForeignKey(childType, type);
            foreach (var child in children)
            {
                Relations.SetValue(key, child, pk);
                if (cascade)
                {
                    Save(conn, child, true, saved);
                }
                else
                {
                    InsertOrReplace(conn, child);
                }
            }
            var map = conn.GetMapping(childType);
            var keyColumn = Relations.Column(conn, childType, key);
            var args = new List<object> { Relations.DefaultOf(key.PropertyType), pk };
            args.AddRange(children.Select(c => Relations.PrimaryKey(conn, c)));
            var kept = children.Count == 0 ? "" : $" AND [{map.PK.Name}] NOT IN ({string.Join(",", children.Select(c => "?"))})";
            conn.Execute($"UPDATE [{map.TableName}] SET [{keyColumn}] = ? WHERE [{keyColumn}] = ?{kept}", args.ToArray());
        }

        // The link rows of this element are replaced by one row per related object that has a key.
        static void SaveLinks(SQLiteConnection conn, Type link, Type type, Type otherType, object pk, List<object> others, bool cascade, HashSet<object> saved)
        {
            var thisKey = Relations.RequiredForeignKey(link, type);
            var otherKey = Relations.RequiredForeignKey(link, otherType);
            conn.Execute($"DELETE FROM [{conn.GetMapping(link).TableName}] WHERE [{Relations.Column(conn, link, thisKey)}] = ?", pk);
            foreach (var other in others)
            {
                if (cascade)
                {
                    Save(conn, other, true, saved);
                }
                if (Relations.IsUnsaved(conn, other))
                {
                    continue;
                }
                var row = Activator.CreateInstance(link);
                Relations.SetValue(thisKey, row, pk);
                Relations.SetValue(otherKey, row, Relations.PrimaryKey(conn, other));
                conn.Insert(row);
            }
        }
    }
}
