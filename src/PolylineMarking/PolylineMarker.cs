/*
 * Draws markings in the working AutoCAD drawing from polylines, picked points and prompted values.
 * The markings are ticks and rungs between two polylines, bars between a rail and its offset, and
 * command-driven inserts at polyline vertices. It also makes offset copies, fills a boundary with
 * a block grid, inserts a labeled block, and places blocks at random or typed elevations. Every
 * length is scaled by the shared LayerMapper.UnitFactor. Prompts go through Tools.GetXX, whose
 * sentinels Dcancer and Pcancer end the prompt steps or loops. Some methods tag created or source
 * entities with an extension record that holds the entity name under a decoded key.
 */
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using PolylineTools;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using LayerMapping;
using Protection;

namespace PolylineMarking
{
    /// <summary>
    /// Holds no fields, so its methods are independent entry points that can be called in any
    /// order; each one builds its own helpers.
    /// </summary>
    class PolylineMarker
    {
        #region

        /// <summary>
        /// Styles a converted copy of the source, then has the user draw a second polyline. It
        /// walks the outer copy in 2-unit steps, drawing a 1-unit tick and then a rung to the
        /// nearest point of the inner polyline, in turn. With UnitFactor 1 and outer length 9,
        /// there is a tick at 2, a rung at 4, a tick at 6 and a rung at 8; the next step, 10, ends
        /// the loop.
        /// </summary>
        public void DrawWavePattern(Polyline polyline, string entityName)
        {
            PolylineTools.PolylineUtilities utilities = new PolylineTools.PolylineUtilities();
            // Lengths and stations are measured on this converted copy, not on the source
            // polyline.
            Polyline2d outer = utilities.ConvertToPolyline2d(polyline);
            utilities.PromptAndApplyLinetype(outer, 0, false, true,entityName);
            PolylineDrawing.PolylineDrawer drawer = new PolylineDrawing.PolylineDrawer();
            Tools.GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDYfjZSYVcagb9+LgAuAC4ALgAuAC4ALgAuAC4ALgA="));
            Polyline inner = drawer.DrawPolyline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAA0AA=="));
            // If no inner polyline comes back, only the styling of the outer copy remains.
            if (inner == null) return;
            Polyline2d inner2d = utilities.ConvertToPolyline2d(inner);
            utilities.PromptAndApplyLinetype(inner2d, 0, false, true,entityName);
            Point3d outerPoint, innerPoint;
            // The first tick sits one step in from the start, not at distance zero.
            double distance = ((2 * LayerMapper.UnitFactor));
            while (distance <= outer.Length)
            {
                outerPoint = outer.GetPointAtDist(distance);
                // With extension off, the nearest point lies on the inner curve itself, so every
                // rung ends on it.
                innerPoint = inner2d.GetClosestPointTo(outerPoint, false);
                double dx, dy, angle;
                Polyline tick = new Polyline();
                tick.Linetype = ProtectionGuard.DecodeBase64Text("YwBvAG4AdABpAG4AdQBvAHUAcwA=");
                tick.AddVertexAt(0, new Point2d(outerPoint.X, outerPoint.Y), 0, 0, 0);
                // The tick's far end lies 1 unit from the outer point, along the direction that
                // this angle gives.
                angle = Math.PI-PolylineUtilities.GetBearing(outerPoint,innerPoint);
                dx = 1 * LayerMapper.UnitFactor * Math.Cos(angle);
                dy = 1 * LayerMapper.UnitFactor * Math.Sin(angle);
                tick.AddVertexAt(1, new Point2d(outerPoint.X - dx, outerPoint.Y - dy), 0, 0, 0);
                CadTools.DrawingDatabase.AddEntityToCurrentSpace(tick);
                Polyline rung = new Polyline();
                rung.Linetype = ProtectionGuard.DecodeBase64Text("YwBvAG4AdABpAG4AdQBvAHUAcwA=");
                distance += 2 * LayerMapper.UnitFactor;
                // This check keeps GetPointAtDist from being asked for a station past the end, so
                // a run can end on a tick with no rung after it.
                if (distance > outer.Length) return;
                outerPoint = outer.GetPointAtDist(distance);
                innerPoint = inner2d.GetClosestPointTo(outerPoint, false);
                rung.AddVertexAt(0, new Point2d(outerPoint.X, outerPoint.Y), 0, 0, 0);
                rung.AddVertexAt(1, new Point2d(innerPoint.X, innerPoint.Y), 0, 0, 0);
                CadTools.DrawingDatabase.AddEntityToCurrentSpace(rung);
                // Each pass moves 4 units in all: one step for the tick and one for the rung.
                distance += 2 * LayerMapper.UnitFactor;
            }


        }

