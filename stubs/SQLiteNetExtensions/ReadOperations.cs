// Stand-in for SQLiteNetExtensions: loads objects together with their related objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Loads the rows of T matching <paramref name="filter"/> (all rows when null) and fills their relationships.
        /// With <paramref name="recursive"/>, the related objects' relationships are filled too.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            if (filter != null)
            {
                query = query.Where(filter);
            }
            var elements = query.ToList();
            var loaded = new Dictionary<(Type, object), object>();
            foreach (var element in elements)
            {
                loaded[(typeof(T), Relations.PrimaryKey(conn, element))] = element;
            }
            foreach (var element in elements)
            {
                LoadChildren(conn, element, recursive, loaded);
            }
            return elements;
        }

        /// <summary>
        /// Fills the relationship properties of an object that is already loaded.
        /// </summary>
        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false)
        {
            var loaded = new Dictionary<(Type, object), object> { [(element.GetType(), Relations.PrimaryKey(conn, element))] = element };
            LoadChildren(conn, element, recursive, loaded);
        }

        // `loaded` keeps one object per row during a read, so recursive reads stop at rows already seen.
        static void LoadChildren(SQLiteConnection conn, object element, bool recursive, Dictionary<(Type, object), object> loaded)
        {
            foreach (var (property, attribute) in Relations.Of(element.GetType()))
            {
                var entityType = Relations.EntityType(property, attribute);
                var deeper = new List<object>();
                var items = new List<object>();
                foreach (var row in Query(conn, element, attribute, entityType))
                {
                    var key = (entityType, Relations.PrimaryKey(conn, row));
                    if (!loaded.TryGetValue(key, out var item))
                    {
                        loaded[key] = item = row;
                        deeper.Add(item);
                    }
                    items.Add(item);
                }
                property.SetValue(element, Relations.IsSingle(attribute)
                    ? items.FirstOrDefault()
                    : Relations.MakeCollection(property.PropertyType, entityType, items));
                if (recursive)
                {
                    foreach (var item in deeper)
                    {
                        LoadChildren(conn, item, true, loaded);
                    }
                }
            }
        }

        // The rows of entityType that a relationship of `element` points at.
        static List<object> Query(SQLiteConnection conn, object element, RelationshipAttribute attribute, Type entityType)
        {
            var type = element.GetType();
            var map = conn.GetMapping(entityType);
            var pk = Relations.PrimaryKey(conn, element);
            if (attribute is ManyToOneAttribute || (attribute is OneToOneAttribute && Relations.ForeignKey(type, entityType) != null))
            {
                var found = conn.Find(Relations.RequiredForeignKey(type, entityType).GetValue(element), map);
                return found == null ? new List<object>() : new List<object> { found };
            }
            if (attribute is ManyToManyAttribute manyToMany)
            {
                var link = manyToMany.IntermediateType;
                var thisColumn = Relations.Column(conn, link, Relations.RequiredForeignKey(link, type));
                var otherColumn = Relations.Column(conn, link, Relations.RequiredForeignKey(link, entityType));
                var linkTable = conn.GetMapping(link).TableName;
                return conn.Query(map,
                    $"SELECT * FROM [{map.TableName}] WHERE [{map.PK.Name}] IN (SELECT [{otherColumn}] FROM [{linkTable}] WHERE [{thisColumn}] = ?)", pk);
            }
            // OneToMany, and OneToOne with the key on the other side: rows whose key points back at this element.
            var backColumn = Relations.Column(conn, entityType, Relations.RequiredForeignKey(entityType, type));
            return conn.Query(map, $"SELECT * FROM [{map.TableName}] WHERE [{backColumn}] = ?", pk);
        }
    }
}
