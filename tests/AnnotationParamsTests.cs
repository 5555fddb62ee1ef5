/*
 * Tests the commands that save the text positions of dimensions in extensible storage and later
 * restore them, running each command by class name and answering its Confirmation form from the
 * WinForms idle loop. A fixture of eight grids and two dimensions is built, texts are shifted one
 * foot, and the restore is checked against the saved positions and against the counts in the
 * printed report. Other cases remove a reference, move saved data onto a dimension with more
 * segments, cancel the save, and call DimInfo's segment check directly.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DimentionLine.Tests
{
    public class AnnotationParamsTests
    {
        /// <summary>Six grids running north 1000 mm apart under one dimension, two running east under another.</summary>
        static Grid[] Dimensioned(Model model)
        {
            Grid[] grids = null;
            model.Build(() =>
            {
                grids = Enumerable.Range(0, 6).Select(i => Grid.Create(model.Doc, Model.Line(i * 1000, 0, i * 1000, 9000)))
                    .Concat(new[] { Grid.Create(model.Doc, Model.Line(0, 0, 9000, 0)), Grid.Create(model.Doc, Model.Line(0, 3000, 9000, 3000)) })
                    .ToArray();
                // Both dimension lines are unbound: the first runs along X at y = 2 ft across the
                // six north grids, the second along Y at x = 2 ft across the two east grids.
                Dimension(model, new XYZ(0, 2, 0), XYZ.BasisX, grids.Take(6).ToArray());
                Dimension(model, new XYZ(2, 0, 0), XYZ.BasisY, grids[6], grids[7]);
            });
            return grids;
        }

        static Dimension Dimension(Model model, XYZ origin, XYZ direction, params Grid[] grids)
        {
            ReferenceArray refs = new ReferenceArray();
            foreach (Grid grid in grids) refs.Append(new Reference(grid));
            return model.Doc.Create.NewDimension(model.Plan, Line.CreateUnbound(origin, direction), refs);
        }

        /// <summary>
        /// A dimension is read segment by segment; when it has no segments, its own text position
        /// is taken as its only text.
        /// </summary>
        static XYZ[] Texts(Dimension dim) =>
            dim.Segments.Size > 0 ? dim.Segments.Select(s => s.TextPosition).ToArray() : new[] { dim.TextPosition };

        /// <summary>
        /// One transaction shifts every text one foot along Y, so a restore has something to undo.
        /// </summary>
        static void MoveTexts(Model model) => model.Build(() =>
        {
            foreach (Dimension dim in model.Dimensions())
            {
                if (dim.Segments.Size == 0) dim.TextPosition = dim.TextPosition + XYZ.BasisY;
                foreach (DimensionSegment segment in dim.Segments) segment.TextPosition = segment.TextPosition + XYZ.BasisY;
            }
        });

        /// <summary>Runs the command from its class name and answers its dialog by a click; gives what it printed.</summary>
        static string RunConfirmed(Model model, string className, bool confirm, Result expected)
        {
            EventHandler answer = null;
            // Each idle tick looks for a visible Confirmation; once found, the handler removes
            // itself before clicking, so the click is made only once.
            answer = (s, e) =>
            {
                Confirmation dialog = Application.OpenForms.OfType<Confirmation>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                Application.Idle -= answer;
                (confirm ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
            };
            Application.Idle += answer;
            // Console output is captured because the stubbed TaskDialog prints there; the finally
            // block restores the console and drops the handler even if no form appeared or the
            // assertion failed.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(expected, model.Run(className));
                return output.ToString();
            }
            finally
            {
                Console.SetOut(console);
                Application.Idle -= answer;
            }
        }

        static void AssertAt(XYZ[] expected, XYZ[] actual) =>
            Assert.True(expected.Length == actual.Length && expected.Zip(actual, (e, a) => e.IsAlmostEqualTo(a)).All(x => x),
                string.Join(" ", actual.Select(p => p.ToString())));

        [Fact]
        public void SavedTextPositionsAreRestoredAndReported()
        {
            Model model = new Model();
            Grid[] grids = Dimensioned(model);
            XYZ[][] saved = model.Dimensions().Select(Texts).ToArray();

            // Save, shift every text, then restore: the restored texts must equal those read
            // before saving, with no dimension reported as changed.
            RunConfirmed(model, "SaveAnnotationParams", true, Result.Succeeded);
            MoveTexts(model);
            string report = RunConfirmed(model, "SetAnnotationsParameters", true, Result.Succeeded);

            AssertAt(saved[0], Texts(model.Dimensions()[0]));
            AssertAt(saved[1], Texts(model.Dimensions()[1]));
            Assert.Contains("Найдено 2 размеров\nДанные для восстановления найдены для 2 размеров\nУ 0 изменилось", report);

            // The long dimension loses its first reference; a dimension made after saving has no saved data.
            model.Build(() =>
            {
                model.Doc.Delete(grids[0].Id);
                Dimension(model, new XYZ(0, 5, 0), XYZ.BasisX, grids[1], grids[2]);
            });
            MoveTexts(model);
            report = RunConfirmed(model, "SetAnnotationsParameters", true, Result.Succeeded);

            // With grid 0 gone the long dimension has four segments, matching the saved texts
            // after the first; the new dimension is found but has no data, and the long one counts
            // as changed.
            AssertAt(saved[0].Skip(1).ToArray(), Texts(model.Dimensions()[0]));
            Assert.Contains("Найдено 3 размеров\nДанные для восстановления найдены для 2 размеров\nУ 1 изменилось", report);
        }

        [Fact]
        public void RestoreOnDimensionWithMoreSegmentsThanSavedReportsTheChange()
        {
            Model model = new Model();
            Grid[] grids = Dimensioned(model);
            Dimension single = model.Dimensions()[1];
            XYZ saved = single.TextPosition;
            RunConfirmed(model, "SaveAnnotationParams", true, Result.Succeeded);

            // A witness line to a third grid is added: the data saved for two references stands on a dimension of three.
            model.Build(() =>
            {
                Grid third = Grid.Create(model.Doc, Model.Line(0, 6000, 9000, 6000));
                // The new three-grid dimension receives a copy of the entity saved for the
                // two-grid one, which held a single text position.
                Dimension(model, new XYZ(2, 0, 0), XYZ.BasisY, grids[6], grids[7], third).SetEntity(single.GetEntity(SchemaCreator.FindOrCreateSchema(model.Doc)));
                model.Doc.Delete(single.Id);
            });
            MoveTexts(model);
            XYZ[] moved = Texts(model.Dimensions()[1]);
            string report = RunConfirmed(model, "SetAnnotationsParameters", true, Result.Succeeded);

            // The first segment takes the single saved position; the second keeps where MoveTexts
            // put it.
            AssertAt(new[] { saved, moved[1] }, Texts(model.Dimensions()[1]));
            Assert.Contains("Найдено 2 размеров\nДанные для восстановления найдены для 2 размеров\nУ 1 изменилось", report);
        }

        [Fact]
        public void CancelledSaveWritesNothing()
        {
            Model model = new Model();
            Dimensioned(model);

            RunConfirmed(model, "SaveAnnotationParams", false, Result.Cancelled);

            Schema schema = SchemaCreator.FindOrCreateSchema(model.Doc);
            Assert.All(model.Dimensions(), d => Assert.Null(d.GetEntity(schema)));
        }

        /// <summary>
        /// Segment i runs from grid i to grid i+1. Losing grid 0 drops segment 0; losing grid 2
        /// merges segments 1 and 2 and keeps segment 1's text. In both rows the text of the segment
        /// that started at the lost grid is gone.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { 1, 2, 3, 4 })]
        [InlineData(2, new[] { 0, 1, 3, 4 })]
        public void CheckSegmentsMergesOverLostReference(int lostGrid, int[] keptTexts)
        {
            Model model = new Model();
            Grid[] grids = Dimensioned(model);
            MoveTexts(model);
            Dimension dim = model.Dimensions()[0];
            // The stored copy is taken before the deletion, so it still holds five text locations.
            DimInfoInSchema stored = new DimInfoInSchema(new DimInfo(dim), model.Doc);
            model.Build(() => model.Doc.Delete(grids[lostGrid].Id));

            DimInfo restored = new DimInfo(stored, model.Doc);
            Assert.False(restored.checkSegments(dim));

            AssertAt(keptTexts.Select(i => stored.textLocations[i]).ToArray(), restored.segments.Select(s => s.textLocation).ToArray());
            // Each restored segment ends at the dimension's next reference, so the end references
            // are all of its references but the first.
            Assert.Equal(dim.References.Skip(1).Select(r => r.ConvertToStableRepresentation(model.Doc)),
                restored.segments.Select(s => s.endRef.ConvertToStableRepresentation(model.Doc)));
        }
    }
}
