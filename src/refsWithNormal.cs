/*
 * Casts a ray along a curve through chosen elements in a 3D view and collects the face references
 * it hits within the curve's length. The hits are grouped by face normal, with opposite normals
 * counted as the same direction, and the largest group is returned as a ReferenceArray.
 * refsWithNormal holds one such group, and its first reference fixes the group's normal.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace DimentionLine
{
    class refsWithNormal
    {
        XYZ normal;
        List<Reference> refs;
        
        public refsWithNormal(Reference r, Document doc)
        {
            if (r.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_SURFACE)
            {
                Face geomFace = doc.GetElement(r).GetGeometryObjectFromReference(r) as Face;
                normal = geomFace.ComputeNormal(new UV(0.5, 0.5));
                refs = new List<Reference>();
                refs.Add(r);
            }
        }
        public bool addRef(Reference r,Document doc)
        {
            if (r.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_SURFACE)
            {
                Face geomFace = doc.GetElement(r).GetGeometryObjectFromReference(r) as Face;
                XYZ normalWithCheck = geomFace.ComputeNormal(new UV(0.5, 0.5));
                // Opposite normals are accepted, so both sides of one wall fall into one group:
                // (1,0,0) and (-1,0,0) join, while (0,1,0) does not.
                if (normalWithCheck.IsAlmostEqualTo(normal)||normalWithCheck.IsAlmostEqualTo(normal.Negate()))
                {
                    refs.Add(r);
                    return true;
                }
            }
            return false;
        }
        public int count()
        {
            return refs.Count;
        }
        public List<Reference> getRefs()
        {
            return refs;
        }
    }
    class WallsIntersector
    {
        public static ReferenceArray GetSurfacesReferences(View3D view, Curve curve, List<ElementId> elementsIds)
        {

            ReferenceIntersector ri = new ReferenceIntersector(elementsIds, FindReferenceTarget.Face, view);
            XYZ p0 = curve.GetEndPoint(0);
            // Only the endpoints are used, so the ray follows the straight line from start to end,
            // and Find searches only forward from p0.
            XYZ direction = (curve.GetEndPoint(1) - p0).Normalize();
            IList<ReferenceWithContext> allIntersections = ri.Find(p0, direction);

            List<ReferenceWithContext> intersections = new List<ReferenceWithContext>();

            foreach (ReferenceWithContext rwc in allIntersections)
            {
                // Hits at exactly the same distance from p0 are kept once, and the first one wins.
                if (!intersections.Exists(r => r.Proximity == rwc.Proximity))
                    intersections.Add(rwc);
            }

            // Proximity is the distance from p0, so only hits up to the curve's end remain: for a
            // curve of length 10, hits at 2, 2.5 and 12 keep the first two.
            List<Reference> references = new List<Reference>(intersections.Where(r => r.Proximity <= curve.Length).Select(r => r.GetReference()));

            Document doc = view.Document;

            List<refsWithNormal> rwns = new List<refsWithNormal>();
            
            foreach (Reference r in references)
            {
                bool added = false;
                foreach (refsWithNormal rwn_ in rwns)
                {
                    added = rwn_.addRef(r, doc);
                    if (added) break;
                }
                if (!added) rwns.Add(new refsWithNormal(r, doc));
            }

            refsWithNormal maxRef = rwns.FirstOrDefault(); 
            foreach (refsWithNormal rwn_ in rwns)
            {
                // Strict > keeps the earlier group on a tie; with no references maxRef is null and
                // this loop does not run, so the check below returns an empty array.
                if (rwn_.count() > maxRef.count()) maxRef = rwn_;
            }

            ReferenceArray rfarr = new ReferenceArray();
            if (maxRef != null && maxRef.count() > 0)
            {
                foreach (Reference r_ in maxRef.getRefs()) rfarr.Append(r_);
            }
            return rfarr;
        }
    }
}
