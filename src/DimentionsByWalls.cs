/*
 * Command that dimensions the thickness of each selected straight wall on the active plan. For
 * each wall it builds a short line across the wall's middle and passes it to
 * CreateWallsDimentions.CreateDimentionAlongLine. All dimensions are made in one transaction,
 * after the plugin's 3D wall view has been set up. It fails without a plan view and cancels when
 * the selection holds no wall.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace DimentionLine
{
    /// <summary>
    /// Размер толщины для каждой стены, выделенной на плане
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class DimentionsByWalls : IExternalCommand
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
            List<Wall> walls = new List<Wall>();
            foreach (ElementId id in uiDoc.Selection.GetElementIds())
            {
                // Selected elements that are not walls are ignored.
                if (doc.GetElement(id) is Wall wall) walls.Add(wall);
            }
            if (walls.Count == 0)
            {
                TaskDialog.Show("Стены", "Выделите стены на плане");
                return Result.Cancelled;
            }

            using (Transaction tr = new Transaction(doc, "Размеры выделенных стен"))
            {
                tr.Start();
                if (!DLView3d.setDimentionLinePluginView3D(doc, vPlan, BuiltInCategory.OST_Walls))
                {
                    tr.RollBack();
                    TaskDialog.Show("3D", "Не удалось создать 3D вид для поиска стен");
                    return Result.Failed;
                }
                foreach (Wall wall in walls)
                {
                    Line wallLine = (wall.Location as LocationCurve)?.Curve as Line;
                    // Walls without a location curve or with a curved one are skipped without a
                    // message.
                    if (wallLine == null) continue;
                    // Линия поперек стены через середину, выходит за каждую сторону на толщину стены
                    XYZ middle = (wallLine.GetEndPoint(0) + wallLine.GetEndPoint(1)) / 2;
                    // For a 200 mm wall along +Y at x = 3000 mm, across is (1, 0, 0) × 300 mm, so
                    // the line runs from x = 2700 to 3300 and crosses both sides, at 2900 and
                    // 3100, giving 200.
                    XYZ across = wallLine.Direction.CrossProduct(XYZ.BasisZ) * (wall.Width * 1.5);
                    // The result is ignored: a wall whose line meets fewer than two faces simply
                    // gets no dimension.
                    CreateWallsDimentions.CreateDimentionAlongLine(doc, vPlan, Line.CreateBound(middle - across, middle + across));
                }
                tr.Commit();
            }
            return Result.Succeeded;
        }
    }
}
