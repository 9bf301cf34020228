/*
 * Turns a picked polyline's segments into straight horizontal strips, using zoom windows,
 * on-screen selections and commands run against the drawing. ProcessSelectedEntity picks a
 * polyline (converting a 2D polyline first) and hands it to TrimOffsets, which builds growing
 * outward offset rings and runs a command along every ring edge. DrawOffsetSegment cuts the part
 * between two points, hides the source while DrawPolylineSegments draws one strip per segment,
 * then adds a wide line as long as the part. DrawSegmentStrip copies what lies within dy of a
 * segment, rotated, to a row 3*dy below the strip's spot and moves it up into place. Each window
 * or polygon selection is preceded by a ZoomWindow, because selection depends on the current view.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;

namespace OffsetDrafting
{
    class OffsetDrawer
    {

        /// <summary>
        /// Set only through ExtendDistance; when nonzero, DrawPolylineSegments lengthens both path
        /// ends by it and starts the first strip that far left of the insertion point.
        /// </summary>
        private double extendDistance = 0;
        public OffsetDrawer()
        {

        }

        public void ProcessSelectedEntity()
        {
            Entity entity = Tools.GetXX.PickEntity(Protection.ProtectionGuard.DecodeBase64Text("CZDpYlAATABJAE4ARQA="), typeof(Polyline), typeof(Polyline2d));
            if (entity is Polyline) TrimOffsets(entity as Polyline, 6);
            if (entity is Polyline2d) TrimOffsets(PolylineTools.PolylineUtilities.ConvertToPolyline(entity.ObjectId), 6);

        }
        public double ExtendDistance
        {
            set
            {
                extendDistance = value;
            }
        }
        /// <summary>
        /// Zooms to the polyline's extents padded by 5, e.g. min (0,0) and max (100,50) give
        /// corners (-5,-5) and (105,55). It then processes rings at 0.8, 1.6, … up to
        /// 0.8*offsetCount from the polyline, and finally restores the earlier view.
        /// </summary>
        private void TrimOffsets(Polyline poly, int offsetCount)
        {
            Point3d min = poly.GeometricExtents.MinPoint;
            Point3d max = poly.GeometricExtents.MaxPoint;
            PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("WgBvAG8AbQA="), Protection.ProtectionGuard.DecodeBase64Text("VwA="),
                new Point3d(min.X - 5, min.Y - 5, 0), new Point3d(max.X + 5, max.Y + 5, 0) });
            for (int i = 1; i <= offsetCount; i++)
            {
                Polyline ring = null;
                try
                {
                    // The first offset curve is kept only if it encloses more area than the
                    // source. Otherwise it went inward and the opposite sign is used, so each ring
                    // grows outward whichever way the vertices run.
                    ring = poly.GetOffsetCurves(0.8 * i)[0] as Polyline;
                    if (ring.Area < poly.Area)
                    {
                        ring.Dispose();
                        ring = poly.GetOffsetCurves(-0.8 * i)[0] as Polyline;
                    }
                }
                catch
                {
                    // Any failure here, such as no offset curve or a non-Polyline result making
                    // ring null, restores the view and abandons the remaining rings.
                    PlotSettings.CommandRunner.ZoomPrevious();
                    return;
                }
                // Walks every edge, including the closing one: with 4 vertices, the edges are 0-1,
                // 1-2, 2-3 and 3-0.
                for (int icount = 0; icount < ring.NumberOfVertices; icount++)
                {
                    Point3d edgeStart = ring.GetPoint3dAt(icount);
                    Point3d edgeEnd;
                    if (icount == ring.NumberOfVertices - 1)
                    {
                        edgeEnd = ring.GetPoint3dAt(0);
                    }
                    else
                    {
                        edgeEnd = ring.GetPoint3dAt(icount + 1);
                    }
                    try
                    {
                        // The source polyline is passed as the object, then the two edge points,
                        // with empty strings ending the prompts. A failed command skips the rest
                        // of this ring's edges, but later rings still run.
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("VABSAEkATQA="),
                            poly.ObjectId, "", Protection.ProtectionGuard.DecodeBase64Text("RgA="),
                            edgeStart, edgeEnd, "", "" });
                    } 
                    catch
                    {
                        break;
                    }
                }
                // The ring is never added to the drawing, so it is released here.
                ring.Dispose();
            }
            PlotSettings.CommandRunner.ZoomPrevious();
        }
        public void DrawOffsetSegment(string name, Polyline poly, Point3d p1, Point3d p2, double dy, Point3d insert)
        {
            // i is the segment holding p1, and j is one past the segment holding p2. For example,
            // p1 on segment 1 and p2 on segment 3 give i=1, j=4, so vertices 2 and 3 are copied
            // between p1 and p2.
            int i = FindSegmentIndex(poly, p1);
            int j = FindSegmentIndex(poly, p2) + 1;
            // j is 0 when p2 is not found.
            if (i == -1 || j == 0 || i > j) return;
            Polyline part = new Polyline();
            int k = 0;
            part.AddVertexAt(k, new Point2d(p1.X, p1.Y), 0, 0, 0);
            for (int ii = i + 1; ii < j; ii++)
            {
                ++k;
                part.AddVertexAt(k, poly.GetPoint2dAt(ii), 0, 0, 0);
            }
            part.AddVertexAt(++k, new Point2d(p2.X, p2.Y), 0, 0, 0);
            // Measured before drawing, because DrawPolylineSegments may extend part in place. The
            // line below is therefore as long as the unextended part.
            double len = part.Length;
            // The source polyline is hidden only while the strips are drawn, and shown again even
            // when drawing them fails.
            CadTools.DrawingDatabase.SetEntityVisible(poly.ObjectId, false);
            try
            {
                DrawPolylineSegments(name, part, insert, dy);
            }
            finally
            {
                CadTools.DrawingDatabase.SetEntityVisible(poly.ObjectId, true);
            }
            Polyline line = new Polyline();
            line.Color = poly.Color;
            // Both ends get width 0.6*UnitFactor. The line runs from insert rightwards by len.
            line.AddVertexAt(0, new Point2d(insert.X, insert.Y), 0, 0.6 * LayerMapping.LayerMapper.UnitFactor, 0.6 * LayerMapping.LayerMapper.UnitFactor);
            line.AddVertexAt(1, new Point2d(insert.X + len, insert.Y), 0, 0.6 * LayerMapping.LayerMapper.UnitFactor, 0.6 * LayerMapping.LayerMapper.UnitFactor);
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(line);
            
            PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("ZAByAGEAdwBvAHIAZABlAHIA"),
                line.ObjectId, "", Protection.ProtectionGuard.DecodeBase64Text("YgA=") });
        }

        public void DrawPolylineSegments(string name, Polyline path, Point3d insp, double dy)
        {
            if (extendDistance != 0)
            {
                PolylineTools.PolylineUtilities utilities = new PolylineTools.PolylineUtilities();
                // Extend takes a curve parameter, and one segment spans one parameter unit.
                // Dividing by the end segment's length turns the distance into parameters, e.g. 5
                // over a 20-long segment gives -0.25 before the start, or EndParam + 0.25 past
                // the end.
                double dist = utilities.Distance(path.GetPoint3dAt(0), path.GetPoint3dAt(1));
                path.Extend(-extendDistance / dist);
                dist = utilities.Distance(path.GetPoint3dAt(path.NumberOfVertices - 2), path.EndPoint);
                path.Extend(path.EndParam + extendDistance / dist);
            }
            // The first strip starts extendDistance left of insp to hold the added start length,
            // so the original first vertex still maps to insp.X.
            Point3d start = new Point3d(insp.X - extendDistance, insp.Y, 0);
            for (int icount = 0; icount < path.NumberOfVertices - 1; icount++)
            {
                DrawSegmentStrip(name, path.GetPoint3dAt(icount), path.GetPoint3dAt(icount + 1), start, dy, path);
                // Each next strip starts at insp.X plus the distance to the segment's end vertex,
                // minus extendDistance. With extension 5 and a first segment of 20, extended to
                // 25, strips start at insp.X-5 and then insp.X+20.
                double getAtDist = path.GetDistAtPoint(path.GetPoint3dAt(icount + 1));
                start = new Point3d(insp.X + getAtDist - extendDistance, insp.Y, 0);
            }
        }
        private void DrawSegmentStrip(string name, Point3d c1, Point3d c2, Point3d insp, double dy, Polyline poly)
        {
            // A zero-length segment has no offset or bearing, so it makes no strip.
            if (c1 == c2) return;
            Point3d copyPoint;
            Line segment = new Line();
            Line offsetLine = new Line();
            Point3dCollection polygon = new Point3dCollection();
            segment.StartPoint = c1;
            segment.EndPoint = c2;
            offsetLine = segment.GetOffsetCurves(dy)[0] as Line;
            // The corners are taken as +dy start, +dy end, -dy end, -dy start, so the
            // quadrilateral is walked around without crossing itself.
            polygon.Add(offsetLine.StartPoint);
            polygon.Add(offsetLine.EndPoint);
            offsetLine = segment.GetOffsetCurves(-dy)[0] as Line;
            polygon.Add(offsetLine.EndPoint);
            polygon.Add(offsetLine.StartPoint);
            CornerTypes.CornerPair bounds = PolylineTools.PolylineUtilities.GetBoundingBox(polygon);

            PlotSettings.CommandRunner.ZoomWindow(bounds.Min, bounds.Max);
            Selection2.EntitySelector selector = new Selection2.EntitySelector();
            ObjectId[] ids = selector.SelectWindowPolygonObjectIds(polygon, null);
            PlotSettings.CommandRunner.ZoomPrevious();


            // Copies land 3*dy below insp, clear of the strip row. c1 is the base point there, and
            // the bearing from c1 to c2 is passed for the rotation.
            copyPoint = new Point3d(insp.X, insp.Y - (dy) * 3, insp.Z);
            CadTools.DrawingDatabase.CopyEntitiesRotated(ids, c1, copyPoint, PolylineTools.PolylineUtilities.GetBearing(c1, c2), poly.ObjectId);
            polygon.Clear();
            // The segment length, e.g. (0,0) to (3,4) gives 5. It sets the straight strip's width.
            double segmentLength = Math.Sqrt(Math.Pow(c2.X - c1.X, 2) + Math.Pow(c2.Y - c1.Y, 2));
            // This straight rectangle is where the copied segment now lies. With dy 2,
            // segmentLength 5 and copyPoint (0,-6), its corners are (0,-4), (5,-4), (5,-8) and
            // (0,-8).
            polygon.Add(new Point3d(copyPoint.X, copyPoint.Y + dy, copyPoint.Z));
            polygon.Add(new Point3d(copyPoint.X + segmentLength, copyPoint.Y + dy, copyPoint.Z));
            polygon.Add(new Point3d(copyPoint.X + segmentLength, copyPoint.Y - dy, copyPoint.Z));
            polygon.Add(new Point3d(copyPoint.X, copyPoint.Y - dy, copyPoint.Z));
            PlotSettings.CommandRunner.ZoomWindow(new Point3d(insp.X - 3, insp.Y - (dy) * 4 - 3, 0), new Point3d(insp.X + segmentLength + 3, insp.Y + (dy) + 3, 0));
            ids = selector.SelectCrossingPolygonObjectIds(polygon, null);
            // Moving from copyPoint to insp lifts the crossing selection by 3*dy into the strip
            // row.
            CadTools.DrawingDatabase.MoveEntities(ids, copyPoint, insp);
            
            TypedValue[] filterlist1 = new TypedValue[1] { new TypedValue((int)DxfCode.Start, Protection.ProtectionGuard.DecodeBase64Text("bQB0AGUAeAB0ACwAdABlAHgAdAAsAGkAbgBzAGUAcgB0AA==")) };
            SelectionFilter textFilter = new SelectionFilter(filterlist1);
            PlotSettings.CommandRunner.ZoomWindow(new Point3d(insp.X - 5, insp.Y - dy * 4 - 5, 0), new Point3d(insp.X + segmentLength + 5, insp.Y + dy + 5, 0));
            // A second pass picks up only entities matching the type filter, over a wider view.
            // ids is checked for null because nothing may match.
            ids = selector.SelectWindowPolygonObjectIds(polygon, textFilter);
            if (ids != null) CadTools.DrawingDatabase.MoveEntities(ids, copyPoint, insp);
            PlotSettings.CommandRunner.ZoomWindow(new Point3d(insp.X - 10, insp.Y - dy * 4 - 10, 0), new Point3d(insp.X + segmentLength + 10, insp.Y + dy + 10, 0));
            // This third selection over the same rectangle, after a zoom widened by 10, supplies
            // the entities for ClipSegment.
            ids = selector.SelectWindowPolygonObjectIds(polygon, null);
            Polyline frame = new Polyline();
            frame.AddVertexAt(0, new Point2d(copyPoint.X, copyPoint.Y + dy), 0, 0, 0);
            frame.AddVertexAt(1, new Point2d(copyPoint.X + segmentLength, copyPoint.Y + dy), 0, 0, 0);
            frame.AddVertexAt(2, new Point2d(copyPoint.X + segmentLength, copyPoint.Y - dy), 0, 0, 0);
            frame.AddVertexAt(3, new Point2d(copyPoint.X, copyPoint.Y - dy), 0, 0, 0);
            frame.Closed = true;
            // The frame is added at the copy row, matching the rectangle and the selected
            // entities.
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(frame);
            // name selects the follow-up: one value clips the leftovers into the frame, and
            // another trims around the frame and moves what remains up to insp. Any other name
            // leaves the frame and leftovers at the copy row.
            if (name == Protection.ProtectionGuard.DecodeBase64Text("WABDAGwAaQBwAA==")) ClipSegment(ids, copyPoint, frame, insp);
            if (name == Protection.ProtectionGuard.DecodeBase64Text("VAByAGkAbQA=")) { TrimOffsets(frame, 6); ids = selector.SelectWindowPolygonObjectIds(polygon, null); CadTools.DrawingDatabase.MoveEntities(ids, copyPoint, insp); }
        }
        private void ClipSegment(ObjectId[] ids, Point3d basePoint, Polyline frame, Point3d target)
        {

            // The selected entities are gathered into a block at basePoint. That block is inserted
            // there, clipped by the frame, and moved with the frame from basePoint to target.
            ObjectId blockId = CadTools.DrawingDatabase.CreateBlockFromEntities(ids, Protection.ProtectionGuard.DecodeBase64Text("KgBzAA=="), basePoint, true);
            Autodesk.AutoCAD.DatabaseServices.BlockReference reference = CadTools.DrawingDatabase.InsertBlockReference(blockId, basePoint);
            // If no reference is inserted, the clip is skipped, but the frame is still moved.
            if (reference != null)
            {
                PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("WABDAEwASQBQAA=="),
                    reference.ObjectId, "", Protection.ProtectionGuard.DecodeBase64Text("TgA="), Protection.ProtectionGuard.DecodeBase64Text("UwA="), frame.ObjectId });
                CadTools.DrawingDatabase.MoveEntity(reference.ObjectId, basePoint, target);
            }
            CadTools.DrawingDatabase.MoveEntity(frame.ObjectId, basePoint, target);
        }
        /// <summary>
        /// Returns the index of the segment holding point: the first vertex whose distance along
        /// the curve is at least the point's, minus one. With vertex distances 0, 10 and 25, a
        /// point at 12 gives 1, and a point at vertex 0 gives 0. It returns -1 when the point lies
        /// beyond the last vertex or there are fewer than two vertices.
        /// </summary>
        private int FindSegmentIndex(Polyline poly, Point3d point)
        {
            double distance = poly.GetDistAtPoint(point);
            double vertexDistance = 0;
            for (int i = 1; i < poly.NumberOfVertices; i++)
            {
                vertexDistance = poly.GetDistAtPoint(poly.GetPoint3dAt(i));
                if (distance <= vertexDistance) return i - 1;
            }
            return -1;
        }
        /// <summary>
        /// Returns a two-vertex polyline fitted between start and end, or null when either point or
        /// the midpoint has no segment, or when start comes after end.
        /// </summary>
        public Polyline TrimPolylineBetween(Polyline path, Point3d start, Point3d end)
        {
            Polyline result = new Polyline();
            int i = FindSegmentIndex(path, start), j = FindSegmentIndex(path, end);
            if (i == -1 || j == -1 || i > j) return null;
            // The point halfway by distance between start and end splits the vertices into two
            // groups. Each group is averaged into one point of the fitted line.
            double middle  = (path.GetDistAtPoint(start) + path.GetDistAtPoint(end)) / 2 ;
            Point3d middlePoint = path.GetPointAtDist(middle);
            int k = FindSegmentIndex(path, middlePoint);
            if (k == -1) return null;
            double startSumX = start.X;
            double startSumY = start.Y;
            for (int ii = i + 1; ii <= k; ii++)
            {
                startSumX += path.GetPoint3dAt(ii).X;
                startSumY += path.GetPoint3dAt(ii).Y;
            }
            // The divisor counts start plus vertices i+1 through k.
            Point3d p1 = new Point3d(startSumX / (k - i + 1), startSumY / (k - i + 1), 0);
            double endSumX = end.X;
            double endSumY = end.Y;
            for (int ij = k + 1; ij <= j; ij++)
            {
                endSumX += path.GetPoint3dAt(ij).X;
                endSumY += path.GetPoint3dAt(ij).Y;
            }
            // The divisor counts end plus vertices k+1 through j.
            Point3d p2 = new Point3d(endSumX / (j - k + 1), endSumY / (j - k + 1), 0);
            Xline line = new Xline();
            line.BasePoint = p1;
            line.SecondPoint = p2;
            // Projecting start and end onto the infinite line through p1 and p2 makes the result
            // span the same stretch as start and end along the fitted direction.
            p1 = line.GetClosestPointTo(start, false);
            p2 = line.GetClosestPointTo(end, false);
            result.AddVertexAt(0, new Point2d(p1.X, p1.Y), 0, 0, 0);
            result.AddVertexAt(1, new Point2d(p2.X, p2.Y), 0, 0, 0);
            return result;
        }
    }
}
