// The start of the add-in here. Revit can't be had, so this program plays its part on the stand-in
// (stubs/RevitAPI): it builds a small model, then, as Revit does on a button press, creates each command named
// on its command line from DimentionLine.dll by its class name and calls Execute.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DimentionLine.Example
{
    static class Program
    {
        /// <summary>
        /// Converts millimetres to feet, the unit of model coordinates, at 304.8 mm per foot on Z =
        /// 0; Mm(6000, 0) gives X ≈ 19.685.
        /// </summary>
        static XYZ Mm(double x, double y) => new XYZ(x / 304.8, y / 304.8, 0);
        /// <summary>
        /// Turns a point in feet back into whole millimetres for printing, so (19.685, 0) prints as
        /// (6000, 0).
        /// </summary>
        static string Mm(XYZ p) => $"({Math.Round(p.X * 304.8)}, {Math.Round(p.Y * 304.8)})";

        /// <summary>
        /// Windows Forms windows, such as the add-in's Confirmation dialog, need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Document doc = new Document();
            UIDocument uiDoc = new UIDocument(doc);
            // Declared outside the transaction block so that its Id can still be selected after
            // the model is committed.
            Wall innerWall;
            using (Transaction t = new Transaction(doc, "Модель"))
            {
                // Document.Add refuses any new element while no transaction is open, so the whole
                // model is built inside this one.
                t.Start();
                Level level = Level.Create(doc, 0);
                // The commands read the active view and fail unless it is a plan, so the plan on
                // level 0 is made active first.
                uiDoc.ActiveView = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id);
                // The constructor adds the type to the model; View3D.CreateIsometric throws unless
                // given a three-dimensional view family type.
                new ViewFamilyType(doc, ViewFamily.ThreeDimensional);
                // The 200 mm width is stored in feet, about 0.656.
                WallType wallType = new WallType(doc, "Стена 200", 200 / 304.8, WallKind.Basic);
                FamilySymbol dimLine = new FamilySymbol(doc, "DimLine", "DimLine", BuiltInCategory.OST_DetailComponents);

                // Помещение 6000 x 4500 с внутренней стеной посередине
                XYZ[] corners = { Mm(0, 0), Mm(6000, 0), Mm(6000, 4500), Mm(0, 4500) };
                // (i + 1) % 4 joins the last corner back to the first, so the four walls close the
                // room.
                for (int i = 0; i < 4; i++)
                    Wall.Create(doc, Line.CreateBound(corners[i], corners[(i + 1) % 4]), wallType.Id, level.Id, 3000 / 304.8, 0, false, false);
                // Splits the room at x = 3000 into two halves of 3000 x 4500 mm; its Id is
                // selected below for the wall thickness command.
                innerWall = Wall.Create(doc, Line.CreateBound(Mm(3000, 0), Mm(3000, 4500)), wallType.Id, level.Id, 3000 / 304.8, 0, false, false);

                // Three grids along Y here and two along X below: the grid command forms one group
                // of each, giving segments of 3000 and 3000 mm and a single 4500 mm value.
                foreach (double x in new[] { 0.0, 3000, 6000 }) Grid.Create(doc, Line.CreateBound(Mm(x, -1500), Mm(x, 6000)));
                foreach (double y in new[] { 0.0, 4500 }) Grid.Create(doc, Line.CreateBound(Mm(-1500, y), Mm(7500, y)));

                // Линия DimLine поперек помещения, как ее нарисовал бы пользователь
                doc.Create.NewFamilyInstance(Line.CreateBound(Mm(-1000, 2000), Mm(7000, 2000)), dimLine, uiDoc.ActiveView);
                // Committing closes the transaction; each command opens its own, and
                // Transaction.Start throws while another is open.
                t.Commit();
            }
            // The selection feeds the wall thickness command; the grid command finds no grid in it
            // and falls back to all grids in the view.
            uiDoc.Selection.SetElementIds(new List<ElementId>() { innerWall.Id });

            ExternalCommandData commandData = new ExternalCommandData(new UIApplication(uiDoc));
            // The add-in is loaded from this program's own folder, not from the current directory.
            Assembly addIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DimentionLine.dll"));
            foreach (string className in args)
            {
                // Each argument is a class name without its namespace, such as
                // CreateGridDimentions.
                IExternalCommand command = (IExternalCommand)addIn.CreateInstance("DimentionLine." + className);
                string message = "";
                Console.WriteLine(className + ": " + command.Execute(commandData, ref message, new ElementSet()));
                // All commands work on the same document, so the list after each command also
                // holds the dimensions made by earlier arguments.
                foreach (Dimension dim in new FilteredElementCollector(doc, uiDoc.ActiveView.Id).OfClass(typeof(Dimension)))
                {
                    // A dimension with two references keeps its value itself and has no segments,
                    // so it prints as one value; with more references, one value per segment.
                    IEnumerable<double?> values = dim.Segments.Size > 0 ? dim.Segments.Select(s => s.Value) : new[] { dim.Value };
                    IEnumerable<XYZ> texts = dim.Segments.Size > 0 ? dim.Segments.Select(s => s.TextPosition) : new[] { dim.TextPosition };
                    // Lengths in feet are printed as whole millimetres.
                    Console.WriteLine("  размер: ссылок " + dim.References.Size
                        + "; сегменты, мм: " + string.Join(", ", values.Select(v => Math.Round(v.Value * 304.8)))
                        + "; текст: " + string.Join(" ", texts.Select(Mm)));
                }
            }
            return 0;
        }
    }
}
