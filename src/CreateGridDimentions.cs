/*
 * Command that dimensions parallel grids on the active plan view. It uses the selected grids, or
 * every grid in the view when the selection holds none. Straight grids are grouped by direction,
 * with opposite directions counting as one group, and groups with a single grid are dropped. In
 * one transaction it adds one dimension per remaining group, along a line across the grids through
 * the start of the group's first grid. Without a plan view it fails, and when no group has two
 * grids it cancels.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace DimentionLine
{
    /// <summary>
    /// Размеры между выделенными осями, а если оси не выделены - между всеми осями на виде
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class CreateGridDimentions : IExternalCommand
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
            List<Grid> grids = new List<Grid>();
            foreach (ElementId id in uiDoc.Selection.GetElementIds())
            {
                // Selected elements that are not grids are ignored, so a selection of only walls
                // falls through to all grids in the view.
                if (doc.GetElement(id) is Grid grid) grids.Add(grid);
            }
            if (grids.Count == 0)
            {
                foreach (Element e in new FilteredElementCollector(doc, vPlan.Id).OfClass(typeof(Grid))) grids.Add((Grid)e);
            }

            // Прямые оси, параллельные в любую сторону, образуют группу
            List<List<Grid>> groups = new List<List<Grid>>();
            foreach (Grid grid in grids)
            {
                Line gridLine = grid.Curve as Line;
                // Curved grids cannot share a direction with others and are skipped.
                if (gridLine == null) continue;
                // A grid is compared only with the first grid of each group: grids running along
                // +Y and -Y join one group, while grids along X and along Y form two.
                List<Grid> group = groups.FirstOrDefault(g => (g[0].Curve as Line).Direction.IsAlmostEqualTo(gridLine.Direction)
                                                           || (g[0].Curve as Line).Direction.IsAlmostEqualTo(gridLine.Direction.Negate()));
                if (group != null) group.Add(grid);
                else groups.Add(new List<Grid>() { grid });
            }
            // A single grid gives no distance to measure, so such groups are dropped before any
            // transaction is opened.
            groups = groups.Where(g => g.Count > 1).ToList();
            if (groups.Count == 0)
            {
                TaskDialog.Show("Оси", "Для размера нужны хотя бы две параллельные оси");
                return Result.Cancelled;
            }

            using (Transaction tr = new Transaction(doc, "Размеры осей"))
            {
                tr.Start();
                foreach (List<Grid> group in groups)
                {
                    // Размерная линия перпендикулярна осям и проходит через начало первой оси группы
                    Line first = group[0].Curve as Line;
                    // Direction × Z lies in the plan and is perpendicular to the grids: a grid
                    // along (0, 1, 0) gives (0, 1, 0) × (0, 0, 1) = (1, 0, 0).
                    Line dimLine = Line.CreateUnbound(first.GetEndPoint(0), first.Direction.CrossProduct(XYZ.BasisZ));
                    ReferenceArray refArray = new ReferenceArray();
                    // Sorting by each grid start's projection on the dimension line puts
                    // neighbours next to each other: grids at x = 0, 3000, 6000 mm project to 0,
                    // about 9.84 and about 19.69 feet, giving segments of 3000 and 3000 mm.
                    foreach (Grid grid in group.OrderBy(g => dimLine.Direction.DotProduct(g.Curve.GetEndPoint(0))))
                        refArray.Append(new Reference(grid));
                    doc.Create.NewDimension(vPlan, dimLine, refArray);
                }
                tr.Commit();
            }
            return Result.Succeeded;
        }
    }
}
