/*
 * Tests the wall-dimensioning commands and their geometry helpers through the Model test helper,
 * which builds walls and views, runs a command by name and reads dimension values back in
 * millimetres.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DimentionLine.Tests
{
    public class WallsDimentionsTests
    {
        [Fact]
        public void CreateWallsDimentionsDimensionsWallsAlongDrawnLines()
        {
            Model model = new Model();
            // Three walls 200 mm thick, 1000 mm apart, running north.
            foreach (double x in new[] { 100.0, 1300, 2500 }) model.Wall(200, x, 0, x, 3000);
            FamilyInstance third = null;
            model.Build(() =>
            {
                // The first two lines cross all three walls, the second drawn in the opposite
                // direction. The third, at y 5000, lies past the walls' end at 3000 and meets none
                // of them.
                model.Doc.Create.NewFamilyInstance(Model.Line(-500, 1000, 3100, 1000), model.DimLine, model.Plan);
                model.Doc.Create.NewFamilyInstance(Model.Line(3100, 2000, -500, 2000), model.DimLine, model.Plan);
                third = model.Doc.Create.NewFamilyInstance(Model.Line(-500, 5000, 3100, 5000), model.DimLine, model.Plan);
            });

            Assert.Equal(Result.Succeeded, model.Run("CreateWallsDimentions"));

            List<Dimension> dims = model.Dimensions();
            // One dimension per crossing line, and none for the line that hits no wall.
            Assert.Equal(2, dims.Count);
            foreach (Dimension dim in dims)
            {
                Assert.Equal(6, dim.References.Size);
                // Faces sit at 0/200, 1200/1400 and 2400/2600 mm, giving six references and
                // segments of 200, 1000, 200, 1000 and 200.
                Assert.Equal(new[] { 200.0, 1000, 200, 1000, 200 }, Model.ValuesMm(dim));
            }
            // Only the line that crossed no wall is expected to remain in the plan view.
            Assert.Equal(new[] { third.Id }, new FilteredElementCollector(model.Doc, model.Plan.Id)
                .OfClass(typeof(FamilyInstance)).Select(e => e.Id));
        }

        [Fact]
        public void CreateWallsDimentionsWithoutDimLineFamilyChangesNothing()
        {
            Model model = new Model(withDimLine: false);
            model.Wall(200, 100, 0, 100, 3000);
            int elementCount = new FilteredElementCollector(model.Doc).ToElements().Count;

            Assert.Equal(Result.Failed, model.Run("CreateWallsDimentions"));
            // An equal element count shows that the failed run left nothing partly created.
            Assert.Equal(elementCount, new FilteredElementCollector(model.Doc).ToElements().Count);
        }

        [Fact]
        public void DimentionsByWallsDimensionsEachSelectedWall()
        {
            Model model = new Model();
            Wall[] walls =
            {
                model.Wall(200, 0, 0, 4000, 0),
                model.Wall(250, 0, 2000, 0, 6000),
                model.Wall(300, 2000, 3000, 5000, 6000),
                model.Wall(200, 6000, 0, 6000, 4000),
            };

            // With nothing selected, the command is expected to cancel without adding dimensions.
            Assert.Equal(Result.Cancelled, model.Run("DimentionsByWalls"));
            Assert.Empty(model.Dimensions());

            // Only the first three walls are selected, so the fourth must stay undimensioned.
            model.UiDoc.Selection.SetElementIds(walls.Take(3).Select(w => w.Id).ToList());
            Assert.Equal(Result.Succeeded, model.Run("DimentionsByWalls"));

            List<Dimension> dims = model.Dimensions();
            // Each dimension has one segment equal to its wall's thickness, and the dimensions
            // come back in the same order as the walls.
            Assert.Equal(new[] { 200.0, 250, 300 }, dims.Select(d => Model.ValuesMm(d).Single()));
            for (int i = 0; i < 3; i++)
            {
                Line wallLine = (Line)((LocationCurve)walls[i].Location).Curve;
                XYZ middle = (wallLine.GetEndPoint(0) + wallLine.GetEndPoint(1)) / 2;
                Assert.True(dims[i].TextPosition.IsAlmostEqualTo(middle));
                // Both references of each dimension must belong to that wall and to no other.
                Assert.All(dims[i].References, r => Assert.Equal(walls[i].Id, r.ElementId));
            }
        }

        [Fact]
        public void SurfacesReferencesTakeLargestParallelGroupAndSortAlongLine()
        {
            Model model = new Model();
            // A slanted wall first along the ray, then two walls square to it.
            Wall slanted = model.Wall(200, 500, -1000, 1500, 1000);
            Wall first = model.Wall(200, 3000, -1000, 3000, 1000);
            Wall second = model.Wall(300, 5000, -1000, 5000, 1000);
            View3D view = null;
            model.Build(() => view = View3D.CreateIsometric(model.Doc,
                new FilteredElementCollector(model.Doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                    .First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id));
            Line line = Model.Line(0, 0, 6000, 0);
            List<ElementId> ids = new List<ElementId>() { slanted.Id, second.Id, first.Id };

            // The id list is deliberately unordered. The two parallel walls form the larger group,
            // so the slanted wall's faces are expected to be dropped.
            List<Reference> found = WallsIntersector.GetSurfacesReferences(view, line, ids).ToList();
            // Ids are sorted here because the order of the found references is not what this
            // assertion checks.
            Assert.Equal(new[] { first.Id, first.Id, second.Id, second.Id }, found.Select(r => r.ElementId).OrderBy(id => id.IntegerValue));

            // Each point twice, in the order found: sorted along the line, and each point kept once.
            List<Reference> sorted = DimInfo.SortPointsAlongLine(found.Concat(found).ToList(), line);
            // Multiplying by 304.8 converts feet to millimetres. Faces at 3000±100 and 5000±150
            // give 2900, 3100, 4850 and 5150.
            Assert.Equal(new[] { 2900.0, 3100, 4850, 5150 }, sorted.Select(r => System.Math.Round(r.GlobalPoint.X * 304.8, 3)));
            // Along an endless line from between the walls, the points behind its origin come first too.
            sorted = DimInfo.SortPointsAlongLine(found.ToList(), Line.CreateUnbound(Model.Mm(4000, 0), XYZ.BasisX));
            Assert.Equal(new[] { 2900.0, 3100, 4850, 5150 }, sorted.Select(r => System.Math.Round(r.GlobalPoint.X * 304.8, 3)));
        }
    }
}
