/*
 * Models a dimension as an ordered list of segments, each lying between two references and
 * carrying a text position, and converts it to and from a flat form for extensible storage.
 * DimInfo is built either from a live Dimension or from stored data parsed back in a document,
 * while DimInfoInSchema holds the flat form of reference strings, text points and line.
 * checkSegments reconciles stored segments with a dimension after references may have become
 * unreadable. It merges across lost references and adopts the live segment list when the segment
 * count has changed. The SortPointsAlongLine overloads order points, references or segments along
 * a line and drop adjacent duplicates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DimentionLine
{
    /// <summary>
    /// Flat storage form in which n segments become n+1 reference strings and n text points.
    /// </summary>
    internal class DimInfoInSchema
    {
        public IList<string> refsList;
        public IList<XYZ> textLocations;
        public XYZ lineOrigin;
        public XYZ lineDirection;

        /// <summary>
        /// With refs A,B,C,D for segments (A,B),(B,C),(C,D), refsList becomes [A,B,C,D] and
        /// textLocations [t0,t1,t2]. Each segment contributes its start, and the last segment's end
        /// is appended. With no segments, all fields stay null.
        /// </summary>
        public DimInfoInSchema(DimInfo dInfo, Document doc)
        {
            if (dInfo.segments.Count > 0)
            {
                refsList = new List<string>();
                textLocations = new List<XYZ>();
                foreach (DimSegmentInfo segmentInfo in dInfo.segments)
                {
                    refsList.Add(segmentInfo.startRef.ConvertToStableRepresentation(doc));
                    textLocations.Add(segmentInfo.textLocation);
                }
                refsList.Add(dInfo.segments.Last().endRef.ConvertToStableRepresentation(doc));

                lineOrigin = dInfo.line.Origin;
                lineDirection = dInfo.line.Direction;

            }
        }
        /// <summary>
        /// Reads the fields written by SaveAnnotationParams, using the same millimetre unit for
        /// lengths. When GetEntity gives null, the fields stay null.
        /// </summary>
        public DimInfoInSchema(Dimension dim, Schema schema)
        {
            Entity entity = dim.GetEntity(schema);
            if (entity != null)
            {
                lineOrigin = entity.Get<XYZ>("LineOrigin", DisplayUnitType.DUT_MILLIMETERS);
                lineDirection = entity.Get<XYZ>("LineDirection", DisplayUnitType.DUT_MILLIMETERS);
                refsList = entity.Get<IList<string>>("RefsArray");
                textLocations = entity.Get<IList<XYZ>>("TextPointsArray", DisplayUnitType.DUT_MILLIMETERS);
            }
        }
    }
    /// <summary>
    /// that class contains info about dimension segment
    /// </summary>
    internal class DimSegmentInfo
    {
        /// <summary>
        /// Either reference may be null when a stored string could not be parsed, and checkSegments
        /// relies on that to merge segments.
        /// </summary>
        public Reference startRef;
        public Reference endRef;
        public XYZ textLocation;
        public DimSegmentInfo(Reference startReference, Reference endReference, XYZ textLocationPoint)
        {
            startRef = startReference;
            endRef = endReference;
            textLocation = textLocationPoint;
        }
    }
    /// <summary>
    /// That class contains info about dimension
    /// </summary>
    internal class DimInfo
    {
        public List<DimSegmentInfo> segments;
        public Line line;

        /// <summary>
        /// Pairs each stored reference string with the next, so refs [A,B,C,D] give three segments
        /// (A,B),(B,C),(C,D) with text points t0 to t2. A string that fails to parse in doc becomes
        /// null instead of dropping the segment, so positions stay aligned. textLocations needs at
        /// least refsList.Count - 1 entries.
        /// </summary>
        public DimInfo(DimInfoInSchema dInf, Document doc)
        {
            segments = new List<DimSegmentInfo>();
            // The stored origin and direction are rebuilt as an unbound line.
            line = Line.CreateUnbound(dInf.lineOrigin, dInf.lineDirection);

            for (int i = 0; i < dInf.refsList.Count - 1; i++)
            {
                Reference startR;
                Reference endR;

                try
                {
                    startR = Reference.ParseFromStableRepresentation(doc, dInf.refsList[i]);
                }
                catch
                {
                    startR = null;
                }
                try
                {
                    endR = Reference.ParseFromStableRepresentation(doc, dInf.refsList[i + 1]);
                }
                catch
                {
                    endR = null;
                }
                segments.Add(new DimSegmentInfo(startR, endR, dInf.textLocations[i]));
            }


        }
        /// <summary>
        /// Reads a live dimension, taking references in the dimension's own order. A multi-segment
        /// dimension supplies one text position per segment, and a single-segment one supplies its
        /// overall TextPosition. The loop stops at whichever list runs out first, so 4 references
        /// and 3 text points give 3 segments, and 2 references with 1 text point give 1.
        /// </summary>
        public DimInfo(Dimension dimension)
        {
            line = dimension.Curve as Line;
            List<XYZ> pointsList = new List<XYZ>();
            List<Reference> refsList = new List<Reference>();
            foreach (Reference r in dimension.References)
            {
                refsList.Add(r);
            }
            segments = new List<DimSegmentInfo>();
            if (dimension.Segments != null && dimension.Segments.Size > 1)
            {
                foreach (DimensionSegment ds in dimension.Segments) pointsList.Add(ds.TextPosition);
            }
            else
            {
                pointsList.Add(dimension.TextPosition);
            }
            for (int i = 0; i < refsList.Count - 1 && i < pointsList.Count; i++)
            {
                segments.Add(new DimSegmentInfo(refsList[i], refsList[i + 1], pointsList[i]));
            }
        }
        /// <summary>
        /// Rebuilds segments after some references may have become null, joining each surviving
        /// reference to the next surviving one. Take refs A,B,C,D with B lost, so the stored
        /// segments are (A,null),(null,C),(C,D). A opens a segment with t0, C closes it as
        /// (A,C,t0), C then opens another with t2, and D closes it, giving (A,C),(C,D). Returns
        /// false only when newDim's live segment count differs from the stored count, and in that
        /// case the live segments replace the merged ones.
        /// </summary>
        public bool checkSegments(Dimension newDim)
        {
            bool result = true;
            List<DimSegmentInfo> segmentsNew = new List<DimSegmentInfo>();

            // The open segment waiting for its end, which has a start reference and text position
            // but no end yet.
            DimSegmentInfo newSegm = null;

            for (int i = 0; i < segments.Count; i++)
            {
                if (segments[i].startRef != null)
                {
                    if (newSegm == null)
                    {
                        newSegm = new DimSegmentInfo(segments[i].startRef, null, segments[i].textLocation);
                    }
                    else
                    {
                        // Parsed references are new objects, so they are compared by stable representation.
                        if (newSegm.startRef.ConvertToStableRepresentation(newDim.Document) != segments[i].startRef.ConvertToStableRepresentation(newDim.Document))
                        {
                            newSegm.endRef = segments[i].startRef;
                            segmentsNew.Add(newSegm);
                            newSegm = null;
                        }
                    }
                }
                if (segments[i].endRef != null)
                {
                    if (newSegm == null)
                    {
                        // An end reference opens a new segment using the next segment's text. On
                        // the last segment nothing could close it, so none is opened.
                        if (i != segments.Count - 1)
                            newSegm = new DimSegmentInfo(segments[i].endRef, null, segments[i + 1].textLocation);
                    }
                    else
                    {
                        // A reference equal to the open segment's start does not close it, so a
                        // reference shared by adjacent segments never becomes a zero-length
                        // segment.
                        if (newSegm.startRef.ConvertToStableRepresentation(newDim.Document) != segments[i].endRef.ConvertToStableRepresentation(newDim.Document))
                        {
                            newSegm.endRef = segments[i].endRef;
                            segmentsNew.Add(newSegm);
                            newSegm = null;
                        }
                    }
                }

            }

            if (newDim != null && segments.Count > 0)
            {
                DimInfo dNew = new DimInfo(newDim);
                List<DimSegmentInfo> liveSegments = dNew.segments;
                // When the counts match, the merged list is kept and result stays true. Otherwise
                // each live segment takes the text position of the merged segment with the same
                // start and end, and keeps its own text position when there is no match.
                if (liveSegments.Count != segments.Count)
                {
                    result = false;
                    foreach (var liveSegment in liveSegments)
                    {
                        DimSegmentInfo found = null;
                        foreach (var mergedSegment in segmentsNew)
                        {
                            if (mergedSegment.startRef.ConvertToStableRepresentation(newDim.Document) == liveSegment.startRef.ConvertToStableRepresentation(newDim.Document)
                                && mergedSegment.endRef.ConvertToStableRepresentation(newDim.Document) == liveSegment.endRef.ConvertToStableRepresentation(newDim.Document))
                            {
                                found = mergedSegment;
                                break;
                            }
                        }
                        if (found != null)
                        {
                            liveSegment.textLocation = found.textLocation;
                        }

                    }
                    segmentsNew = liveSegments;
                }

            }

            segments = segmentsNew;
            return result;
        }
        /// <summary>
        ///Порядок точек соответствующий направлению линии размера
        /// </summary>
        public static List<XYZ> SortPointsAlongLine(List<XYZ> points, Line line)
        {
            // Points are ordered by their signed distance along the line's direction, so points
            // behind the origin come first.
            XYZ PointOfLineOrigin = line.Origin - line.Direction;

            // The list is the caller's own list, not a copy, so the input is sorted in place and
            // then returned.
            List<XYZ> list = points;

            // sort CurvePoints by signed distance from PointOfLineOrigin along the line
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list.Count - 1 - i; j++)
                {
                    // Measuring from one direction length behind the origin shifts every dot
                    // product by the same amount, so the order is the same as when measuring from
                    // the origin itself.
                    XYZ firstPoint = line.Project(list[j]).XYZPoint - PointOfLineOrigin;
                    XYZ secondPoint = line.Project(list[j + 1]).XYZPoint - PointOfLineOrigin;

                    if (secondPoint.DotProduct(line.Direction) < firstPoint.DotProduct(line.Direction))
                    {
                        XYZ tmp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = tmp;
                    }
                }
            }
            // Only neighbours after sorting are compared, and they are compared as points. For
            // origin (0,0,0) and direction (1,0,0), points (3,1,0),(-1,0,0),(3,1,0) sort to
            // (-1,0,0),(3,1,0),(3,1,0), and one (3,1,0) is removed. (3,1,0) and (3,-1,0) would
            // both remain despite their equal projection.
            for (int i = list.Count - 1; i > 0; i--)
            {
                if (list[i].IsAlmostEqualTo(list[i - 1])) list.RemoveAt(i);
            }
            return list;
        }
        /// <summary>
        /// Applies the same ordering and duplicate removal to references, keyed by their
        /// GlobalPoint, and also reorders the input list in place.
        /// </summary>
        public static List<Reference> SortPointsAlongLine(List<Reference> refs, Line line)
        {
            XYZ PointOfLineOrigin = line.Origin - line.Direction;

            List<Reference> list = refs;

            // sort CurvePoints by signed distance from PointOfLineOrigin along the line
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list.Count - 1 - i; j++)
                {
                    XYZ firstPoint = line.Project(list[j].GlobalPoint).XYZPoint - PointOfLineOrigin;
                    XYZ secondPoint = line.Project(list[j + 1].GlobalPoint).XYZPoint - PointOfLineOrigin;

                    if (secondPoint.DotProduct(line.Direction) < firstPoint.DotProduct(line.Direction))
                    {
                        Reference tmp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = tmp;
                    }
                }
            }
            for (int i = list.Count - 1; i > 0; i--)
            {
                if (list[i].GlobalPoint.IsAlmostEqualTo(list[i - 1].GlobalPoint)) list.RemoveAt(i);
            }
            return list;
        }
        /// <summary>
        /// Does the same for dimension segments, keyed by each segment's Origin.
        /// </summary>
        public static List<DimensionSegment> SortPointsAlongLine(List<DimensionSegment> points, Line line)
        {
            XYZ PointOfLineOrigin = line.Origin - line.Direction;

            List<DimensionSegment> list = points;

            // sort CurvePoints by signed distance from PointOfLineOrigin along the line
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list.Count - 1 - i; j++)
                {
                    XYZ firstPoint = line.Project(list[j].Origin).XYZPoint - PointOfLineOrigin;
                    XYZ secondPoint = line.Project(list[j + 1].Origin).XYZPoint - PointOfLineOrigin;

                    if (secondPoint.DotProduct(line.Direction) < firstPoint.DotProduct(line.Direction))
                    {
                        DimensionSegment tmp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = tmp;
                    }
                }
            }
            for (int i = list.Count - 1; i > 0; i--)
            {
                if (list[i].Origin.IsAlmostEqualTo(list[i - 1].Origin)) list.RemoveAt(i);
            }
            return list;
        }


    }
}
