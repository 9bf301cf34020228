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

        private double extendDistance = 0;
        public OffsetDrawer()
        {

        }

        public void ProcessSelectedEntity()
        {
            Entity doc = Tools.GetXX.PickEntity(Protection.ProtectionGuard.DecodeBase64Text("CZDpYlAATABJAE4ARQA="), typeof(Polyline), typeof(Polyline2d));
            if (doc is Polyline) TrimOffsets(doc as Polyline, 6);
            if (doc is Polyline2d) TrimOffsets(PolylineTools.PolylineUtilities.ConvertToPolyline(doc.ObjectId), 6);

        }
        public double ExtendDistance
        {
            set
            {
                extendDistance = value;
            }
        }
        private void TrimOffsets(Polyline poly, int offsetCount)
        {
            Point3d min = poly.GeometricExtents.MinPoint;
            Point3d max = poly.GeometricExtents.MaxPoint;
            PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("WgBvAG8AbQA="), Protection.ProtectionGuard.DecodeBase64Text("VwA="),
                new Point3d(min.X - 5, min.Y - 5, 0), new Point3d(max.X + 5, max.Y + 5, 0) });
            for (int i = 1; i <= offsetCount; i++)
            {
                Polyline hatch = null;
                try
                {
                    // Offset distance grows by 0.8 per ring, e.g. ring 3 is 2.4. If the positive
                    // side gives a smaller area, the negative side is used instead, so each ring
                    // encloses the source.
                    hatch = poly.GetOffsetCurves(0.8 * i)[0] as Polyline;
                    if (hatch.Area < poly.Area)
                    {
                        hatch.Dispose();
                        hatch = poly.GetOffsetCurves(-0.8 * i)[0] as Polyline;
                    }
                }
                catch
                {
                    // The view is restored on both exits, here and after the loop.
                    PlotSettings.CommandRunner.ZoomPrevious();
                    return;
                }
                for (int icount = 0; icount < hatch.NumberOfVertices; icount++)
                {
                    Point3d aa = hatch.GetPoint3dAt(icount);
                    Point3d bb;
                    // The last vertex pairs with vertex 0, so the closing edge is processed too.
                    if (icount == hatch.NumberOfVertices - 1)
                    {
                        bb = hatch.GetPoint3dAt(0);
                    }
                    else
                    {
                        bb = hatch.GetPoint3dAt(icount + 1);
                    }
                    try
                    {
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("VABSAEkATQA="),
                            poly.ObjectId, "", Protection.ProtectionGuard.DecodeBase64Text("RgA="),
                            aa, bb, "", "" });
                    } 
                    catch
                    {
                        // A failed command ends only the current ring. Later rings are still
                        // tried.
                        break;
                    }
                }
                // The ring is never added to the drawing, so it is released here.
                hatch.Dispose();
            }
            PlotSettings.CommandRunner.ZoomPrevious();
        }
        public void DrawOffsetSegment(string name, Polyline poly, Point3d p1, Point3d p2, double dy, Point3d insert)
        {
            // i is the segment holding p1 and j is one past p2's segment. p1 must not lie after p2
            // along poly, or nothing is drawn.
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
            // The first strip starts extendDistance left of insp, so the extension added before
            // the path start lines up with insp.
            Point3d start = new Point3d(insp.X - extendDistance, insp.Y, 0);
            for (int icount = 0; icount < path.NumberOfVertices - 1; icount++)
            {
                DrawSegmentStrip(name, path.GetPoint3dAt(icount), path.GetPoint3dAt(icount + 1), start, dy, path);
                double getAtDist = path.GetDistAtPoint(path.GetPoint3dAt(icount + 1));
                // Each next strip starts at insp.X plus the path distance of its start vertex,
                // less extendDistance. The strips therefore sit end to end on one horizontal line.
                start = new Point3d(insp.X + getAtDist - extendDistance, insp.Y, 0);
            }
        }
        private void DrawSegmentStrip(string name, Point3d c1, Point3d c2, Point3d insp, double dy, Polyline poly)
        {
            // A zero-length segment has no direction to offset or rotate by, so it is skipped.
            if (c1 == c2) return;
            Point3d bb;
            Line segment = new Line();
            Line offsetLine = new Line();
            Point3dCollection ab = new Point3dCollection();
            segment.StartPoint = c1;
            segment.EndPoint = c2;
            // The points go +dy start, +dy end, then -dy end, -dy start. This gives a non-crossing
            // quadrilateral of half-width dy around the segment.
            offsetLine = segment.GetOffsetCurves(dy)[0] as Line;
            ab.Add(offsetLine.StartPoint);
            ab.Add(offsetLine.EndPoint);
            offsetLine = segment.GetOffsetCurves(-dy)[0] as Line;
            ab.Add(offsetLine.EndPoint);
            ab.Add(offsetLine.StartPoint);
            CornerTypes.CornerPair acf = PolylineTools.PolylineUtilities.GetBoundingBox(ab);

            // AutoCAD polygon selection only finds entities inside the current view, so the window
            // is fitted to the polygon before selecting.
            PlotSettings.CommandRunner.ZoomWindow(acf.Min, acf.Max);
            Selection2.EntitySelector selector = new Selection2.EntitySelector();
            ObjectId[] ct3 = selector.SelectWindowPolygonObjectIds(ab, null);
            PlotSettings.CommandRunner.ZoomPrevious();


            // Copies are placed 3*dy below the insertion point, then rotated by the segment
            // bearing about c1.
            bb = new Point3d(insp.X, insp.Y - (dy) * 3, insp.Z);
            CadTools.DrawingDatabase.CopyEntitiesRotated(ct3, c1, bb, PolylineTools.PolylineUtilities.GetBearing(c1, c2), poly.ObjectId);
            ab.Clear();
            // bd is the segment length, e.g. (0,0) to (3,4) gives 5. It sets the straight strip's
            // width.
            double bd = Math.Sqrt(Math.Pow(c2.X - c1.X, 2) + Math.Pow(c2.Y - c1.Y, 2));
            ab.Add(new Point3d(bb.X, bb.Y + dy, bb.Z));
            ab.Add(new Point3d(bb.X + bd, bb.Y + dy, bb.Z));
            ab.Add(new Point3d(bb.X + bd, bb.Y - dy, bb.Z));
            ab.Add(new Point3d(bb.X, bb.Y - dy, bb.Z));
            PlotSettings.CommandRunner.ZoomWindow(new Point3d(insp.X - 3, insp.Y - (dy) * 4 - 3, 0), new Point3d(insp.X + bd + 3, insp.Y + (dy) + 3, 0));
            // A crossing selection also catches copied entities that stick out past the strip
            // edges.
            ct3 = selector.SelectCrossingPolygonObjectIds(ab, null);
            CadTools.DrawingDatabase.MoveEntities(ct3, bb, insp);
            
            TypedValue[] filterlist1 = new TypedValue[1] { new TypedValue(0, Protection.ProtectionGuard.DecodeBase64Text("bQB0AGUAeAB0ACwAdABlAHgAdAAsAGkAbgBzAGUAcgB0AA==")) };
            SelectionFilter textFilter = new SelectionFilter(filterlist1);
            PlotSettings.CommandRunner.ZoomWindow(new Point3d(insp.X - 5, insp.Y - dy * 4 - 5, 0), new Point3d(insp.X + bd + 5, insp.Y + dy + 5, 0));
            // A second pass picks up only entities matching the type filter, over a wider view.
            // ct3 is checked for null because nothing may match.
            ct3 = selector.SelectWindowPolygonObjectIds(ab, textFilter);
            if (ct3 != null) CadTools.DrawingDatabase.MoveEntities(ct3, bb, insp);
            PlotSettings.CommandRunner.ZoomWindow(new Point3d(insp.X - 10, insp.Y - dy * 4 - 10, 0), new Point3d(insp.X + bd + 10, insp.Y + dy + 10, 0));
            ct3 = selector.SelectWindowPolygonObjectIds(ab, null);
            Polyline sds = new Polyline();
            sds.AddVertexAt(0, new Point2d(bb.X, bb.Y + dy), 0, 0, 0);
            sds.AddVertexAt(1, new Point2d(bb.X + bd, bb.Y + dy), 0, 0, 0);
            sds.AddVertexAt(2, new Point2d(bb.X + bd, bb.Y - dy), 0, 0, 0);
            sds.AddVertexAt(3, new Point2d(bb.X, bb.Y - dy), 0, 0, 0);
            sds.Closed = true;
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(sds);
            // The behaviour depends on name matching one of two fixed strings. Any other name
            // leaves just the frame.
            if (name == Protection.ProtectionGuard.DecodeBase64Text("WABDAGwAaQBwAA==")) ClipSegment(ct3, bb, sds, insp);
            if (name == Protection.ProtectionGuard.DecodeBase64Text("VAByAGkAbQA=")) { TrimOffsets(sds, 6); ct3 = selector.SelectWindowPolygonObjectIds(ab, null); CadTools.DrawingDatabase.MoveEntities(ct3, bb, insp); }
        }
        private void ClipSegment(ObjectId[] ids, Point3d ac, Polyline bcd, Point3d ce)
        {

            // The selected entities are gathered into a block at ac. That block is inserted there,
            // clipped by the frame, and moved with the frame from ac to ce.
            ObjectId blockId = CadTools.DrawingDatabase.CreateBlockFromEntities(ids, Protection.ProtectionGuard.DecodeBase64Text("KgBzAA=="), ac, true);
            Autodesk.AutoCAD.DatabaseServices.BlockReference reference = CadTools.DrawingDatabase.InsertBlockReference(blockId, ac);
            if (reference != null)
            {
                PlotSettings.CommandRunner.RunCommand(false, new object[] { Protection.ProtectionGuard.DecodeBase64Text("WABDAEwASQBQAA=="),
                    reference.ObjectId, "", Protection.ProtectionGuard.DecodeBase64Text("TgA="), Protection.ProtectionGuard.DecodeBase64Text("UwA="), bcd.ObjectId });
                CadTools.DrawingDatabase.MoveEntity(reference.ObjectId, ac, ce);
            }
            CadTools.DrawingDatabase.MoveEntity(bcd.ObjectId, ac, ce);
        }
        private int FindSegmentIndex(Polyline pd1, Point3d pd3)
        {
            // Returns the index of the first segment whose end lies at or beyond the point's
            // distance, and -1 if none does. With vertices at distances 0, 10 and 25, a point at
            // 10 gives 0 and a point at 12 gives 1.
            double dpt = pd1.GetDistAtPoint(pd3);
            double midpt = 0;
            for (int i = 1; i < pd1.NumberOfVertices; i++)
            {
                midpt = pd1.GetDistAtPoint(pd1.GetPoint3dAt(i));
                if (dpt <= midpt) return i - 1;
            }
            return -1;
        }
        public Polyline TrimPolylineBetween(Polyline ghij, Point3d A4, Point3d B5)
        {
            Polyline result = new Polyline();
            int i = FindSegmentIndex(ghij, A4), j = FindSegmentIndex(ghij, B5);
            if (i == -1 || j == -1 || i > j) return null;
            // The point halfway by distance between A4 and B5 splits the vertices into two groups.
            // Each group is averaged into one point of the fitted line.
            double pt  = (ghij.GetDistAtPoint(A4) + ghij.GetDistAtPoint(B5)) / 2 ;
            Point3d po = ghij.GetPointAtDist(pt);
            int k = FindSegmentIndex(ghij, po);
            if (k == -1) return null;
            double tatolX = A4.X;
            double tatolY = A4.Y;
            for (int ii = i + 1; ii <= k; ii++)
            {
                tatolX += ghij.GetPoint3dAt(ii).X;
                tatolY += ghij.GetPoint3dAt(ii).Y;
            }
            // The divisor counts A4 plus vertices i+1 through k.
            Point3d p1 = new Point3d(tatolX / (k - i + 1), tatolY / (k - i + 1), 0);
            double tatolX1 = B5.X;
            double tatolY1 = B5.Y;
            for (int ij = k + 1; ij <= j; ij++)
            {
                tatolX1 += ghij.GetPoint3dAt(ij).X;
                tatolY1 += ghij.GetPoint3dAt(ij).Y;
            }
            Point3d p2 = new Point3d(tatolX1 / (j - k + 1), tatolY1 / (j - k + 1), 0);
            Xline ss = new Xline();
            ss.BasePoint = p1;
            ss.SecondPoint = p2;
            // Both ends are projected onto the infinite line through the two averages, so the
            // result keeps the averaged direction.
            p1 = ss.GetClosestPointTo(A4, false);
            p2 = ss.GetClosestPointTo(B5, false);
            result.AddVertexAt(0, new Point2d(p1.X, p1.Y), 0, 0, 0);
            result.AddVertexAt(1, new Point2d(p2.X, p2.Y), 0, 0, 0);
            return result;
        }
    }
}
