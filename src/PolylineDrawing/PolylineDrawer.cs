/*
 * Lets the user draw a polyline point by point, with keywords that build each new vertex from
 * geometry instead of a picked point. DrawPolyline asks for two points, adds the polyline to the
 * current space, and then loops on one point prompt until the user cancels, gives empty input, or
 * picks a closing keyword. Each branch works out a point with Azimuth, DmsToRadians,
 * IntersectCircles or ComputeBulge and inserts it through AddVertex, which opens the polyline in
 * its own transaction. The direction field is shared state: it decides whether new vertices go at
 * the end or the start, and it lasts across calls on the same instance. Every computed direction
 * is an azimuth measured clockwise from +Y, so a point at distance L is placed at (x + L·sin a, y
 * + L·cos a).
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using LayerMapping;
using PolylineTools;
using Protection;

namespace PolylineDrawing
{
    /// <summary>
    /// Keeps no state apart from direction, so a single instance draws one polyline at a time and
    /// passes its direction on to the next DrawPolyline call.
    /// </summary>
    class PolylineDrawer
    {
        /// <summary>
        /// 1 appends vertices after the end vertex and 0 inserts them before vertex 0. The toggle
        /// keyword branch flips it, and AddVertex, ComputeBulge, the undo branch and plain point
        /// input all read it.
        /// </summary>
        int direction = 1;

        public PolylineDrawer()
        {
        }

        /// <summary>
        /// Returns null if either of the first two prompts ends in Cancel or None, and otherwise
        /// returns the polyline, which by then is in the drawing. Layer and linetype are set before
        /// the polyline is added to the database.
        /// </summary>
        internal Autodesk.AutoCAD.DatabaseServices.Polyline DrawPolyline(string layer, string linetype)
        {
            Point3d thirdPoint = new Point3d();
            Database db = HostApplicationServices.WorkingDatabase;
            Editor editor =
               Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager
              .MdiActiveDocument.Editor;

            Polyline polyline = new Polyline();
            // When linetype equals one fixed value, another fixed value takes its place before it
            // is set.
            if (linetype == ProtectionGuard.DecodeBase64Text("MAA="))
                linetype = ProtectionGuard.DecodeBase64Text("YwBvAG4AdABpAG4AdQBvAHUAcwA=");
            // Any exception from either assignment is swallowed. If setting Layer throws, Linetype
            // is skipped too and the polyline keeps its defaults.
            try
            {
                polyline.Layer = layer;
                polyline.Linetype = linetype;
            }
            catch
            {
            }
            // The scale comes from LayerMapper.UnitFactor, so the linetype pattern follows that
            // factor and not a per-call argument.
            polyline.LinetypeScale = LayerMapper.UnitFactor;

            // Each pass of the loop refreshes this with the vertex count before the branch runs,
            // and the branches use it as the index of the insertion point.
            Int32 vertexCount = 0;

            Point3d firstPoint;
            Point3d secondPoint;

            Autodesk.AutoCAD.Geometry.Point2d vertex;

            // This options object is reused later by PromptPoint for every sub-prompt, and
            // PromptPoint overwrites its message and base point each time.
            PromptPointOptions pointOptions = new PromptPointOptions(ProtectionGuard.DecodeBase64Text("CgAsewBOuXA="));
            pointOptions.AllowNone = true;
            PromptPointResult pointResult = editor.GetPoint(pointOptions);
            // The polyline has not been added to the database yet, so cancelling here leaves
            // nothing in the drawing.
            if (pointResult.Status == PromptStatus.Cancel || pointResult.Status == PromptStatus.None)
                return null;
            firstPoint = pointResult.Value;
            pointOptions.Message = ProtectionGuard.DecodeBase64Text("CgAse4xOuXA=");
            // A base point gives a rubber-band line from the first point while the second is
            // picked.
            pointOptions.UseBasePoint = true;
            pointOptions.AllowNone = true;
            pointOptions.BasePoint = firstPoint;
            pointResult = editor.GetPoint(pointOptions);
            if (pointResult.Status == PromptStatus.Cancel || pointResult.Status == PromptStatus.None)
                return null;
            secondPoint = pointResult.Value;
            // Adding the entity first gives it an ObjectId. AddVertex needs that id to open the
            // polyline in a transaction, so this call must come before the first AddVertex.
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(polyline);
            // Starting from an empty polyline, these two calls give two vertices. Undo never
            // removes below two, so vertexCount - 2 stays a valid index in every later branch.
            AddVertex(polyline, 0, new Point2d(firstPoint.X, firstPoint.Y), 0);
            AddVertex(polyline, 1, new Point2d(secondPoint.X, secondPoint.Y), 0);
            // The main prompt carries the full keyword set. The toggle branch swaps it for a
            // shorter set while direction is 0.
            PromptPointOptions nextOptions = new PromptPointOptions(
                ProtectionGuard.DecodeBase64Text("CgALTgBOuXAWYlsAJ18oAEEAKQAvALmPf5WkThpPKABCACkALwCuX/xbv34oAFcAKQAvANJjZVG5cCgAUwApAC8A9l44TygARQApAC8Aglf0drlwKABJACkALwCCV7ONuXAoAE4AKQAvAE9Q+3m5cCgAUAApAC8AlJYATrlwKABKACkALwCUlrlw7ZUIVCgARwApAC8A7ZUIVCgAQwApAC8AYmMRVCgASAApAC8A3lYAkCgAVQApAF0A"),
                ProtectionGuard.DecodeBase64Text("QQAgAEIAIABXACAAUwAgAEUAIABJACAATgAgAFAAIABKACAARwAgAEMAIABIACAAVQA="));
            nextOptions.UseBasePoint = true;
            nextOptions.AllowNone = true;
            nextOptions.BasePoint = secondPoint;
            // Keyword branches that fail validation add nothing and fall through to the next
            // prompt. Only Cancel or None, and the two closing branches, leave the loop.
            while (true)
            {
                PromptPointResult nextResult = editor.GetPoint(nextOptions);
                // Ending here keeps every vertex added so far, because the polyline already lives
                // in the drawing.
                if (nextResult.Status == PromptStatus.Cancel || nextResult.Status == PromptStatus.None)
                {
                    return polyline;
                }
                vertexCount = polyline.NumberOfVertices;
                if (nextResult.Status == PromptStatus.Keyword)
                {
                    string keyword = nextResult.StringResult;
                    // A null keyword does nothing and the loop asks again.
                    if (keyword == null)
                    {
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("QQA="))
                    {
                        // The arc branch asks for a point on the arc and then its end. If either
                        // prompt is not OK, nothing is added. The arc starts at the current end
                        // point, or at the start point when direction is 0, since ComputeBulge
                        // swaps it.
                        if (PromptPoint(ProtectionGuard.DecodeBase64Text("J1+Edix7LU70lblw"), polyline.EndPoint, editor, pointOptions, ref firstPoint))
                        {
                            if (PromptPoint(ProtectionGuard.DecodeBase64Text("J1+EdgBnyH65cA=="), polyline.EndPoint,
                                editor, pointOptions, ref secondPoint))
                            {
                                // The bulge is stored on the vertex before the new one, so the
                                // segment that ends at secondPoint becomes the arc.
                                AddVertex(polyline, vertexCount, new Autodesk.AutoCAD.Geometry.Point2d(secondPoint.X,
                                    secondPoint.Y), ComputeBulge(polyline.EndPoint, firstPoint, secondPoint, polyline));
                                nextOptions.BasePoint = secondPoint;
                            }
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("QgA="))
                    {
                        // The two-circle branch takes a centre and radius twice, then adds an
                        // intersection point as a straight segment.
                        if (PromptPoint(ProtectionGuard.DecodeBase64Text("uY9/laROGk8sewBOuXA="), polyline.EndPoint, editor, pointOptions, ref firstPoint))
                        {
                            PromptDoubleResult firstRadius = editor.GetDouble(ProtectionGuard.DecodeBase64Text("CgCTj2VRzk4sewBOuXD2XjhP3Y27eQ=="));
                            // A cancelled or non-OK reply, or a radius of exactly 0, prints a
                            // message and stops this branch.
                            if (firstRadius.Status != PromptStatus.OK || firstRadius.Value == 0)
                            {
                                editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDdjbt5DU79gDpO9pYsALmPf5WkThpPAJD6USEA"));
                            }
                            else if (PromptPoint(ProtectionGuard.DecodeBase64Text("uY9/laROGk8se4xOuXA="), polyline.EndPoint,
                                editor, pointOptions, ref secondPoint))
                            {
                                PromptDoubleResult secondRadius = editor.GetDouble(ProtectionGuard.DecodeBase64Text("CgCTj2VRzk4se4xOuXD2XjhPMFLdjbt5"));
                                if (secondRadius.Status != PromptStatus.OK || secondRadius.Value == 0)
                                {
                                    editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDdjbt5DU79gDpO9pYsALmPf5WkThpPAJD6USEA"));
                                }
                                else
                                {
                                    double radiusSum = firstRadius.Value + secondRadius.Value;
                                    double distance = secondPoint.DistanceTo(firstPoint);
                                    // The circles only meet when the sum of the radii is greater
                                    // than the distance between the centres and their difference
                                    // is smaller, so neither circle lies inside the other. Equal
                                    // values are rejected too.
                                    if (radiusSum <= distance || System.Math.Abs(firstRadius.Value - secondRadius.Value) >= distance)
                                    {
                                        editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgChbAlnpE65cCwAuY9/laROGk8AkPpRIQA="));
                                    }
                                    else
                                    {
                                        // IntersectCircles always returns the intersection to the
                                        // right of the line from firstPoint to secondPoint, so the
                                        // order in which the centres are picked chooses between
                                        // the two solutions.
                                        Point3d intersection = IntersectCircles(firstPoint, secondPoint, distance, firstRadius.Value, secondRadius.Value);
                                        vertex = new Point2d(intersection[0], intersection[1]);
                                        AddVertex(polyline, vertexCount, vertex, 0);
                                        nextOptions.BasePoint = intersection;
                                    }
                                }
                            }
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("VwA="))
                    {
                        // The angle-and-length branch turns from the last segment by a D.MMSS
                        // angle and steps a given length.
                        PromptDoubleOptions angleOptions = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VR0ommXg=="));
                        PromptDoubleResult angleResult = editor.GetDouble(angleOptions);
                        // Cancel or a value of 0 prints a message. Any other status that is not OK
                        // adds nothing and prints nothing.
                        if (angleResult.Status == PromptStatus.Cancel || angleResult.Value == 0)
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCuX/xbv34AkPpRIQA="));
                        }
                        else if (angleResult.Status == PromptStatus.OK)
                        {
                            PromptDoubleOptions lengthOptions = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VR3Y27eQ=="));
                            PromptDoubleResult lengthResult = editor.GetDouble(lengthOptions);
                            if (lengthResult.Status == PromptStatus.Cancel || lengthResult.Value == 0)
                            {
                                editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCuX/xbv34AkPpRIQA="));
                            }
                            else if (lengthResult.Status == PromptStatus.OK)
                            {
                                // Both indices are valid because the polyline always keeps at
                                // least two vertices.
                                Point3d last = polyline.GetPoint3dAt(vertexCount - 1);
                                Point3d previous = polyline.GetPoint3dAt(vertexCount - 2);
                                double deltaX = previous.X - last.X;
                                double deltaY = previous.Y - last.Y;
                                // The base azimuth points from the last vertex back along the last
                                // segment. Example: previous (0,0), last (0,10) gives azimuth π;
                                // an input of 90 adds π/2 for 3π/2, so length 5 lands at (-5,10).
                                double angle = Azimuth(deltaY, deltaX) + DmsToRadians(angleResult.Value);
                                double x = last.X + lengthResult.Value * System.Math.Sin(angle);
                                double y = last.Y + lengthResult.Value * System.Math.Cos(angle);
                                AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                                nextOptions.BasePoint = new Point3d(x, y, 0);
                            }
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("UwA="))
                    {
                        // The insert branch picks a point on an existing segment and then the new
                        // vertex. Either prompt failing prints the same message.
                        if (!PromptPoint(ProtectionGuard.DecodeBase64Text("94soVyxnYWe/fgpO/mLWUwBOuXA="), polyline.EndPoint, editor, pointOptions, ref firstPoint))
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDSY2VRuXAAkPpRIQA="));
                        }
                        else
                        {
                            // The scan keeps the first segment, in vertex order, whose bounding
                            // box holds the point. If none matches, the index stays 0 and the new
                            // vertex goes after vertex 0.
                            int segmentIndex = 0;
                            for (int i = 0; i < vertexCount - 1; i++)
                            {
                                double minX = System.Math.Min(polyline.GetPoint3dAt(i).X, polyline.GetPoint3dAt(i + 1).X);
                                double maxX = System.Math.Max(polyline.GetPoint3dAt(i).X, polyline.GetPoint3dAt(i + 1).X);
                                double minY = System.Math.Min(polyline.GetPoint3dAt(i).Y, polyline.GetPoint3dAt(i + 1).Y);
                                double maxY = System.Math.Max(polyline.GetPoint3dAt(i).Y, polyline.GetPoint3dAt(i + 1).Y);
                                // The test uses the segment's axis-aligned box, not its line.
                                // Example: segment (0,0)–(10,0) has a box of zero height, so only
                                // points with Y exactly 0 and X in [0,10] match.
                                if (minX <= firstPoint.X && firstPoint.X <= maxX && minY <= firstPoint.Y && firstPoint.Y <= maxY)
                                {
                                    segmentIndex = i;
                                    break;
                                }
                            }
                            if (!PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU9JjZVG5cIGJPmWEdk1Pbn8="), polyline.EndPoint, editor, pointOptions, ref secondPoint))
                            {
                                editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDSY2VRuXAAkPpRIQA="));
                            }
                            else
                            {
                                // Inserting at segmentIndex + 1 splits the chosen segment.
                                // segmentIndex + 1 is at most vertexCount - 1, so the end vertex
                                // never moves, and the base point returns to it.
                                AddVertex(polyline, segmentIndex + 1, new Point2d(secondPoint.X, secondPoint.Y), 0);
                                nextOptions.BasePoint = polyline.EndPoint;
                            }
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("RQA="))
                    {
                        // The extension branch continues straight on from the last segment by a
                        // given length.
                        PromptDoubleOptions lengthOptions = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VRgYn2XjhPhHbdjbt5"));
                        lengthOptions.AllowNone = false;
                        PromptDoubleResult lengthResult = editor.GetDouble(lengthOptions);
                        if (lengthResult.Status == PromptStatus.Cancel || lengthResult.Value == 0)
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgD2XjhPAJD6USEA"));
                        }
                        else if (lengthResult.Status == PromptStatus.OK)
                        {
                            // Here firstPoint holds the last vertex and secondPoint the one before
                            // it. The names are swapped relative to their order in the polyline.
                            firstPoint = polyline.GetPoint3dAt(vertexCount - 1);
                            secondPoint = polyline.GetPoint3dAt(vertexCount - 2);
                            double deltaX = secondPoint.X - firstPoint.X;
                            double deltaY = secondPoint.Y - firstPoint.Y;
                            // Adding π turns the backward azimuth into the forward one. Example:
                            // previous (0,0), last (0,10) gives π + π = 2π, so length 5 adds
                            // (0,15).
                            double angle = Azimuth(deltaY, deltaX) + System.Math.PI;
                            double x = firstPoint.X + lengthResult.Value * System.Math.Sin(angle);
                            double y = firstPoint.Y + lengthResult.Value * System.Math.Cos(angle);
                            AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                            nextOptions.BasePoint = new Point3d(x, y, 0);
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("SQA="))
                    {
                        // The offset branch takes two points that fix a line and a signed
                        // distance, and places the vertex beside the second point, square to that
                        // line.
                        if (!PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU3eNy1m5cA=="), polyline.EndPoint, editor, pointOptions, ref firstPoint))
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCCV/R2uXAAkPpRIQA="));
                        }
                        else if (!PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU4JXs425cA=="), polyline.EndPoint, editor, pointOptions, ref secondPoint))
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCCV/R2uXAAkPpRIQA="));
                        }
                        else
                        {
                            PromptDoubleOptions distanceOptions = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VRglf0dt2Nu3koACsA5l0vAC0A81MpAA=="));
                            PromptDoubleResult distanceResult = editor.GetDouble(distanceOptions);
                            if (distanceResult.Status == PromptStatus.Cancel || distanceResult.Value == 0)
                            {
                                editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCCV/R2uXAAkPpRIQA="));
                            }
                            else if (distanceResult.Status == PromptStatus.OK)
                            {
                                // A positive distance turns 90° clockwise from the azimuth of
                                // second→first, and a negative one turns 270°. Zero never reaches
                                // here, and the length uses the absolute value.
                                double turn = 0;
                                if (distanceResult.Value > 0)
                                    turn = DmsToRadians(90.0);
                                if (distanceResult.Value < 0)
                                    turn = DmsToRadians(270.0);
                                double deltaX = firstPoint.X - secondPoint.X;
                                double deltaY = firstPoint.Y - secondPoint.Y;
                                double angle = Azimuth(deltaY, deltaX) + turn;
                                // Example: first (0,0), second (0,10), distance 4. The azimuth of
                                // second→first is π; adding π/2 gives 3π/2, so the vertex is
                                // (-4,10), on the left when heading from first to second. A
                                // distance of -4 gives (4,10).
                                double x = secondPoint.X + System.Math.Abs(distanceResult.Value) * System.Math.Sin(angle);
                                double y = secondPoint.Y + System.Math.Abs(distanceResult.Value) * System.Math.Cos(angle);
                                AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                                nextOptions.BasePoint = new Point3d(x, y, 0);
                            }
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("TgA="))
                    {
                        // The perpendicular-foot branch needs three points, all OK, and adds the
                        // foot of the third point on the line through the first two.
                        if (PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWUyx7AE65cA=="), polyline.EndPoint, editor, pointOptions, ref firstPoint)
                            && PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWUyx7jE65cA=="), polyline.EndPoint, editor, pointOptions, ref secondPoint)
                            && PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU4JXs42/fgpOAE65cA=="), polyline.EndPoint, editor, pointOptions, ref thirdPoint))
                        {
                            double baseLength = firstPoint.DistanceTo(secondPoint);
                            double firstToThird = firstPoint.DistanceTo(thirdPoint);
                            double secondToThird = secondPoint.DistanceTo(thirdPoint);
                            // The law of cosines gives how far the foot lies from firstPoint along
                            // the line, and otherProjection gives how far it lies from
                            // secondPoint. The two add up to baseLength.
                            double projection = (firstToThird * firstToThird + baseLength * baseLength - secondToThird * secondToThird) / (2 * baseLength);
                            double otherProjection = (secondToThird * secondToThird + baseLength * baseLength - firstToThird * firstToThird) / (2 * baseLength);
                            double turn;
                            // Because the two projections add up to baseLength, otherProjection >
                            // baseLength exactly when projection < 0. The foot then lies behind
                            // firstPoint, so the direction flips by π and the absolute value is
                            // stepped.
                            if (otherProjection <= baseLength)
                                turn = 0;
                            else
                                turn = System.Math.PI;
                            double deltaX = secondPoint.X - firstPoint.X;
                            double deltaY = secondPoint.Y - firstPoint.Y;
                            double angle = Azimuth(deltaY, deltaX) + turn;
                            // Example: first (0,0), second (10,0), third (3,4). Then baseLength
                            // 10, firstToThird 5, secondToThird √65, projection 3, otherProjection
                            // 7, and azimuth π/2, so the vertex is (3,0).
                            double x = firstPoint.X + System.Math.Abs(projection) * System.Math.Sin(angle);
                            double y = firstPoint.Y + System.Math.Abs(projection) * System.Math.Cos(angle);
                            AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                            nextOptions.BasePoint = new Point3d(x, y, 0);
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("UAA="))
                    {
                        // This branch takes a base point and a direction point, then steps the
                        // entered distance from the direction point back toward the base point.
                        if (PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU/pXxlG5cA=="), polyline.EndPoint, editor, pointOptions, ref firstPoint)
                            && PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU09Q+3m5ZRFUCk4ATrlw"), polyline.EndPoint, editor, pointOptions, ref secondPoint))
                        {
                            PromptDoubleOptions offsetOptions = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VRT1D7ed2Nu3k="));
                            PromptDoubleResult offsetResult = editor.GetDouble(offsetOptions);
                            // Unlike the other branches, cancel or 0 here drops the input
                            // silently, with no message.
                            if (offsetResult.Status != PromptStatus.Cancel && offsetResult.Value != 0)
                            {
                                double deltaX = firstPoint.X - secondPoint.X;
                                double deltaY = firstPoint.Y - secondPoint.Y;
                                double angle = Azimuth(deltaY, deltaX);
                                // Example: base (0,0), direction point (0,10), distance 4. The
                                // azimuth of second→first is π, so the vertex is (0,6). The sign
                                // of the entered value is ignored.
                                double x = secondPoint.X + System.Math.Abs(offsetResult.Value) * System.Math.Sin(angle);
                                double y = secondPoint.Y + System.Math.Abs(offsetResult.Value) * System.Math.Cos(angle);
                                AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                                nextOptions.BasePoint = new Point3d(x, y, 0);
                            }
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("SgA="))
                    {
                        // The right-angle branch adds a corner square to the last segment and then
                        // the picked point, so the path turns 90° at the last vertex.
                        if (!PromptPoint(ProtectionGuard.DecodeBase64Text("/mLWU7lw"), polyline.EndPoint, editor, pointOptions, ref firstPoint))
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCUlgBOuXAAkPpRIQA="));
                        }
                        // Two vertices at one place give no segment to set off from.
                        else if (polyline.GetPoint3dAt(vertexCount - 2) == polyline.GetPoint3dAt(vertexCount - 1))
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCUlgBOuXAAkPpRIQA="));
                        }
                        else
                        {
                            // The system variable is read here and written back with the same
                            // value once both vertices are added.
                            short osmode = (short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("TwBTAE0ATwBEAEUA"));
                            PolylineUtilities utilities = new PolylineUtilities();
                            // The sign of CrossProductZ chooses which perpendicular to take. A
                            // zero result leaves turn at 0, but the point is then on the line, so
                            // the offset is 0 and the corner coincides with the last vertex.
                            double side = utilities.CrossProductZ(firstPoint, polyline.GetPoint3dAt(vertexCount - 2), polyline.GetPoint3dAt(vertexCount - 1));
                            double turn = 0;
                            if (side > 0)
                                turn = 3 * System.Math.PI / 2;
                            if (side < 0)
                                turn = System.Math.PI / 2;
                            double segmentLength = polyline.GetPoint3dAt(vertexCount - 2).DistanceTo(polyline.GetPoint3dAt(vertexCount - 1));
                            double fromPrevious = polyline.GetPoint3dAt(vertexCount - 2).DistanceTo(firstPoint);
                            double fromLast = polyline.GetPoint3dAt(vertexCount - 1).DistanceTo(firstPoint);
                            // Law of cosines: this gives the projection of the point along the
                            // last segment. The next line gives the perpendicular distance from
                            // the previous vertex; for a point on the line, rounding can leave a
                            // tiny negative square, which counts as 0.
                            double projection = (fromPrevious * fromPrevious + segmentLength * segmentLength - fromLast * fromLast) / (2 * segmentLength);
                            double offset = System.Math.Sqrt(System.Math.Max(0, fromPrevious * fromPrevious - projection * projection));
                            // Example: previous (0,0), last (0,10), point (4,15). Then
                            // segmentLength 10, projection 15 and offset 4, so the corner is
                            // (4,10) when turn is 3π/2 or (-4,10) when it is π/2, and (4,15)
                            // follows.
                            Point3d last = polyline.GetPoint3dAt(vertexCount - 1);
                            Point3d previous = polyline.GetPoint3dAt(vertexCount - 2);
                            double deltaX = previous.X - last.X;
                            double deltaY = previous.Y - last.Y;
                            double angle = Azimuth(deltaY, deltaX) + turn;
                            double x = last.X + offset * System.Math.Sin(angle);
                            double y = last.Y + offset * System.Math.Cos(angle);
                            AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                            // vertexCount + 1 follows the corner just inserted at vertexCount, so
                            // the picked point becomes the new end.
                            AddVertex(polyline, vertexCount + 1, new Point2d(firstPoint.X, firstPoint.Y), 0);
                            nextOptions.BasePoint = firstPoint;
                            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable(
                                ProtectionGuard.DecodeBase64Text("TwBTAE0ATwBEAEUA"), osmode);
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("RwA="))
                    {
                        // This branch works like the right-angle branch, but uses the start vertex
                        // as the target. It adds only the corner and then closes the polyline, so
                        // the closing segment runs from the corner to the start.
                        Point3d startPoint = polyline.GetPoint3dAt(0);
                        PolylineUtilities utilities = new PolylineUtilities();
                        double side = utilities.CrossProductZ(startPoint, polyline.GetPoint3dAt(vertexCount - 2), polyline.GetPoint3dAt(vertexCount - 1));
                        double turn = 0;
                        if (side > 0)
                            turn = 3 * System.Math.PI / 2;
                        if (side < 0)
                            turn = System.Math.PI / 2;
                        double segmentLength = polyline.GetPoint3dAt(vertexCount - 2).DistanceTo(polyline.GetPoint3dAt(vertexCount - 1));
                        // Two vertices at one place give no segment to set off from, so G is
                        // not taken.
                        if (segmentLength == 0) continue;
                        double fromPrevious = polyline.GetPoint3dAt(vertexCount - 2).DistanceTo(startPoint);
                        double fromLast = polyline.GetPoint3dAt(vertexCount - 1).DistanceTo(startPoint);
                        double projection = (fromPrevious * fromPrevious + segmentLength * segmentLength - fromLast * fromLast) / (2 * segmentLength);
                        double offset = System.Math.Sqrt(System.Math.Max(0, fromPrevious * fromPrevious - projection * projection));
                        Point3d last = polyline.GetPoint3dAt(vertexCount - 1);
                        Point3d previous = polyline.GetPoint3dAt(vertexCount - 2);
                        double deltaX = previous.X - last.X;
                        double deltaY = previous.Y - last.Y;
                        double angle = Azimuth(deltaY, deltaX) + turn;
                        double x = last.X + offset * System.Math.Sin(angle);
                        double y = last.Y + offset * System.Math.Cos(angle);
                        AddVertex(polyline, vertexCount, new Point2d(x, y), 0);
                        // Closing happens in its own transaction, and the method returns at once,
                        // ending the command.
                        using (Transaction transaction = db.TransactionManager.StartTransaction())
                        {
                            transaction.GetObject(polyline.ObjectId, OpenMode.ForWrite);
                            polyline.Closed = true;
                            transaction.Commit();
                        }
                        return polyline;
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("QwA="))
                    {
                        // Closing does not add a vertex. It joins the current end to the start and
                        // ends the command.
                        using (Transaction transaction = db.TransactionManager.StartTransaction())
                        {
                            transaction.GetObject(polyline.ObjectId, OpenMode.ForWrite);
                            polyline.Closed = true;
                            transaction.Commit();
                        }
                        return polyline;
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("SAA="))
                    {
                        // The branch reads the current direction and flips it. The prompt, the
                        // keyword set and the rubber-band base point switch to the end being
                        // extended: the last vertex for 1 and vertex 0 for 0.
                        if (direction == 0)
                        {
                            nextOptions.SetMessageAndKeywords(
                                ProtectionGuard.DecodeBase64Text("CgALTgBOuXAWYlsAJ18oAEEAKQAvALmPf5WkThpPKABCACkALwCuX/xbv34oAFcAKQAvANJjZVG5cCgAUwApAC8A9l44TygARQApAC8Aglf0drlwKABJACkALwCCV7ONuXAoAE4AKQAvAE9Q+3m5cCgAUAApAC8AlJYATrlwKABKACkALwCUlrlw7ZUIVCgARwApAC8A7ZUIVCgAQwApAC8AYmMRVCgASAApAC8A3lYAkCgAVQApAF0A"),
                                ProtectionGuard.DecodeBase64Text("QQAgAEIAIABXACAAUwAgAEUAIABJACAATgAgAFAAIABKACAARwAgAEMAIABIACAAVQA="));
                            nextOptions.BasePoint = polyline.GetPoint3dAt(vertexCount - 1);
                            direction = 1;
                        }
                        else if (direction == 1)
                        {
                            nextOptions.SetMessageAndKeywords(
                                ProtectionGuard.DecodeBase64Text("CgALTgBOuXAWYlsAYmMRVCgASAApAC8A3lYAkCgAVQApAF0A"),
                                ProtectionGuard.DecodeBase64Text("SAAgAFUA"));
                            nextOptions.BasePoint = polyline.GetPoint3dAt(0);
                            direction = 0;
                        }
                    }
                    else if (keyword == ProtectionGuard.DecodeBase64Text("VQA="))
                    {
                        // Refusing at two vertices or fewer keeps the at-least-two rule that the
                        // other branches rely on.
                        if (vertexCount <= 2)
                        {
                            editor.WriteMessage(ProtectionGuard.DecodeBase64Text("CgANTv2AjVHeVgCQhk4hAA=="));
                        }
                        else
                        {
                            using (Transaction transaction = db.TransactionManager.StartTransaction())
                            {
                                transaction.GetObject(polyline.ObjectId, OpenMode.ForWrite);
                                // With direction 1 the last vertex goes, and the new last vertex
                                // sits at vertexCount - 2.
                                if (direction == 1)
                                {
                                    polyline.RemoveVertexAt(vertexCount - 1);
                                    // A bulge on a vertex shapes the segment that leaves it.
                                    // AddVertex only writes non-zero bulges, so a bulge left here
                                    // would bend the next straight segment into an arc.
                                    if (!(polyline.GetBulgeAt(vertexCount - 2) == 0))
                                    {
                                        polyline.SetBulgeAt(vertexCount - 2, 0);
                                    }
                                    nextOptions.BasePoint = polyline.GetPoint3dAt(vertexCount - 2);
                                }
                                if (direction == 0)
                                {
                                    // Removing the first vertex takes its segment with it. The
                                    // bulge on the new first vertex belongs to the segment that
                                    // stays, so it is kept.
                                    polyline.RemoveVertexAt(0);
                                    nextOptions.BasePoint = polyline.GetPoint3dAt(0);
                                }
                                transaction.Commit();
                            }
                        }
                    }
                }
                else
                {
                    // A picked point goes to the start or the end according to direction. It uses
                    // its own transaction instead of AddVertex, with zero bulge and zero widths.
                    secondPoint = nextResult.Value;
                    nextOptions.BasePoint = secondPoint;
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        transaction.GetObject(polyline.ObjectId, OpenMode.ForWrite);
                        vertex = new Point2d(secondPoint[0], secondPoint[1]);
                        if (direction == 0)
                            polyline.AddVertexAt(0, vertex, 0, 0, 0);
                        else
                            polyline.AddVertexAt(polyline.NumberOfVertices, vertex, 0, 0, 0);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the bulge for an arc from start through middle to end. That is tan of a quarter
        /// of the included angle, and its sign gives the turning sense.
        /// </summary>
        private double ComputeBulge
            (Point3d start, Point3d middle, Point3d end, Polyline polyline)
        {
            // With direction 0 the new vertex goes before vertex 0, so the arc is measured from
            // the current start point and not from the given start.
            if (direction == 0)
                start = polyline.StartPoint;

            CircularArc3d arc = new CircularArc3d(start, middle, end);
            // The sagitta is the arc's height above its chord, r − r·cos(θ/2), where θ is the
            // angle swept between the arc's start and end angles.
            double sagitta = arc.Radius - System.Math.Cos(System.Math.Abs(arc.StartAngle - arc.EndAngle) / 2) * arc.Radius;
            Vector3d chord = start.GetVectorTo(end);
            double chordLength = chord.Length;
            // Example: start (0,0), middle (5,5), end (10,0). This gives r 5, sagitta 5 and chord
            // 10, so the bulge magnitude is 1, a semicircle.
            double bulge = 2 * sagitta / chordLength;
            Vector3d toMiddle = start.GetVectorTo(middle);
            Vector3d toEnd = start.GetVectorTo(end);
            // This is the z of the cross product of start→end and start→middle. In the example it
            // is 10·5 − 5·0 = 50 > 0: the middle lies left of the chord, so the arc runs clockwise
            // and the bulge is negative, here -1.
            double cross = toEnd.X * toMiddle.Y - toMiddle.X * toEnd.Y;
            return cross < 0 ? bulge : -bulge;
        }

        /// <summary>
        /// The caller only calls this when the circles meet. One of the two intersection points
        /// is chosen, on a side fixed by the order of first and second.
        /// </summary>
        private Point3d IntersectCircles(Point3d first, Point3d second, double distance, double firstRadius, double secondRadius)
        {
            // Example: first (0,0), second (10,0), distance 10, radii 6 and 8. Then firstOffset =
            // (36+100−64)/20 = 3.6 and height = √(36−12.96) = 4.8, giving (3.6,-4.8).
            double firstOffset = (firstRadius * firstRadius + distance * distance - secondRadius * secondRadius) / (2 * distance);
            // Distance from the centre line to the intersection point, whose foot lies firstOffset
            // from first toward second.
            double height = System.Math.Sqrt(firstRadius * firstRadius - firstOffset * firstOffset);
            // (second.Y−first.Y, first.X−second.X)/distance is the unit normal to the right of
            // first→second, so height is always applied on that side.
            double x = first.X + firstOffset * (second.X - first.X) / distance
                + height * (second.Y - first.Y) / distance;
            double y = first.Y + firstOffset * (second.Y - first.Y) / distance
                + height * (first.X - second.X) / distance;
            Point3d intersection = new Point3d(x, y, 0);
            return intersection;
        }

        /// <summary>
        /// Returns the angle of the vector (deltaX, deltaY) clockwise from +Y, in [0, 2π). Note
        /// that deltaY comes first. Examples: (1,1) gives π/4, (-1,0) gives 3π/2, (0,-1) gives π,
        /// and a zero vector gives 0.
        /// </summary>
        private double Azimuth(double deltaY, double deltaX)
        {
            double angle = 0.0;
            if (deltaY > 0.0)
            {
                if (deltaX >= 0.0)
                {
                    angle = System.Math.Atan(deltaX / deltaY);
                }
                if (deltaX < 0.0)
                {
                    // For a vector up and to the left, Atan is negative, and adding 2π brings it
                    // into range. For example, deltaX -1 and deltaY 1 gives 7π/4.
                    angle = System.Math.Atan(deltaX / deltaY) + (2.0 * System.Math.PI);
                }
            }
            if (deltaY == 0)
            {
                if (deltaX > 0.0)
                {
                    angle = System.Math.PI / 2;
                }
                if (deltaX < 0.0)
                {
                    angle = System.Math.PI + System.Math.PI / 2;
                }
            }
            if (deltaY < 0.0)
            {
                // Every vector pointing down lands in (π/2, 3π/2). Atan's sign already splits left
                // from right, so adding π is enough.
                angle = System.Math.Atan(deltaX / deltaY) + System.Math.PI;
            }
            return angle;
        }

        /// <summary>
        /// Reads D.MMSS: 30.1530 means 30° 15' 30", as PolylineDrawJig.DmsToRadians does.
        /// </summary>
        public double DmsToRadians(double value)
        {
            double degrees, minutes, seconds;
            double radians = 0.0;
            // Truncate goes toward zero, so -30.1530 gives -30 degrees, -15 minutes and -30
            // seconds. All three parts keep the sign, and the result is the negative of the angle
            // for 30.1530.
            degrees = System.Math.Truncate(value);
            // Rounded first, so 30.15, held as 30.1499999..., still gives 15 minutes.
            minutes = System.Math.Truncate(System.Math.Round((value - degrees) * 100.0, 6));
            // Seconds are the two digits after the minutes, scaled back up. For 30.1530 they are
            // (15.30 − 15)·100 = 30, up to floating-point rounding.
            seconds = (((value - degrees) * 100.0) - minutes) * 100.0;
            radians = (degrees + (minutes / 60.0) + (seconds / 3600.0)) * System.Math.PI / 180;
            return radians;
        }

        /// <summary>
        /// Returns true and writes point only on an OK reply. A keyword, None or Cancel returns
        /// false and leaves point unchanged. The shared options object is changed in place, so
        /// later callers must reset its message and base point.
        /// </summary>
        private bool PromptPoint(string message, Point3d basePoint, Editor editor, PromptPointOptions options, ref Point3d point)
        {
            // Each sub-prompt message is the fixed prefix string followed by the caller's text.
            options.Message = ProtectionGuard.DecodeBase64Text("CgA=") + message;
            options.UseBasePoint = true;
            options.AllowNone = true;
            options.BasePoint = basePoint;
            PromptPointResult result = editor.GetPoint(options);
            if (result.Status == PromptStatus.OK)
            {
                point = result.Value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Opens the polyline by ObjectId in a new transaction, so the polyline must already be in
        /// the database. The bulge goes on the existing vertex before index, so the segment into
        /// the new vertex gets it.
        /// </summary>
        private void AddVertex(Polyline polyline, int index,
            Point2d point, double bulge)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                transaction.GetObject(polyline.ObjectId, OpenMode.ForWrite);
                // Example with direction 1: three vertices and index 3 set the bulge on vertex 2
                // and then insert at 3, so segment 2→3 is the arc. A zero bulge leaves the
                // existing value untouched.
                if (bulge != 0 && index == 0)
                    polyline.SetBulgeAt(0, bulge);
                if (bulge != 0 && index > 0)
                    polyline.SetBulgeAt(index - 1, bulge);
                // With direction 0 the vertex always goes in at 0, whatever index is passed.
                if (direction == 0)
                {
                    polyline.AddVertexAt(0, point, 0, 0, 0);
                }
                else
                {
                    polyline.AddVertexAt(index, point, 0, 0, 0);
                }
                transaction.Commit();
            }
        }
    }
}
