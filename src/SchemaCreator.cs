/*
 * Returns the extensible storage schema used to store dimension data, reusing a loaded schema with
 * the same name or building one with a fixed GUID. The field names here must match those used by
 * SaveAnnotationParams and DimInfoInSchema.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Linq;

namespace DimentionLine
{
    internal class SchemaCreator
    {
        public static string schemaGUIG = "751ba3ba-67fb-4fcd-a67d-4fe5892363b3";
        public static string schemaName = "AnnotationParametersStorage";

        /// <summary>
        /// Lookup is by name only, among the schemas currently in memory. The builder runs only
        /// when none matches.
        /// </summary>
        public static Schema FindOrCreateSchema(Document doc)
        {
            Schema sch = Schema.ListSchemas().FirstOrDefault(s => s.SchemaName == schemaName);
            if (sch != null) return sch;

            SchemaBuilder schemaBu = new SchemaBuilder(new System.Guid(schemaGUIG));

            //Set read access.
            schemaBu.SetReadAccessLevel(AccessLevel.Public); // allow anyone to read the object

            //Set write access.
            schemaBu.SetWriteAccessLevel(AccessLevel.Public);

            //Set the schema name.
            schemaBu.SetSchemaName(schemaName);

            // добавляем поле типа XYZ для сохранения линии

            FieldBuilder lineOriginFieldBu = schemaBu.AddSimpleField("LineOrigin", typeof(XYZ));
            // The length unit type means these XYZ values must be set and read with a length
            // display unit, as the callers do.
            lineOriginFieldBu.SetUnitType(UnitType.UT_Length);

            FieldBuilder lineDirectionFieldBu = schemaBu.AddSimpleField("LineDirection", typeof(XYZ));
            lineDirectionFieldBu.SetUnitType(UnitType.UT_Length);

            // Stable reference strings carry no unit, so this field gets no unit type.
            FieldBuilder refsFieldBu = schemaBu.AddArrayField("RefsArray", typeof(string));

            FieldBuilder centerpointsFieldBu = schemaBu.AddArrayField("TextPointsArray", typeof(XYZ));
            centerpointsFieldBu.SetUnitType(UnitType.UT_Length);

            return schemaBu.Finish();
        }
    }
}
