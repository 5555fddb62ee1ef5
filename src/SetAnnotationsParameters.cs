/*
 * Restores saved text positions of dimensions in the active plan view. After a plan check and a
 * confirmation dialog, it collects the view's dimensions and reads each one's saved data through
 * DimInfoInSchema and DimInfo, using the schema from SchemaCreator. It writes the stored text
 * positions back inside one transaction and then reports counts. A dimension whose data cannot be
 * read is reported in a dialog and left unchanged.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace DimentionLine
{
    /// <summary>
    /// In manual mode Revit opens no transaction, so the command starts and commits its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class SetAnnotationsParameters : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            ViewPlan vPlan = doc.ActiveView as ViewPlan;

            if (vPlan == null)
            {
                TaskDialog.Show("vPlan", "Не удалось получить план\nFailed\nViewPlan = null");
                return Result.Failed;
            }

            Confirmation confirm = new Confirmation(OperationType.restore);
            confirm.ShowDialog();
            if (!confirm.confirmed) return Result.Cancelled;

            // A collector scoped to the view's Id returns only elements visible in that plan.
            FilteredElementCollector collector = new FilteredElementCollector(doc, vPlan.Id);
            collector.OfClass(typeof(Dimension));
            Schema sch = SchemaCreator.FindOrCreateSchema(doc);
            using (Transaction t = new Transaction(doc, "Восстанавить параметры размеров на виде"))
            {
                t.Start();
                int dimNumber = 0;
                int withSchemaCount = 0;
                int changedSetingsCount = 0;
                // dimNumber counts every collected element, including those skipped below, so the
                // report's total can exceed the number restored.
                foreach (Element e in collector)
                {
                    dimNumber++;
                    
                    if (e is Dimension dim && dim.IsValidObject)
                    {
                        DimInfo dimInfo = GetDimInfoWithSclema(dim, ref sch, ref doc);
                        // checkSegments returns false when the segment count changed; positions are
                        // still written afterwards from the saved list.
                        if (dimInfo != null && !dimInfo.checkSegments(dim)) changedSetingsCount++;
                        if (dimInfo != null)
                        {
                            // Counted only for dimensions whose saved data was read.
                            withSchemaCount++;
                            // A dimension with no segments has a single text position, which takes
                            // the first saved segment's location.
                            if (dim.Segments.Size == 0) dim.TextPosition = dimInfo.segments.FirstOrDefault().textLocation;
                            else
                            {
                                // Saved positions are matched to segments by index, so segment i
                                // receives the i-th saved location.
                                for (int i = 0; i < dim.Segments.Size; i++)
                                {
                                    dim.Segments[i].TextPosition = dimInfo.segments[i].textLocation;
                                }
                            }
                        }
                    }                    
                }
                t.Commit();
                string text = "Найдено " + dimNumber + " размеров" + "\n" +
                                    "Данные для восстановления найдены для " + withSchemaCount + " размеров" + "\n" +
                                    "У " + changedSetingsCount + " изменилось количество сегментов с момента сохранения параметров";

                TaskDialog.Show("report", text);
            }
            
                return Result.Succeeded;
        }
        /// <summary>
        /// Any exception while reading the saved data is shown in its own dialog and turned into
        /// null, so the caller skips that dimension while the loop and the transaction carry on.
        /// </summary>
        static DimInfo GetDimInfoWithSclema(Dimension dim, ref Schema sch, ref Document doc)
        {
            try
            {
                DimInfoInSchema dimInSch = new DimInfoInSchema(dim, sch);

                return new DimInfo(dimInSch, doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ex", e.Message + "\n" + e.StackTrace);
                return null;
            }
        }

    }
}
