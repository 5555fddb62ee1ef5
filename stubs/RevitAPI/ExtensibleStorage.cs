// A plain stand-in for extensible storage in the Revit API (RevitAPI.dll), written from this add-in's calls: it is
// not Revit. Schemas live for the process, as Revit keeps them for its session. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public }

    public class Schema
    {
        static readonly List<Schema> schemas = new List<Schema>();

        internal Schema(Guid guid, string name, Dictionary<string, FieldBuilder> fields)
        {
            Guid = guid;
            SchemaName = name;
            Fields = fields;
        }
        internal Guid Guid { get; }
        internal Dictionary<string, FieldBuilder> Fields { get; }
        public string SchemaName { get; }
        public static IList<Schema> ListSchemas() => schemas.ToList();

        internal static Schema Register(Schema schema)
        {
            if (schemas.Any(s => s.Guid == schema.Guid)) throw new InvalidOperationException("A schema with this GUID exists already.");
            schemas.Add(schema);
            return schema;
        }
    }

    public class FieldBuilder
    {
        internal UnitType? Unit;
        public void SetUnitType(UnitType unitType) => Unit = unitType;
    }

    public class SchemaBuilder
    {
        readonly Guid guid;
        readonly Dictionary<string, FieldBuilder> fields = new Dictionary<string, FieldBuilder>();
        string name;

        public SchemaBuilder(Guid guid) { this.guid = guid; }
        /// <summary>
        /// This stub ignores the access level, whereas Revit uses the read and write levels to
        /// decide which add-ins may read or change the schema's entities.
        /// </summary>
        public void SetReadAccessLevel(AccessLevel level) { }
        public void SetWriteAccessLevel(AccessLevel level) { }
        public void SetSchemaName(string schemaName) => name = schemaName;
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => fields[fieldName] = new FieldBuilder();
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => fields[fieldName] = new FieldBuilder();
        public Schema Finish() => Schema.Register(new Schema(guid, name, fields));
    }

    /// <summary>Lengths are kept in feet; given or read in millimetres they are converted.</summary>
    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity(Schema schema) { Schema = schema; }
        internal Schema Schema { get; }

        public void Set<T>(string fieldName, T value) => Store(fieldName, value, null);
        public void Set<T>(string fieldName, T value, DisplayUnitType displayUnits) => Store(fieldName, value, displayUnits);
        public T Get<T>(string fieldName) => Read<T>(fieldName, null);
        public T Get<T>(string fieldName, DisplayUnitType displayUnits) => Read<T>(fieldName, displayUnits);

        void Store(string fieldName, object value, DisplayUnitType? units)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Whatever DisplayUnitType is passed, this stub treats it as millimetres and scales
            // only XYZ values and XYZ lists, leaving numbers as given; Revit converts by the unit
            // named, numeric fields included.
            values[Field(fieldName, units)] = units == null ? value : Scale(value, 1 / 304.8);
        }
        T Read<T>(string fieldName, DisplayUnitType? units) =>
            values.TryGetValue(Field(fieldName, units), out object value) ? (T)(units == null ? value : Scale(value, 304.8)) : default(T);

        string Field(string fieldName, DisplayUnitType? units)
        {
            if (!Schema.Fields.TryGetValue(fieldName, out FieldBuilder field)) throw new ArgumentException("The schema has no field " + fieldName + ".");
            if ((field.Unit != null) != (units != null)) throw new ArgumentException("Display units must be given for a field with units, and only for one.");
            return fieldName;
        }
        static object Scale(object value, double factor)
        {
            if (value is XYZ point) return point * factor;
            if (value is IList<XYZ> points) return (IList<XYZ>)points.Select(p => p * factor).ToList();
            return value;
        }
    }
}