        /// <summary>
        /// Acts only when entityName equals one decoded name; for any other name it does nothing.
        /// It styles the rail, asks for a gauge, adds an offset rail that gets the same layer and
        /// tag, then draws a wide two-point polyline across the rails every 10 units, starting at
        /// 5.
        /// </summary>
        public void DrawArrowheads(Polyline polyline, string entityName)
        {
            double gauge;
            PolylineTools.PolylineUtilities utilities = new PolylineTools.PolylineUtilities();
            Polyline2d rail, offsetRail;
            Point3d railPoint, offsetPoint;
            double distance, dx, dy, angle;
            Polyline arrow;

            if (entityName == ProtectionGuard.DecodeBase64Text("nU/Ua4tPwZTvjQ=="))
            {
                    rail = utilities.ConvertToPolyline2d(polyline);
                    utilities.PromptAndApplyLinetype(rail, 0, false, true,ProtectionGuard.DecodeBase64Text("nU/Ua4tPwZTvjQ=="));
                    // Offers 1.435 as the default; the value is used as the offset distance, and
                    // its sign picks the side.
                    gauge = Tools.GetXX.GetDouble(ProtectionGuard.DecodeBase64Text("CgCTj2VRvVumXigA/lZil1VTTU8pAAz/5l0tACAA81MrADoAIAA8ADEALgA0ADMANQA+AA=="), 1.435);
                    // A cancel ends here, with the rail converted and styled but no second rail.
                    if (gauge == Tools.GetXX.Dcancer) return;
                    // Only the first curve that the offset returns is used.
                    offsetRail = rail.GetOffsetCurves(gauge)[0] as Polyline2d;
                    offsetRail.Layer = rail.Layer;
                    CadTools.DrawingDatabase.AddEntityToCurrentSpace(offsetRail);
                    utilities.TagEntityName(offsetRail, ProtectionGuard.DecodeBase64Text("nU/Ua4tPwZTvjQ=="));
                    // For a rail 27 units long with UnitFactor 1, bars are drawn at 5, 15 and 25.
                    distance = ((5 * LayerMapper.UnitFactor));
                    while (distance <= rail.Length)
                    {
                        railPoint = rail.GetPointAtDist(distance);
                        // With extension on, the closest point may fall on the offset curve's
                        // extension near the rail ends.
                        offsetPoint = offsetRail.GetClosestPointTo(railPoint, true);
                        angle = Math.PI - PolylineUtilities.GetBearing(railPoint, offsetPoint);
                        arrow = new Polyline();
                        dx = 0.6 * LayerMapper.UnitFactor * Math.Cos(angle);
                        dy = 0.6 * LayerMapper.UnitFactor * Math.Sin(angle);
                        // Start and end widths of 0.4 units make the single segment a
                        // 0.4-unit-wide bar; this end is moved 0.6 units from the rail point.
                        arrow.AddVertexAt(0, new Point2d(railPoint.X + dx, railPoint.Y + dy), 0, 0.4 * LayerMapper.UnitFactor, 0.4 * LayerMapper.UnitFactor);
                        // The bearing is reversed, so the offset-side end is moved 0.6 units along
                        // the opposite bearing.
                        angle = Math.PI - PolylineUtilities.GetBearing(offsetPoint, railPoint);
                        dx = 0.6 * LayerMapper.UnitFactor * Math.Cos(angle);
                        dy = 0.6 * LayerMapper.UnitFactor * Math.Sin(angle);
                        // Inserting again at index 0 pushes the rail-side vertex to index 1.
                        arrow.AddVertexAt(0, new Point2d(offsetPoint.X + dx, offsetPoint.Y + dy), 0, 0.4 * LayerMapper.UnitFactor, 0.4 * LayerMapper.UnitFactor);
                        CadTools.DrawingDatabase.AddEntityToCurrentSpace(arrow);
                        distance += 10 * LayerMapper.UnitFactor;
                    }

            }

        }

