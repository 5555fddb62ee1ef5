/*
 * Lets the user place instances of the detail family named by lineFamilyName and lineFSName on a
 * plan, then reads back every such instance in that plan as a bound line. The constructor resolves
 * the plan's top clip elevation and the family symbol. PromptForDrawingLines then runs the
 * placement prompt and collects the results once the user cancels it. checkFamilySymbol can be
 * called beforehand to confirm the family is loaded.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using System;

namespace DimentionLine
{
    class LinesCreator
    {
        // Категория и название семейства и типоразмера
        static BuiltInCategory lineFamilyCategory = BuiltInCategory.OST_DetailComponents;
        /// <summary>
        /// Both the symbol name and the family name must match for a symbol to be selected.
        /// </summary>
        public static string lineFSName = "DimLine";
        public static string lineFamilyName = "DimLine";

        UIDocument uiDoc;
        FamilySymbol lineFS;
        ViewPlan vPlan;
        Document doc;
        /// <summary>
        /// Absolute height of the plan's top clip plane: the elevation of its level plus the
        /// plane's offset. For example, a level at 10 with an offset of 4 gives 14.
        /// </summary>
        double elevation;

        public LinesCreator(ViewPlan viewPlan, UIDocument uidoc)
        {
            this.vPlan = viewPlan;
            this.uiDoc = uidoc;
            this.doc = uidoc.Document;
            this.elevation = (this.doc.GetElement(this.vPlan.GetViewRange().GetLevelId(PlanViewPlane.TopClipPlane)) as Level).Elevation + this.vPlan.GetViewRange().GetOffset(PlanViewPlane.TopClipPlane);
            // Null when no matching symbol exists; checkFamilySymbol reports this case in advance.
            this.lineFS = getTargetFamilySymbol(doc, lineFSName, lineFamilyName, lineFamilyCategory);
        }
        // Building the elements
        public List<Line> PromptForDrawingLines(out List<Element> lineInstances)
        {
            // Returns null, with an empty lineInstances, if the prompt ends without being
            // cancelled. On cancellation it returns a line for every instance of the symbol
            // visible in the plan, not only those just placed, and lineInstances holds the
            // matching elements in the same order.
            lineInstances = new List<Element>();
            // ищем размерные линии
            List<Line> lines = new List<Line>();
            try
            {
                // The prompt keeps placing instances until the user cancels, which Revit signals
                // by throwing OperationCanceledException. The lines are collected in that handler.
                uiDoc.PromptForFamilyInstancePlacement(lineFS);

            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc, vPlan.Id);
                ElementCategoryFilter filterCollectorCategory = new ElementCategoryFilter(lineFamilyCategory);
                collector.WherePasses(filterCollectorCategory).WhereElementIsNotElementType();
                List<Element> instances = new List<Element>(collector.Where(e => e.GetTypeId() == lineFS.Id));
                foreach (Element inst in instances)
                {
                    // Instances are treated as line-based, so their location is a LocationCurve,
                    // and its end points are rebuilt into a bound Line.
                    Curve curve = (inst.Location as LocationCurve).Curve;
                    lines.Add(Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1)));
                    lineInstances.Add(inst);
                }
                return lines;
            }
            return null;

        }
        /// <summary>
        /// Return targeted family symbol in doc
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="symbolName">Name of symbol</param>
        /// <param name="familyName">Name of family</param>
        /// <param name="category">BuiltInCategory</param>
        static FamilySymbol getTargetFamilySymbol(Document doc, string symbolName, string familyName, BuiltInCategory category)
        {
            ElementCategoryFilter filterCategory = new ElementCategoryFilter(category);

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(FamilySymbol));
            collector.WherePasses(filterCategory);
            FamilySymbol sym = null;
            // Scans every symbol in the category. If several match, the last one enumerated wins,
            // and null is returned when none match.
            foreach (FamilySymbol s in collector.ToElements())
            {
                if (s.Name == symbolName && s.FamilyName == familyName)
                {
                    sym = s;
                }
            }
            return sym;

        }
        /// <summary>
        /// Проверялет имеется ли семейство в документе
        /// </summary>
        /// <returns>true-существует</returns>
        public static bool checkFamilySymbol(Document doc)
        {
            FamilySymbol fs = getTargetFamilySymbol(doc, LinesCreator.lineFSName, LinesCreator.lineFamilyName, LinesCreator.lineFamilyCategory);
            if (fs != null) return true;
            else return false;
        }
    }
}
