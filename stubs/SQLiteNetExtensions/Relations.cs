// Stand-in for SQLiteNetExtensions: reflection helpers shared by the read and write operations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    internal static class Relations
    {
        /// <summary>
        /// The relationship properties of a type, found by their attributes (independent of sqlite-net's Ignore).
        /// </summary>
        public static IEnumerable<(PropertyInfo Property, RelationshipAttribute Attribute)> Of(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.Item2 != null);
        }

        /// <summary>
        /// The property of <paramref name="owner"/> marked [ForeignKey(typeof(target))], or null.
        /// </summary>
        public static PropertyInfo ForeignKey(Type owner, Type target)
        {
            return owner.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);
        }

        public static PropertyInfo RequiredForeignKey(Type owner, Type target)
        {
            return ForeignKey(owner, target)
                ?? throw new InvalidOperationException($"{owner.Name} has no [ForeignKey(typeof({target.Name}))] property");
        }

        /// <summary>
        /// The related entity type: the property type of a single relationship, else the collection's element type.
        /// </summary>
        public static Type EntityType(PropertyInfo property, RelationshipAttribute attribute)
        {
            var type = property.PropertyType;
            return IsSingle(attribute) ? type : type.GetInterfaces().Append(type)
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .GetGenericArguments()[0];
        }

        public static bool IsSingle(RelationshipAttribute attribute)
        {
            return attribute is OneToOneAttribute || attribute is ManyToOneAttribute;
        }

        public static string Column(SQLiteConnection conn, Type type, PropertyInfo property)
        {
            return conn.GetMapping(type).FindColumnWithPropertyName(property.Name).Name;
        }

        public static object PrimaryKey(SQLiteConnection conn, object element)
        {
            return conn.GetMapping(element.GetType()).PK.GetValue(element);
        }

        /// <summary>
        /// True when the primary key still holds its default value, i.e. the row was never stored.
        /// </summary>
        public static bool IsUnsaved(SQLiteConnection conn, object element)
        {
            var pk = conn.GetMapping(element.GetType()).PK;
            var value = pk.GetValue(element);
            return value == null || value.Equals(DefaultOf(pk.ColumnType));
        }

        public static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        public static void SetValue(PropertyInfo property, object target, object value)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(target, value == null ? null : Convert.ChangeType(value, type));
        }

        // The items of a relationship value: a one-item list for a single entity, else the collection's elements.
        public static List<object> Items(object value)
        {
            return value is IEnumerable items ? items.Cast<object>().ToList() : new List<object> { value };
        }

        /// <summary>
        /// A List&lt;T&gt; when the property accepts one, else a new instance of the property's collection type.
        /// </summary>
        public static object MakeCollection(Type propertyType, Type elementType, List<object> items)
        {
            var listType = typeof(List<>).MakeGenericType(elementType);
            var collection = (IList)Activator.CreateInstance(propertyType.IsAssignableFrom(listType) ? listType : propertyType);
            items.ForEach(item => collection.Add(item));
            return collection;
        }
    }
}
