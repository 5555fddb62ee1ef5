/*
 * Prepares a dedicated 3D view in which only the non-curtain walls visible on a given plan are
 * temporarily isolated. setDimentionLinePluginView3D is the entry point. It reuses the view named
 * by DLviewName or creates an isometric one, regenerates the document, and then applies the
 * isolation. The view and the isolated wall ids live in static fields, so every caller shares them
 * and they reflect only the most recent call. Creating and naming the view changes the document,
 * so the caller needs an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace DimentionLine
{
    internal class DLView3d
    {
        /// <summary>
        /// Set by FindOrCreateDLview. It stays null when the document has no 3D view family type,
        /// and setup then returns false.
        /// </summary>
        public static View3D DLview;
        /// <summary>
        /// This name is used both to find the existing view and to name a newly created one, so a
        /// view under any other name is not reused and another one is created.
        /// </summary>
        public static string DLviewName = "DimentionLinePluginView3D";
        /// <summary>
        /// Ids of the walls isolated by the last call to setDLviewSettings. It is null until the
        /// first successful setup.
        /// </summary>
        public static List<ElementId> elementIds;

        /// <summary>
        /// Returns false only when no 3D view could be found or created. Otherwise the isolation is
        /// applied and true is returned.
        /// </summary>
        public static bool setDimentionLinePluginView3D(Document doc, ViewPlan vPlan, BuiltInCategory category)
        {
            DLview = FindOrCreateDLview(doc);
            doc.Regenerate();
            if (DLview == null) return false;
            setDLviewSettings(vPlan, category);
            return true;
        }

        /// <summary>
        /// Ищем либо создаем трехмерный вид для мониторинга изменений элементов
        /// </summary>
        static View3D FindOrCreateDLview(Document Doc)
        {
            // A reused view has its earlier temporary isolation and any section box cleared, so
            // the later isolation starts from an unrestricted view.
            View3D vw = GetDLview(Doc);
            if (vw != null)
            {
                DLview = vw;
                if (DLview.IsTemporaryHideIsolateActive())
                {
                    DLview.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                }
                if (DLview.IsSectionBoxActive)
                {
                    DLview.IsSectionBoxActive = false;
                }

                return vw;
            }
            // No view by that name exists, so the first 3D view family type in the document is
            // taken. If there is none, null is returned and nothing is created.
            FilteredElementCollector filTypes = new FilteredElementCollector(Doc);
            ElementClassFilter filter = new ElementClassFilter(typeof(ViewFamilyType));

            filTypes.WhereElementIsElementType().WherePasses(filter);
            ViewFamilyType viewFamType = null;

            foreach (Element e in filTypes)
            {
                var vft = e as ViewFamilyType;

                if (vft != null && vft.ViewFamily == ViewFamily.ThreeDimensional)
                {
                    viewFamType = vft;
                    break;
                }
            }
            if (viewFamType != null)
            {
                vw = View3D.CreateIsometric(Doc, viewFamType.Id);
                vw.DetailLevel = ViewDetailLevel.Fine;
                vw.DisplayStyle = DisplayStyle.Realistic;
                // Naming the view lets GetDLview find and reuse it on later calls instead of
                // creating another.
                vw.Name = DLviewName;
                DLview = vw;
                return vw;
            }
            return null;
        }
        /// <summary>
        /// Linear search over all 3D view instances that returns the first one whose name matches
        /// DLviewName exactly, or null.
        /// </summary>
        static View3D GetDLview(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> DLviews = collector.WhereElementIsNotElementType().OfClass(typeof(View3D)).ToElements();
            foreach (var item in DLviews)
            {
                if (item.Name == DLviewName) return item as View3D;
            }
            return null;
        }
        /// <summary>
        /// Does nothing when DLview is null or is no longer a valid object.
        /// </summary>
        static void setDLviewSettings(ViewPlan vPlan, BuiltInCategory category)
        {
            if (DLview != null)
            {
                if (DLview.IsValidObject)
                {
                    Document doc = vPlan.Document;
                    // The view-scoped collector yields only elements visible in vPlan, so walls
                    // not shown on the plan are not isolated.
                    FilteredElementCollector filterC = new FilteredElementCollector(doc, vPlan.Id);
                    ElementCategoryFilter filterElementCat = new ElementCategoryFilter(category);
                    filterC.WherePasses(filterElementCat);

                    // Turning the crop box off keeps the isolated walls from being clipped by the
                    // view's extents.
                    if (DLview.CropBoxActive) DLview.CropBoxActive = false;

                    if (DLview.IsTemporaryHideIsolateActive())
                    {
                        DLview.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                    }

                    List<ElementId> ids = new List<ElementId>();

                    // Only walls are collected, and curtain walls are skipped. For any other
                    // category, ids stays empty and an empty list is passed to the isolation call.
                    if (category == BuiltInCategory.OST_Walls)
                    {
                        foreach (Element item in filterC)
                        {
                            var newWall = item as Wall;
                            if (newWall != null && newWall.IsValidObject && newWall.WallType.Kind != WallKind.Curtain) ids.Add(newWall.Id);
                        }
                    }

                    DLview.IsolateElementsTemporary(ids);
                    elementIds = ids;

                }
            }
        }
    }
}
