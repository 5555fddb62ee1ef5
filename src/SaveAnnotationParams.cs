/*
 * External command that records the references, text positions and line of every dimension on the
 * active plan view in extensible storage. It requires a plan view and a confirmed dialog, then
 * finds or creates the storage schema. In one transaction, it converts each dimension through
 * DimInfo and DimInfoInSchema into an Entity attached to that dimension. The stored data is read
 * back through the DimInfoInSchema constructor that takes a Dimension and a schema.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace DimentionLine
{// Запоминание параметров выносок 
    [TransactionAttribute(TransactionMode.Manual)]
    class SaveAnnotationParams : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            Document doc = uiapp.ActiveUIDocument.Document;

            ViewPlan vPlan = doc.ActiveView as ViewPlan;
            if (vPlan == null)
            {
                TaskDialog.Show("vPlan", "Не удалось получить план\nFailed\nViewPlan = null");
                return Result.Failed;
            }
            // Returns Cancelled without touching the document unless the dialog reports
            // confirmation.
            Confirmation confirmation = new Confirmation(OperationType.save);
            confirmation.ShowDialog();
            if (confirmation.confirmed == false) return Result.Cancelled;

            // собираем элементы на активном плане
            FilteredElementCollector col = new FilteredElementCollector(doc, vPlan.Id);
            col.OfClass(typeof(Dimension));

            Schema sch = SchemaCreator.FindOrCreateSchema(doc);
            // Attaching entities modifies the elements, so all of them are written inside this
            // single transaction.
            using (Transaction tr = new Transaction(doc, "Запомнить параметры размеров на виде"))
            {
                tr.Start();
                foreach (Element el in col)
                {
                    Dimension dim = el as Dimension;
                    if (dim != null && dim.IsValidObject)
                        StoreDimInfo(dim, ref doc, ref sch);
                }
                tr.Commit();
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Builds an Entity with the four schema fields and attaches it to dim. Attaching replaces
        /// any entity of the same schema the dimension already had.
        /// </summary>
        static void StoreDimInfo(Dimension dim, ref Document doc, ref Schema sch)
        {
            DimInfo dInfo = new DimInfo(dim);

            DimInfoInSchema dInSch = new DimInfoInSchema(dInfo, doc);

            Entity entity = new Entity(sch);
            try
            {
                // A failure here or in the next Set is shown in a dialog, and the entity is still
                // filled and attached. Failures in the last two Set calls propagate.
                entity.Set<IList<string>>("RefsArray", dInSch.refsList);
            }
            catch (Exception e)
            {
                TaskDialog.Show("1", e.Message + '\n' + e.StackTrace);
            }
            try
            {
                // Length-typed fields need a unit, so values are written as millimetres.
                // DimInfoInSchema reads them back with the same unit, so they round-trip.
                entity.Set<IList<XYZ>>("TextPointsArray", dInSch.textLocations, DisplayUnitType.DUT_MILLIMETERS);
            }
            catch (Exception e)
            {
                TaskDialog.Show("1", e.Message + '\n' + e.StackTrace);
            }
            entity.Set<XYZ>("LineDirection", dInSch.lineDirection, DisplayUnitType.DUT_MILLIMETERS);
            entity.Set<XYZ>("LineOrigin", dInSch.lineOrigin, DisplayUnitType.DUT_MILLIMETERS);

            dim.SetEntity(entity);

        }

    }
}
