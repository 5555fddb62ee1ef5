/*
 * Command that lets the user draw DimLine detail lines on the active plan and turns each line into
 * a dimension over the wall faces it crosses. The lines are placed first, outside any transaction.
 * Then a single transaction sets up the plugin's 3D view of walls, and for each line it builds the
 * dimension and deletes that line. CreateDimentionAlongLine is shared with DimentionsByWalls,
 * which calls it with its own lines inside its own transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace DimentionLine
{
    /// <summary>
    /// Размеры стен вдоль линий DimLine, нарисованных пользователем на плане
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class CreateWallsDimentions : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;

            ViewPlan vPlan = doc.ActiveView as ViewPlan;
            if (vPlan == null)
            {
                TaskDialog.Show("vPlan", "Не удалось получить план\nFailed\nViewPlan = null");
                return Result.Failed;
            }
            // Checked before prompting, so the user is not asked to draw lines of a family that is
            // not loaded.
            if (!LinesCreator.checkFamilySymbol(doc))
            {
                TaskDialog.Show("DimLine", "В проект должно быть загружено семейство " + LinesCreator.lineFamilyName);
                return Result.Failed;
            }
            // Размещение линий возможно только вне транзакции
            List<Element> lineInstances;
            // lineInstances must match lines index by index, because the loop below deletes
            // lineInstances[i] for lines[i].
            List<Line> lines = new LinesCreator(vPlan, uiDoc).PromptForDrawingLines(out lineInstances);

            using (Transaction tr = new Transaction(doc, "Размеры стен по линиям"))
            {
                tr.Start();
                // Wall faces are found by rays in DLView3d.DLview among DLView3d.elementIds, so
                // the view must be set up inside this transaction first; on failure the
                // transaction is rolled back and nothing is dimensioned.
                if (!DLView3d.setDimentionLinePluginView3D(doc, vPlan, BuiltInCategory.OST_Walls))
                {
                    tr.RollBack();
                    TaskDialog.Show("3D", "Не удалось создать 3D вид для поиска стен");
                    return Result.Failed;
                }
                for (int i = 0; i < lines.Count; i++)
                {
                    // Линия детализации, по которой построен размер, больше не нужна
                    if (CreateDimentionAlongLine(doc, vPlan, lines[i])) doc.Delete(lineInstances[i].Id);
                }
                tr.Commit();
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Размер по граням стен, которые пересекает линия
        /// </summary>
        /// <returns>true - размер создан</returns>
        public static bool CreateDimentionAlongLine(Document doc, ViewPlan vPlan, Line line)
        {
            List<Reference> refs = new List<Reference>();
            // The line is cast against the walls of the plugin's 3D view, so DLView3d must have
            // been set up earlier in the same transaction.
            foreach (Reference r in WallsIntersector.GetSurfacesReferences(DLView3d.DLview, line, DLView3d.elementIds)) refs.Add(r);
            // DimInfo.SortPointsAlongLine orders the references along the line; the count is
            // checked only after this step, on what it returns.
            refs = DimInfo.SortPointsAlongLine(refs, line);
            // A dimension needs two references; a line that meets a single face, or none, creates
            // nothing and returns false.
            if (refs.Count < 2) return false;

            ReferenceArray refArray = new ReferenceArray();
            foreach (Reference r in refs) refArray.Append(r);
            // The dimension lies on the given line itself, so its position in the plan is where
            // the line was drawn.
            doc.Create.NewDimension(vPlan, line, refArray);
            return true;
        }
    }
}
