/*
 * Tests the grid dimension command on plan grids. With nothing selected it dimensions each group
 * of parallel grids; with a selection, only the selected grids; with a single grid selected it
 * cancels and adds nothing. Values are compared in millimetres through Model.ValuesMm.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DimentionLine.Tests
{
    public class GridDimentionsTests
    {
        [Fact]
        public void CreateGridDimentionsDimensionsSelectedOrAllParallelGrids()
        {
            Model model = new Model();
            Grid[] grids = null;
            model.Build(() => grids = new[]
            {
                Grid.Create(model.Doc, Model.Line(0, 0, 0, 20000)),
                Grid.Create(model.Doc, Model.Line(6000, 0, 6000, 20000)),
                Grid.Create(model.Doc, Model.Line(10500, 0, 10500, 20000)),
                Grid.Create(model.Doc, Model.Line(-2000, 0, 15000, 0)),
                Grid.Create(model.Doc, Model.Line(-2000, 4500, 15000, 4500)),
            });

            Assert.Equal(Result.Succeeded, model.Run("CreateGridDimentions"));
            // The three north grids give segments of 6000 and 4500 mm; the two east grids give a
            // single 4500 mm value.
            Assert.Equal(new[] { new[] { 6000.0, 4500 }, new[] { 4500.0 } }, model.Dimensions().Select(Model.ValuesMm));

            model.UiDoc.Selection.SetElementIds(new List<ElementId>() { grids[0].Id, grids[2].Id });
            Assert.Equal(Result.Succeeded, model.Run("CreateGridDimentions"));
            Assert.Equal(new[] { 10500.0 }, Model.ValuesMm(model.Dimensions().Last()));

            model.UiDoc.Selection.SetElementIds(new List<ElementId>() { grids[1].Id });
            Assert.Equal(Result.Cancelled, model.Run("CreateGridDimentions"));
            Assert.Equal(3, model.Dimensions().Count);
        }

        [Fact]
        public void GridRunningTheOtherWayJoinsItsParallelsAndSlantedGridStandsAlone()
        {
            Model model = new Model();
            model.Build(() =>
            {
                Grid.Create(model.Doc, Model.Line(0, 0, 0, 20000));
                Grid.Create(model.Doc, Model.Line(0, 0, 10000, 10000));
                // This grid is drawn from top to bottom, yet it pairs with the first grid at 3000
                // mm; the diagonal grid has no parallel and gets no dimension.
                Grid.Create(model.Doc, Model.Line(3000, 20000, 3000, 0));
            });

            Assert.Equal(Result.Succeeded, model.Run("CreateGridDimentions"));
            Assert.Equal(new[] { 3000.0 }, Model.ValuesMm(model.Dimensions().Single()));
        }
    }
}
