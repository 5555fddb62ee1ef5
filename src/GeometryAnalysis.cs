/*
 * Builds simple solids from geometry: a box-shaped solid covering an element's bounding box, made
 * by extruding a closed rectangular curve loop upward.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;
using System.Linq;

namespace DimentionLine
{
    internal class GeometryAnalysis
    {
        /// <summary>
        /// Takes the rectangle at the bounding box's lowest Z and extrudes it along +Z by the box
        /// height. For min (0,0,0) and max (2,3,4), the profile runs
        /// (0,0,0),(2,0,0),(2,3,0),(0,3,0) and the extrusion is 4 high. The element must be a
        /// FamilyInstance for the cast below.
        /// </summary>
        public static Solid SolidFromBoundingBox(Element element, double offset)
        {
            XYZ mi = element.get_BoundingBox(null).Min;
            XYZ ma = element.get_BoundingBox(null).Max;
            var dir = (element as FamilyInstance).FacingOrientation;
            List<XYZ> points = new List<XYZ>();
            // From here offset is zero, so the profile and height equal the bounding box extents
            // whatever value was passed in.
            offset = 0;
            points.Add(new XYZ(mi.X - offset, mi.Y - offset, mi.Z - offset));
            points.Add(new XYZ(ma.X + offset, mi.Y - offset, mi.Z - offset));
            points.Add(new XYZ(ma.X + offset, ma.Y + offset, mi.Z - offset));
            points.Add(new XYZ(mi.X - offset, ma.Y + offset, mi.Z - offset));

            double h = ma.Z - mi.Z;

            var profile = new List<CurveLoop>();
            profile.Add(CreateCurveLoop(points));
            return GeometryCreationUtilities.CreateExtrusionGeometry(profile, XYZ.BasisZ, h + offset);
        }

        /// <summary>
        /// Create simple curve loop from pts
        /// </summary>
        /// <param name="pts">Vertex</param>
        /// <returns>Curveloop</returns>
        public static CurveLoop CreateCurveLoop(List<XYZ> pts)
        {
            int totalCount = pts.Count;
            CurveLoop curveLoop = new CurveLoop();
            // Joins each point to the next and then the last point back to the first, so n points
            // give n lines. Consecutive points must be far enough apart for Line.CreateBound.
            for (int i = 1; i < totalCount; i++)
            {
                curveLoop.Append(Line.CreateBound(pts[i - 1], pts[i]));
            }
            curveLoop.Append(Line.CreateBound(pts[totalCount - 1], pts[0]));
            return curveLoop;
        }
    }
}
