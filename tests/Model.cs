/*
 * Builds a small document on the stubbed Revit API and runs the add-in's commands against it for
 * the tests. Every change goes through Build, which opens and commits one transaction. Commands
 * are created by reflection and executed on a UIDocument whose active view is the plan. Helpers
 * turn millimetre coordinates into feet and read dimension values back in millimetres.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DimentionLine.Tests
{
    /// <summary>A small model on the Revit stand-in: a level, its plan as the active view, and a 3D view type.</summary>
    class Model
    {
        public readonly Document Doc = new Document();
        public readonly UIDocument UiDoc;
        public Level Level;
        public ViewPlan Plan;
        public FamilySymbol DimLine;

        public Model(bool withDimLine = true)
        {
            Build(() =>
            {
                Level = Level.Create(Doc, 0);
                Plan = ViewPlan.Create(Doc, new ViewFamilyType(Doc, ViewFamily.FloorPlan).Id, Level.Id);
                new ViewFamilyType(Doc, ViewFamily.ThreeDimensional);
                if (withDimLine) DimLine = new FamilySymbol(Doc, "DimLine", "DimLine", BuiltInCategory.OST_DetailComponents);
            });
            UiDoc = new UIDocument(Doc) { ActiveView = Plan };
        }

        /// <summary>
        /// 304.8 mm make one foot; z is always 0, the level's elevation.
        /// </summary>
        public static XYZ Mm(double x, double y) => new XYZ(x / 304.8, y / 304.8, 0);
        public static Line Line(double x0, double y0, double x1, double y1) => Autodesk.Revit.DB.Line.CreateBound(Mm(x0, y0), Mm(x1, y1));

        public void Build(Action make)
        {
            using (Transaction t = new Transaction(Doc, "model"))
            {
                t.Start();
                make();
                t.Commit();
            }
        }

        public Wall Wall(double thickness, double x0, double y0, double x1, double y1)
        {
            Wall wall = null;
            Build(() => wall = Autodesk.Revit.DB.Wall.Create(Doc, Line(x0, y0, x1, y1),
                new WallType(Doc, "Стена " + thickness, thickness / 304.8, WallKind.Basic).Id, Level.Id, 3000 / 304.8, 0, false, false));
            return wall;
        }

        /// <summary>Creates the command from its class name and runs it, as Revit does on a button press.</summary>
        public Result Run(string className)
        {
            string message = "";
            // Assembly.CreateInstance returns null for an unknown name, so a misspelt class name
            // fails at the call to Execute.
            IExternalCommand command = (IExternalCommand)typeof(StartClass).Assembly.CreateInstance("DimentionLine." + className);
            return command.Execute(new ExternalCommandData(new UIApplication(UiDoc)), ref message, new ElementSet());
        }

        public List<Dimension> Dimensions() =>
            new FilteredElementCollector(Doc, Plan.Id).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();

        /// <summary>A dimension's segment values, or its own value, in whole millimetres.</summary>
        public static double[] ValuesMm(Dimension dim) =>
            (dim.Segments.Size > 0 ? dim.Segments.Select(s => s.Value.Value) : new[] { dim.Value.Value })
                .Select(v => Math.Round(v * 304.8, 3)).ToArray();
    }
}
