// Stand-in for SQLiteNetExtensions (relationships on top of SQLite.Net-PCL): not served by NuGet here.
// Its attributes mark the relationship properties (which are not columns), and UpdateWithChildren
// writes the foreign keys of an object and of its children as the app relies on.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using SQLite.Net;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// This stub defines only All and never reads any attribute's CascadeOperations;
    /// SQLiteNetExtensions also defines None, CascadeRead, CascadeInsert and CascadeDelete.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        All = 0xF
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : Attribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : Attribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    using SQLiteNetExtensions.Attributes;

    public static class WriteOperations
    {
        // Updates the object after taking each ManyToOne key from the related object, then points
        // every OneToMany child in the list at the object; children no longer in the list that
        // pointed at it get their key cleared. A list left null is not touched.
        public static void UpdateWithChildren(this SQLiteConnection connection, object element)
        {
            var type = element.GetType();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var property in properties.Where(p => p.IsDefined(typeof(ManyToOneAttribute), true)))
            {
                var related = property.GetValue(element);
                if (related != null)
                {
                    var foreignKey = ForeignKeyOf(type, property.PropertyType);
                    foreignKey.SetValue(element, ToType(TableMapping.Get(property.PropertyType).PrimaryKey().GetValue(related), foreignKey.PropertyType));
                }
            }

            connection.Update(element);

            var key = TableMapping.Get(type).PrimaryKey().GetValue(element);
            foreach (var property in properties.Where(p => p.IsDefined(typeof(OneToManyAttribute), true)))
            {
                var childType = property.PropertyType.IsArray ? property.PropertyType.GetElementType() : property.PropertyType.GetGenericArguments()[0];
                var childMap = TableMapping.Get(childType);
                var foreignKey = ForeignKeyOf(childType, type);
                var childKeys = new ArrayList();
                var children = property.GetValue(element) as IEnumerable;
                if (children == null)
                {
                    continue;
                }
                foreach (var child in children)
                {
                    foreignKey.SetValue(child, ToType(key, foreignKey.PropertyType));
                    childKeys.Add(Convert.ToInt64(childMap.PrimaryKey().GetValue(child)));
                }

                var table = "\"" + childMap.TableName + "\"";
                var column = "\"" + foreignKey.Name + "\"";
                var keyList = string.Join(", ", childKeys.ToArray());
                var childKeyColumn = "\"" + childMap.PK.Name + "\"";
                if (childKeys.Count > 0)
                {
                    connection.Execute("update " + table + " set " + column + " = ? where " + childKeyColumn + " in (" + keyList + ")", key);
                }
                connection.Execute("update " + table + " set " + column + " = null where " + column + " = ? and " + childKeyColumn + " not in (" + keyList + ")", key);
            }
        }

        public static void DeleteAll(this SQLiteConnection connection, IEnumerable objects)
        {
            foreach (var item in objects)
            {
                connection.Delete(item);
            }
        }

        static PropertyInfo ForeignKeyOf(Type type, Type foreignType)
        {
            var foreignKey = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttributes(typeof(ForeignKeyAttribute), true).Cast<ForeignKeyAttribute>().Any(a => a.ForeignType == foreignType));
            if (foreignKey == null)
            {
                throw new InvalidOperationException(type.Name + " has no ForeignKey(typeof(" + foreignType.Name + "))");
            }
            return foreignKey;
        }

        static object ToType(object value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return value == null ? null : Convert.ChangeType(value, t);
        }
    }
}