        /// <summary>
        /// Treats the polyline as closed. At each vertex it runs a command with decoded arguments,
        /// the vertex, UnitFactor and a rotation; then it stores entityName on the polyline. In a
        /// 4-vertex polyline, vertex 0 takes vertex 3 as previous, and vertex 3 takes vertex 0 as
        /// next.
        /// </summary>
        public void MarkSegmentsWithXData(Polyline polyline, string entityName)
        {
            double bearing;
            PolylineTools.PolylineUtilities utilities = new PolylineTools.PolylineUtilities();
            // Starting from the last vertex gives vertex 0 its neighbour on the closing side.
            Point3d previous = polyline.GetPoint3dAt(polyline.NumberOfVertices - 1);
            Point3d current, next;
            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                current = polyline.GetPoint3dAt(i);
                
                if (i+1==polyline.NumberOfVertices) next=polyline.GetPoint3dAt(0);
                else next=polyline.GetPoint3dAt(i+1);
               
                // Adds half the clockwise angle at the current vertex, between the incoming and
                // outgoing edges, to the bearing of the outgoing edge.
                bearing = PolylineUtilities.GetBearing(current, next) + utilities.AngleClockwise(previous, current, next) / 2;
                // The negated angle is joined to a decoded suffix, so the rotation goes in as one
                // string argument.
                PlotSettings.CommandRunner.RunCommand(false,
                 ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), ProtectionGuard.DecodeBase64Text("eAAxADAA"), current, LayerMapper.UnitFactor, -bearing + ProtectionGuard.DecodeBase64Text("cgA="));
               
                // The previous vertex is updated only after the command has run for the current
                // one.
                previous = polyline.GetPoint3dAt(i);
            }
            
            ResultBuffer xdata = new ResultBuffer(
                new TypedValue((int)DxfCode.Text, entityName));
            // The one-value buffer is stored on the source polyline under the decoded key.
            CadTools.DrawingDatabase.SetExtensionRecord(polyline.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), xdata);
        }

        /// <summary>
        /// Works on the first four vertices only. It runs the vertex command at each corner, then
        /// erases the source and redraws it as four separate lines. Sides BC and DA keep the source
        /// linetype and get the tag; sides AB and CD are drawn, with a decoded linetype, only when
        /// drawEnds is set.
        /// </summary>
        public void DrawRectangleSides(Polyline polyline, string entityName, bool drawEnds)
        {
            double rotation;
            PolylineTools.PolylineUtilities utilities = new PolylineTools.PolylineUtilities();
            
            // The first corner's previous point is the polyline's last vertex, which is vertex 3
            // when there are exactly four.
            Point3d pointA = polyline.GetPoint3dAt(polyline.NumberOfVertices - 1);
            Point3d pointB, pointC;
            for (int i = 0; i < 4; i++)
            {
                pointB = polyline.GetPoint3dAt(i);
                if (i + 1 == 4) pointC = polyline.GetPoint3dAt(0);
                else pointC = polyline.GetPoint3dAt(i + 1);
                // Subtracts π, so the result is turned half a turn from the angle that
                // MarkSegmentsWithXData computes.
                rotation = PolylineUtilities.GetBearing(pointB, pointC) + utilities.AngleClockwise(pointA, pointB, pointC) / 2 - Math.PI;
                PlotSettings.CommandRunner.RunCommand(false,
                 ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), ProtectionGuard.DecodeBase64Text("eAAxADAA"), pointB, LayerMapper.UnitFactor, -rotation + ProtectionGuard.DecodeBase64Text("cgA="));
                pointA = polyline.GetPoint3dAt(i);
            }
            // The corners are read again here, before the source is erased below.
            pointA = polyline.GetPoint3dAt(0);
            pointB = polyline.GetPoint3dAt(1);
            pointC = polyline.GetPoint3dAt(2);
            Point3d pointD = polyline.GetPoint3dAt(3);
            CadTools.DrawingDatabase.EraseEntity(polyline.ObjectId);
            if (drawEnds)
            {
                Line sideAB = new Line();
                sideAB.StartPoint = pointA;
                sideAB.EndPoint = pointB;
                // The end lines take a decoded linetype of their own, not the source's.
                sideAB.Linetype = ProtectionGuard.DecodeBase64Text("eAA2AA==");
                CadTools.DrawingDatabase.AddEntityToCurrentSpace(sideAB);
                Line sideCD = new Line();
                sideCD.StartPoint = pointC;
                sideCD.EndPoint = pointD;
                sideCD.Linetype = ProtectionGuard.DecodeBase64Text("eAA2AA==");
                CadTools.DrawingDatabase.AddEntityToCurrentSpace(sideCD);
            }
            Line sideBC = new Line();
            sideBC.StartPoint = pointB;
            sideBC.EndPoint = pointC;
            sideBC.Linetype = polyline.Linetype;
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(sideBC);
            Line sideDA = new Line();
            sideDA.StartPoint = pointD;
            sideDA.EndPoint = pointA;
            sideDA.Linetype = polyline.Linetype;
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(sideDA);
            ResultBuffer xdata = new ResultBuffer(
                new TypedValue((int)DxfCode.Text, entityName));
            // The same buffer tags both kept sides; the end lines get no tag.
            CadTools.DrawingDatabase.SetExtensionRecord(sideDA.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), xdata);
            CadTools.DrawingDatabase.SetExtensionRecord(sideBC.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), xdata);

        }

        /// <summary>
        /// Tags the source, then asks for an opening. Each decoded mode value picks one behaviour.
        /// The first makes repeated whole-polyline offsets. The second makes one offset at the
        /// opening, a base line joining the two first vertices, and copies of that line. A mode
        /// that matches neither only tags and prompts.
        /// </summary>
        public void DrawOffsetCopies(Polyline polyline, double spacing, string mode, string entityName)
        {
            ResultBuffer xdata = new ResultBuffer(new TypedValue((int)DxfCode.Text, entityName));
            CadTools.DrawingDatabase.SetExtensionRecord(polyline.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), xdata);
            double opening = Tools.GetXX.GetDouble(ProtectionGuard.DecodeBase64Text("CgCTj2VR8FM2lr1bpl4oAP5WYpdVU01PKQAM/+ZdLQAgAPNTKwA6AA=="));
            // A cancel draws nothing and keeps the source.
            if (opening == Tools.GetXX.Dcancer) return;
            // An opening of zero erases the already tagged source and draws nothing.
            if (opening == 0)
            {
                CadTools.DrawingDatabase.EraseEntity(polyline.ObjectId);
                return;
            }
            if (mode == ProtectionGuard.DecodeBase64Text("VQA="))
            {
                PolylineTools.PolylineUtilities utilities = new PolylineUtilities();
                Polyline offsetCurve = null;
                double offset = 0;
                // Offsets grow by spacing, on the opening's side, until the next one would go
                // beyond the opening. With spacing 1, UnitFactor 1 and opening 3.5, copies are made
                // at 1, 2 and 3; with opening -3.5, at -1, -2 and -3.
                while (Math.Abs(offset) <= Math.Abs(opening))
                {
                    offset += Math.Sign(opening) * spacing * LayerMapper.UnitFactor;
                    if (Math.Abs(offset) > Math.Abs(opening)) return;
                    // Every copy is offset from the source, by the running total, not from the
                    // copy before it.
                    offsetCurve = polyline.GetOffsetCurves(offset)[0] as Polyline;
                    CadTools.DrawingDatabase.AddEntityToCurrentSpace(offsetCurve);
                    CadTools.DrawingDatabase.SetExtensionRecord(offsetCurve.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), xdata);
                }
            }

            if (mode == ProtectionGuard.DecodeBase64Text("SAA="))
            {
                // The first segment, from vertex 0 to vertex 1, sets the length that limits the
                // line copies.
                Point3d start = polyline.GetPoint3dAt(0);
                Point3d end = polyline.GetPoint3dAt(1);
                PolylineTools.PolylineUtilities utilities = new PolylineUtilities();
                double length = utilities.Distance(start, end);
                Polyline offsetCurve;
                // If the offset fails, the method returns with the source tagged and nothing
                // drawn.
                try
                {
                    offsetCurve = polyline.GetOffsetCurves(opening)[0] as Polyline;
                }
                catch
                {
                    return;
                }
                CadTools.DrawingDatabase.AddEntityToCurrentSpace(offsetCurve);
                CadTools.DrawingDatabase.SetExtensionRecord(offsetCurve.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), xdata);
                Line baseLine = new Line();
                baseLine.StartPoint = start;
                // The base line joins the source's first vertex to the offset curve's first
                // vertex; it gets no tag.
                baseLine.EndPoint = offsetCurve.GetPoint3dAt(0);
                CadTools.DrawingDatabase.AddEntityToCurrentSpace(baseLine);
                
                double offset = 0;
                // The step grows in size by spacing times UnitFactor and is negated for a negative
                // opening. With spacing 1, UnitFactor 1, length 3.5 and opening -2, copies are
                // made at -1, -2 and -3, and the step to 4 returns.
                while (Math.Abs(offset) < length)
                {
                    offset += spacing * LayerMapper.UnitFactor;
                    if (opening < 0) offset = -offset;
                    if (Math.Abs(offset) >= length) return;
                    Line copyLine=baseLine.GetOffsetCurves(offset)[0] as Line;
                    CadTools.DrawingDatabase.AddEntityToCurrentSpace(copyLine);
                    // Flipping the sign back keeps the running total positive for the next
                    // addition.
                    if (opening < 0) offset=-offset;
                }
            }
        }

        /// <summary>
        /// Uses one transaction. It makes sure the block exists, builds candidate points over the
        /// boundary's extents, and makes the layer current if the drawing has it. It then inserts a
        /// scaled block at each candidate that lies inside the boundary, restyles the boundary and
        /// commits.
        /// </summary>
        public void InsertBlockGrid(bool staggered, string layerName, string blockName, Polyline boundary,
            double spacingX, double spacingY, string linetype)
        {
            Database database = HostApplicationServices.WorkingDatabase;
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                // If the block can't be loaded, leaving the using block disposes the transaction
                // without a commit, before anything has been added.
                if (!blockTable.Has(blockName))
                {
                    if (!CadTools.DrawingDatabase.LoadBlockFile(blockName))
                        return;
                }
                Point3dCollection points = new Point3dCollection();
                
                Point3d minPoint = boundary.GeometricExtents.MinPoint;
                Point3d maxPoint = boundary.GeometricExtents.MaxPoint;
                // Spacings become drawing units here, so the grid steps below use the scaled
                // values.
                spacingX = spacingX * LayerMapper.UnitFactor;
                spacingY = spacingY * LayerMapper.UnitFactor;
                if (!staggered)
                {
                    // The start corner is rounded down to a multiple of 100. For example, (1234.5,
                    // 987) becomes (1200, 900) and (-150, 50) becomes (-200, 0), so separate
                    // unstaggered grids line up.
                    minPoint = new Point3d(Math.Floor(minPoint.X / 100) * 100, Math.Floor(minPoint.Y / 100) * 100, 0);
                }
                // Grid points start at the extents' minimum corner, which is rounded only for
                // unstaggered grids.
                double x = minPoint.X;
                double y = minPoint.Y;
                int column = 1;
                while (x <= maxPoint.X)
                {
                    // Each column's starting point (the corner, or the half-step point of a
                    // shifted column) is added here. The inner loop then adds points after
                    // stepping y.
                    points.Add(new Point3d(x, y, 0));
                    // A point is added after each step, so each column ends with the first point
                    // past maxPoint.Y. With minimum 0, maximum 25 and spacing 10, the points are
                    // 0, 10, 20 and 30, and the boundary test drops the extras.
                    while (y <= maxPoint.Y)
                    {
                        // Staggered columns step twice the spacing, so that shifted columns can
                        // fill the rows between.
                        if (staggered) y += spacingY * 2;
                        if (!staggered) y += spacingY;
                        points.Add(new Point3d(x, y, 0));
                    }
                    y = minPoint.Y;
                    if (staggered)
                    {
                        // The shift set here applies to the next column. Columns 1 and 2 start at
                        // the minimum, column 3 one spacing up, column 4 at the minimum, column 5
                        // shifted again.
                        if (column % 2 == 0)
                        {
                            x += spacingX;
                            y += spacingY;
                        }
                        else x += spacingX;
                    }
                    if (!staggered) x += spacingX;
                    column++;
                }
                LayerTable layerTable = transaction.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;
                ObjectId layerId = ObjectId.Null;
                // The layer is made current only if it already exists, and only then are the
                // blocks and boundary put on it: a layer name the drawing lacks cannot be assigned,
                // so they stay on the current layer.
                if (layerTable.Has(layerName))
                {
                    layerId = layerTable[layerName];
                    database.Clayer = layerId;

                }
                PolylineTools.PolylineUtilities utilities = new PolylineUtilities();
                foreach (Point3d point in points)
                {
                    // Only candidates that IsPointInPolygon accepts get a block.
                    if (utilities.IsPointInPolygon(point, boundary))
                    {
                        BlockReference reference = new BlockReference(point, blockTable[blockName]);
                        reference.ScaleFactors = new Scale3d(LayerMapper.UnitFactor, LayerMapper.UnitFactor, LayerMapper.UnitFactor);
                        // Staggered grids are rotated by BaseOffset; unstaggered ones keep
                        // rotation 0.
                        if (staggered) reference.Rotation = LayerMapper.BaseOffset;
                        if (!layerId.IsNull) reference.Layer = layerName;

                        ((BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(reference);
                        transaction.AddNewlyCreatedDBObject(reference, true);
                    }
                }
                // The boundary is opened for write in this transaction, so its layer and linetype
                // can change.
                boundary = (Polyline)transaction.GetObject(boundary.ObjectId, OpenMode.ForWrite);
                if (!layerId.IsNull) boundary.Layer = layerName;
                // The linetype is set whether or not the layer exists.
                boundary.Linetype = linetype;
                transaction.Commit();
            }
        }




        /// <summary>
        /// Makes sure the block exists and makes the layer current if the drawing has it, then
        /// commits. It then runs the insert command, with the block name, the picked point,
        /// UnitFactor as both scales and a BaseOffset rotation string, at each pick until the pick
        /// is cancelled.
        /// </summary>
        public void InsertMarkersAtPicks(string layerName, string blockName)
        {
            Database database = HostApplicationServices.WorkingDatabase;
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (!blockTable.Has(blockName))
                {
                    if (!CadTools.DrawingDatabase.LoadBlockFile(blockName))
                    {
                        // If loading fails, the commit ends the transaction with nothing changed,
                        // and the method returns.
                        transaction.Commit();
                        return;
                    }
                }
                LayerTable layerTable = transaction.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;

                ObjectId layerId = ObjectId.Null;
                if (layerTable.Has(layerName))
                {
                    layerId = layerTable[layerName];
                    database.Clayer = layerId;

                }
                // Committing before the loop puts the current-layer change in effect while the
                // commands run.
                transaction.Commit();
            }
            // Only a cancelled pick ends this loop.
            while (true)
            {
                Point3d point = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("uXA6AA=="));
                if (point == Tools.GetXX.Pcancer) return;
                PlotSettings.CommandRunner.RunCommand(false,
                ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), blockName, point, LayerMapper.UnitFactor, LayerMapper.UnitFactor, LayerMapper.BaseOffset+ProtectionGuard.DecodeBase64Text("cgA="));
                
            }
            
        }
        

        /// <summary>
        /// Inserts a scaled block at the position, raised to the elevation. It adds a label text
        /// above, an elevation text below and an underline to the right, all on layerName in the
        /// current space, and commits them in one transaction.
        /// </summary>
        public void InsertLabeledBlock(string layerName, string blockName, Point3d position, double textHeight, string label, double elevation)
        {
            Database database = HostApplicationServices.WorkingDatabase;
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (!blockTable.Has(blockName))
                {
                    if (!CadTools.DrawingDatabase.LoadBlockFile(blockName))
                        return;
                }
                // Only the block carries the elevation as Z; the texts and the line sit at Z 0.
                BlockReference reference = new BlockReference(new Point3d(position.X, position.Y, elevation), blockTable[blockName]);
                reference.ScaleFactors = new Scale3d(LayerMapper.UnitFactor, LayerMapper.UnitFactor, LayerMapper.UnitFactor);
                // The layer is set by name, without the existence check that InsertBlockGrid
                // makes.
                reference.Layer = layerName;
                DBText labelText = new DBText();
                DBText elevationText = new DBText();
                elevationText.Height = labelText.Height = textHeight * LayerMapper.UnitFactor;
                elevationText.WidthFactor = labelText.WidthFactor = 0.8;
                elevationText.Layer = labelText.Layer = layerName;

                labelText.TextString = label;
                // The offsets 3 and 1 are not scaled by UnitFactor, while the text height is.
                labelText.Position = new Point3d(position.X + 3, position.Y + 1, 0);
                elevationText.TextString = elevation.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA=="));
                // With text height 2.5, UnitFactor 1 and position Y 100, the elevation text sits
                // at Y 97.
                elevationText.Position = new Point3d(position.X + 3, position.Y - textHeight * LayerMapper.UnitFactor - 0.5, 0);
                // The length estimates the text width plus margin. For 8 characters at height 2.5,
                // 8·2.5·0.8+2 gives 18, so the underline runs from X+2 to X+18.
                double lineLength = elevationText.TextString.Length * textHeight * LayerMapper.UnitFactor * 0.8 + 2;

                Line underline = new Line();
                underline.Layer = layerName;
                underline.StartPoint = new Point3d(position.X + 2, position.Y, 0);
                underline.EndPoint = new Point3d(position.X + lineLength, position.Y, 0);

                ((BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(labelText);
                transaction.AddNewlyCreatedDBObject(labelText, true);
                ((BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(elevationText);
                transaction.AddNewlyCreatedDBObject(elevationText, true);
                ((BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(underline);
                transaction.AddNewlyCreatedDBObject(underline, true);
                ((BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(reference);
                transaction.AddNewlyCreatedDBObject(reference, true);
                transaction.Commit();
            }


        }




        /// <summary>
        /// When mode equals a decoded value, first scales all the entities about the origin by
        /// scale/ScaleFactor. It then fixes each entity: it sets the linetype scale of linear types
        /// and divides widths, text heights and shape sizes by that ratio. For example, scale 500
        /// with ScaleFactor 1000 gives a ratio of 0.5, so a text height of 2.5 becomes 5.
        /// </summary>
        public void ScaleEntities(ObjectId[] ids, string mode, double scale)
        {
            // Only a null array returns early; an empty one still opens and commits an empty
            // transaction.
            if (ids == null) return;
            double unit = LayerMapper.UnitFactor;
            double ratio = scale / LayerMapper.ScaleFactor;
            if (mode == ProtectionGuard.DecodeBase64Text("UwBDAFMA"))
            {
                // This runs before the transaction below, so the changes made per entity apply on
                // top of the scaled geometry.
                CadTools.DrawingDatabase.ScaleEntities(ids, new Point3d(0, 0, 0), ratio);
            }
            Database database = HostApplicationServices.WorkingDatabase;
            Transaction transaction = database.TransactionManager.StartTransaction();

            foreach (ObjectId id in ids)
            {
                Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForWrite);
                // The linetype scale is set to UnitFactor itself, not changed by the ratio.
                if (entity is Polyline || entity is Polyline2d || entity is Polyline3d || entity is Line)
                    entity.LinetypeScale = unit;
                if (entity is Polyline)
                {
                    Polyline polyline = entity as Polyline;
                    polyline.ConstantWidth = polyline.ConstantWidth / ratio;
                }
                if (entity is Polyline2d)
                {
                    Polyline2d polyline2d = entity as Polyline2d;
                    polyline2d.ConstantWidth = polyline2d.ConstantWidth / ratio;
                }
                if (entity is BlockReference)
                {
                    BlockReference reference = entity as BlockReference;
                    // Block scale is set to absolute values, UnitFactor in X and Y and 1 in Z, not
                    // divided by the ratio.
                    reference.ScaleFactors = new Scale3d(unit, unit, 1);
                }
                if (entity is DBText)
                {
                    DBText text = entity as DBText;
                    text.Height = text.Height / ratio;
                }
                if (entity is MText)
                {
                    MText mtext = entity as MText;
                    mtext.TextHeight = mtext.TextHeight / ratio;
                }
                if (entity is Shape)
                {
                    Shape shape = entity as Shape;
                    shape.Size = shape.Size / ratio;
                }
            }
            transaction.Commit();
            transaction.Dispose();
        }



        /// <summary>
        /// Asks for a mode, with 1 as the default, and for mode 2 an upper and a lower bound. It
        /// then inserts a decoded block with one attribute at each picked point, using as Z a
        /// random elevation in mode 2 or a typed elevation in mode 1.
        /// </summary>
        public void InsertRandomPoints()
        {
            double mode = Tools.GetXX.GetDouble(ProtectionGuard.DecodeBase64Text("eWLPkdiPL2ZVUypOoFLGWx//MQA9AFVTKk4b/zIAPQB5Ys+RIAA8ADEAPgA="),1);
            // Only modes 1 and 2 give an elevation, so any other answer ends like a cancel.
            if (mode == Tools.GetXX.Dcancer || (mode != 1 && mode != 2)) return;
            double upperBound = 0, lowerBound = 0;
            if (mode == 2)
            {
                // The upper bound is asked first. Random.Next throws when its lower argument is
                // greater than its upper one, so the lower bound must not exceed the upper bound.
                upperBound = Tools.GetXX.GetDouble(ProtectionGuard.DecodeBase64Text("k49lUY+WOmcDXr6L2JoLeoR2AGcnWQOD9FY8UA=="));
                if (upperBound == Tools.GetXX.Dcancer) return;
                lowerBound = Tools.GetXX.GetDouble(ProtectionGuard.DecodeBase64Text("k49lUY+WOmcDXr6L2JoLeoR2AGcPXAOD9FY8UA=="));
                if (lowerBound == Tools.GetXX.Dcancer) return;
            }
            
            Point3d point = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CZDpYrlw"));
            string elevationText = "";
            Random random=new Random();
            while (point != Tools.GetXX.Pcancer)
            {
                if (mode == 2)
                {
                    // The bounds are scaled by 100 and truncated, and the upper bound is
                    // exclusive. Lower 10.5 and upper 12 give 1050 to 1199, that is 10.50 to
                    // 11.99.
                    int value=random.Next((int)(lowerBound * 100), (int)(upperBound * 100));
                    elevationText = (value /100.00).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAA="));
                }
                if (mode == 1)
                {
                    // In mode 1 the typed value is formatted with the same decoded format as in
                    // mode 2.
                    elevationText = Tools.GetXX.GetDouble(ProtectionGuard.DecodeBase64Text("k49lUdiaC3o8UBr/")).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAA="));
                }
                // If the formatted text equals a decoded string, the method ends before this point
                // gets a block.
                if (elevationText == ProtectionGuard.DecodeBase64Text("MQAyADMANAA1ADYANwA4ADkALgAxADIA")) return;
                // Z is parsed back from the formatted text, so it matches the attribute to the
                // format's precision.
                point = new Point3d(point.X, point.Y, double.Parse(elevationText));
                // Inserts with X and Y scale UnitFactor, Z scale 1 and rotation BaseOffset, and
                // writes the elevation text as the attribute's value.
                CadTools.DrawingDatabase.InsertBlockWithAttribute(ProtectionGuard.DecodeBase64Text("ZwBjAGQA"), ProtectionGuard.DecodeBase64Text("ZwBjADIAMAAwAA=="), point, new Scale3d(LayerMapper.UnitFactor, LayerMapper.UnitFactor, 1), LayerMapper.BaseOffset, ProtectionGuard.DecodeBase64Text("SABlAGkAZwBoAHQA"), elevationText);
                // Asks for the next point; a cancelled pick ends the loop.
                point = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CZDpYrlw"));
            }
            
        }
        #endregion 
    }
}
