/*
 * Runs an interactive AutoCAD jig that builds a polyline vertex by vertex in the plane of the
 * current UCS. Sampler reads either a cursor point, which it stores in mPt, or a keyword, which
 * runs an action. Update then writes mPt and the arc-or-line bulge into the last vertex, which is
 * the one that follows the cursor. AddVertex appends a new trailing vertex to be dragged, and
 * GetEntity hands the polyline back. The keyword actions work out a point from the last two
 * vertices with azimuth and right-angle geometry, then push it through Update themselves.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Protection;

namespace PolylineJigs
{
    class PolylineDrawJig : EntityJig
    {
        /// <summary>
        /// Bulge is the tangent of a quarter of a segment's included angle, so 0.5 gives a
        /// counterclockwise arc of about 106.3 degrees.
        /// </summary>
        const double ALPHA = 0.5;
        /// <summary>
        /// Latest target for the trailing vertex, set by Sampler or by a keyword action and read by
        /// Update.
        /// </summary>
        Point3d mPt;
        /// <summary>
        /// Polyline vertices are 2D coordinates in the polyline's own plane, so Update converts mPt
        /// through this plane.
        /// </summary>
        Plane mPlane;
        /// <summary>
        /// Arc mode. It decides the bulge that Update gives the trailing vertex, so later segments
        /// keep the mode.
        /// </summary>
        bool isArc = false;

        public PolylineDrawJig(Matrix3d ucs)
            : base(new Polyline())
        {

            // The plane passes through the world origin, and only its normal follows the UCS.
            Point3d origin = new Point3d(0, 0, 0);
            Vector3d normal = new Vector3d(0, 0, 1);

            normal = normal.TransformBy(ucs);
            mPlane = new Plane(origin, normal);

            Polyline acPoly = Entity as Polyline;
            acPoly.SetDatabaseDefaults();
            acPoly.Normal = normal;
            // Seeds the first vertex at (0,0), which Update then moves to the cursor.
            AddVertex();
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions();

            // With NullResponseAccepted, pressing Enter gives a status that is neither OK nor
            // Keyword, so it falls to the default branch and ends the jig.
            jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates |
                     UserInputControls.NullResponseAccepted |
                     UserInputControls.NoNegativeResponseAccepted);


            // 设置提示语
            Polyline acPoly = Entity as Polyline;
            // Only the first point is being placed, so there is no segment yet for the keywords to
            // act on, and none are offered.
            if (acPoly.NumberOfVertices == 1)
            {
                jigOpts.Message = ProtectionGuard.DecodeBase64Text("CgAsewBOuXA6ACAA");
            }
            else if (acPoly.NumberOfVertices > 1)
            {
                // From here on there are at least two vertices, which the keyword actions need
                // because they read vertices N-2 and N-1.
                jigOpts.Message = ProtectionGuard.DecodeBase64Text("CgALTgBOuXAWYlsA9Ha/figATAApAC8AJ18oAEEAKQAvAK5f/Fu/figAVwApAC8A0mNlUblwKABTACkALwD2XjhPKABFACkALwBPUPt5uXAoAFAAKQAvAJSWAE65cCgASgApAC8AlJa5cO2VCFQoAEcAKQAvAO2VCFQoAEMAKQAvAGJjEVQoAEgAKQAvAN5WAJAoAFUAKQBdAA==");

                // Each keyword text is decoded here, and the comparisons below decode the same
                // text, so the two lists must stay in step.
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("VQBuAGQAbwA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("TABpAG4AZQA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("QQByAGMA"));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("VwA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("UwA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("RQA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("UAA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("SgA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("RwA="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("QwBsAG8AcwBlAA=="));
                jigOpts.Keywords.Add(ProtectionGuard.DecodeBase64Text("SAA="));
            }
            else
                return SamplerStatus.Cancel;
            PromptPointResult res = prompts.AcquirePoint(jigOpts);

            switch (res.Status)
            {
                case PromptStatus.Keyword:
                    {
                        string sKeyWord = res.StringResult;

                        if (sKeyWord == ProtectionGuard.DecodeBase64Text("QQByAGMA"))
                        {
                            SetPolyStatus(true);
                        }
                        else if (sKeyWord == ProtectionGuard.DecodeBase64Text("TABpAG4AZQA="))
                        {
                            SetPolyStatus(false);
                        }
                        else if (sKeyWord == ProtectionGuard.DecodeBase64Text("VQBuAGQAbwA="))
                        {
                            UndoLastVertex();
                        }
                        else if (sKeyWord == ProtectionGuard.DecodeBase64Text("VwA="))
                            DrawByAngleAndDistance();
                        else if (sKeyWord == ProtectionGuard.DecodeBase64Text("SgA="))
                            DrawByPerpendicularPoint();
                        else if (sKeyWord == ProtectionGuard.DecodeBase64Text("RwA="))
                        {
                            // Closing finishes the shape, so the jig is ended with Cancel rather
                            // than dragged further.
                            CloseSquare();
                            return SamplerStatus.Cancel;
                        }

                        // Keywords that are listed but not matched above reach this line too, and
                        // do nothing but return OK.
                        return SamplerStatus.OK;
                    }

                case PromptStatus.OK:

                    // An unchanged cursor point returns NoChange, which saves a redraw.
                    if (mPt == res.Value)
                    {
                        return SamplerStatus.NoChange;
                    }
                    mPt = res.Value;
                    return SamplerStatus.OK;
                default:
                    return SamplerStatus.Cancel;
            }
        }

        protected override bool Update()
        {
            // 设置 动态显示
            Polyline acPoly = Entity as Polyline;

            // The trailing vertex, N-1, is always the one moved to the cursor.
            acPoly.SetPointAt(acPoly.NumberOfVertices - 1, mPt.Convert2d(mPlane));

            // A vertex's bulge shapes the segment from it to the next vertex, so this sets the
            // kind of segment drawn after a vertex is appended.
            if (isArc)
            {
                acPoly.SetBulgeAt(acPoly.NumberOfVertices - 1, ALPHA);
            }
            else
            {
                acPoly.SetBulgeAt(acPoly.NumberOfVertices - 1, 0);
            }

            // Returning true tells the jig the entity changed and must be redrawn.
            return true;
        }

        public Entity GetEntity()
        {
            return Entity;
        }

        public void AddVertex()
        {
            Polyline acPoly = Entity as Polyline;
            // Appends at (0,0) with zero bulge and widths, and the next Update moves it into
            // place.
            acPoly.AddVertexAt(acPoly.NumberOfVertices, new Point2d(0, 0), 0, 0, 0);
        }

        internal void UndoLastVertex()//撤销
        {
            Polyline acPoly = Entity as Polyline;
            // Removes the trailing vertex, so the vertex before it becomes the one that follows
            // the cursor.
            if (acPoly.NumberOfVertices > 0)
            {
                acPoly.RemoveVertexAt(acPoly.NumberOfVertices - 1);
            }
            // The bulge on the segment that now ends at the trailing vertex restores arc mode, so
            // a nonzero bulge turns it back on. With fewer than two vertices left, isArc keeps its
            // value.
            if (acPoly.NumberOfVertices >= 2)
            {
                double currentBulge = acPoly.GetBulgeAt(acPoly.NumberOfVertices - 2);
                isArc = (currentBulge == 0 ? false : true);
            }
        }

        /// <summary>
        /// Sets arc (ALPHA) or straight (0) for the segment ending at the moving vertex and for
        /// the segments drawn after it.
        /// </summary>
        private void SetPolyStatus(bool arc)
        {
            isArc = arc;
            double dBulge = 0;
            if (arc)
                dBulge = ALPHA;

            Polyline acPoly = Entity as Polyline;
            // Index N-2 starts the segment that ends at the dragged vertex. With only one vertex,
            // just the mode changes.
            if (acPoly.NumberOfVertices >= 2)
                acPoly.SetBulgeAt(acPoly.NumberOfVertices - 2, dBulge);
        }

        /// <summary>
        /// Asks for an angle in D.MMSS form and then a distance, and moves the trailing vertex to
        /// that polar point. The angle is measured clockwise from the direction that runs from
        /// vertex N-1 back to N-2.
        /// </summary>
        void DrawByAngleAndDistance()//按角度和距离指定下一点
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptDoubleOptions pdo = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VR0ommXg=="));
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            // A zero angle counts as a cancel as well, and so does a zero distance below.
            if (pdr.Status == PromptStatus.Cancel || pdr.Value == 0)
            {
                ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCuX/xbv34AkPpRIQA="));
                return;
            }
            if (pdr.Status == PromptStatus.OK)
            {
                PromptDoubleOptions pdoEnd = new PromptDoubleOptions(ProtectionGuard.DecodeBase64Text("CgCTj2VR3Y27eQ=="));
                PromptDoubleResult pdrEnd = ed.GetDouble(pdoEnd);
                if (pdrEnd.Status == PromptStatus.Cancel || pdrEnd.Value == 0)
                {
                    ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCuX/xbv34AkPpRIQA="));
                    return;
                }
                if (pdrEnd.Status == PromptStatus.OK)
                {
                    Polyline acPoly = Entity as Polyline;

                    #region Secondary X,Y determination for relative polar point
                    Point3d lastseg = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1);//倒数第一个点
                    Point3d secondseg = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2);//倒数第二个点，前一点
                    // This vector points from the trailing vertex back toward the one before it.
                    double secondaryX = secondseg.X - lastseg.X;
                    double secondaryY = secondseg.Y - lastseg.Y;
                    #endregion

                    // For example, with vertex N-2 at (0,0) and N-1 at (0,10), the back direction
                    // gives azimuth π. An input of 90 adds π/2, making 3π/2. A distance of 5 then
                    // gives (-5,10).
                    double dAngle = Azimuth(secondaryY, secondaryX) + DmsToRadians(pdr.Value);
                    // Azimuths run clockwise from +Y, so sine gives the X offset and cosine gives
                    // the Y offset.
                    secondaryX = lastseg.X + pdrEnd.Value * Math.Sin(dAngle);
                    secondaryY = lastseg.Y + pdrEnd.Value * Math.Cos(dAngle);
                    mPt = new Point3d(secondaryX, secondaryY, 0);
                    Update();
                }
            }
        }

        /// <summary>
        /// Takes a picked point P and makes two vertices. The first is a corner reached by turning
        /// 90 degrees at vertex N-1 toward P's side of the base line N-2→N-1. The second is P
        /// itself, so the corner-to-P leg runs parallel to the base line.
        /// </summary>
        void DrawByPerpendicularPoint()//按垂足指定下一点
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptPointOptions ppo = new PromptPointOptions(ProtectionGuard.DecodeBase64Text("CgD+YtZTuXA="));
            PromptPointResult ppr = ed.GetPoint(ppo);
            if (ppr.Status == PromptStatus.Cancel)
            {
                ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCUlgBOuXAAkPpRIQA="));
                return;
            }
            if (ppr.Status == PromptStatus.OK)
            {
                Polyline acPoly = Entity as Polyline;

                double dSide = CrossProduct(ppr.Value, acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2), acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1));
                double dTurn = 0;
                // P to the right of N-2→N-1 gives a positive side value, and adding 3π/2 to the
                // back azimuth points right. A negative value adds π/2, which points left.
                if (dSide > 0)
                {
                    dTurn = 3 * Math.PI / 2;
                }
                if (dSide < 0)
                {
                    dTurn = Math.PI / 2;
                }

                double dBaseLen = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2).DistanceTo(acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1));
                // Two vertices at one place give no line to set off from.
                if (dBaseLen == 0)
                {
                    ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCUlgBOuXAAkPpRIQA="));
                    return;
                }
                double dToPrev = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2).DistanceTo(ppr.Value);
                double dToLast = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1).DistanceTo(ppr.Value);
                // By the law of cosines, dProjection is the distance along the base line from
                // vertex N-2 to the foot of the picked point. dOffset is then the picked point's
                // perpendicular distance from that line. For example, with base 4, dToPrev 5 and
                // dToLast √17, dProjection is 4 and dOffset is 3. For a point on the line,
                // rounding can leave a tiny negative square, which counts as 0.
                double dProjection = (dToPrev * dToPrev + dBaseLen * dBaseLen - dToLast * dToLast) / (2 * dBaseLen);
                double dOffset = Math.Sqrt(Math.Max(0, dToPrev * dToPrev - dProjection * dProjection));

                int NCPts = acPoly.NumberOfVertices;
                Point3d lastseg = acPoly.GetPoint3dAt(NCPts - 1);
                Point3d secondseg = acPoly.GetPoint3dAt(NCPts - 2);
                double secondaryX = secondseg.X - lastseg.X;
                double secondaryY = secondseg.Y - lastseg.Y;
                // For example, with N-2 at (0,0), N-1 at (0,10) and P at (5,5), the back azimuth π
                // plus 3π/2 points east. With an offset of 5, the corner lands at (5,10).
                double dAngle = Azimuth(secondaryY, secondaryX) + dTurn;
                secondaryX = lastseg.X + dOffset * Math.Sin(dAngle);
                secondaryY = lastseg.Y + dOffset * Math.Cos(dAngle);
                mPt = new Point3d(secondaryX, secondaryY, 0);
                // This sets the current trailing vertex to the corner before a new vertex is
                // appended for P.
                Update();
                AddVertex();
                // The new trailing vertex is placed exactly on P, so the cursor moves it again on
                // the next sample.
                mPt = ppr.Value;
                Update();
            }
        }

        /// <summary>
        /// Builds the same right-angle corner as the perpendicular-point action, with the first
        /// vertex as the target. It moves the trailing vertex to that corner, and closing adds the
        /// last segment back to the start.
        /// </summary>
        void CloseSquare()//直角闭合
        {
            Polyline acPoly = Entity as Polyline;
            Point3d startPt = acPoly.GetPoint3dAt(0);

            double dSide = CrossProduct(startPt, acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2), acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1));
            double dTurn = 0;
            if (dSide > 0)
            {
                dTurn = 3 * Math.PI / 2;
            }
            if (dSide < 0)
            {
                dTurn = Math.PI / 2;
            }

            double dBaseLen = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2).DistanceTo(acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1));
            // Two vertices at one place give no line to set off from, so the shape stays open.
            if (dBaseLen == 0) return;
            double dToPrev = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 2).DistanceTo(startPt);
            double dToLast = acPoly.GetPoint3dAt(acPoly.NumberOfVertices - 1).DistanceTo(startPt);
            double dProjection = (dToPrev * dToPrev + dBaseLen * dBaseLen - dToLast * dToLast) / (2 * dBaseLen);
            double dOffset = Math.Sqrt(Math.Max(0, dToPrev * dToPrev - dProjection * dProjection));

            int NCPts = acPoly.NumberOfVertices;
            Point3d lastseg = acPoly.GetPoint3dAt(NCPts - 1);
            Point3d secondseg = acPoly.GetPoint3dAt(NCPts - 2);
            double secondaryX = secondseg.X - lastseg.X;
            double secondaryY = secondseg.Y - lastseg.Y;
            double dAngle = Azimuth(secondaryY, secondaryX) + dTurn;
            secondaryX = lastseg.X + dOffset * Math.Sin(dAngle);
            secondaryY = lastseg.Y + dOffset * Math.Cos(dAngle);
            mPt = new Point3d(secondaryX, secondaryY, 0);
            Update();
            // Closed adds the segment from the corner back to vertex 0, and its shape comes from
            // the corner's bulge, which Update has just set.
            acPoly.Closed = true;
        }

        /// <summary>
        /// Returns the angle of the vector (dX, dY) clockwise from +Y, in the range 0 to 2π. For
        /// example, (0,-10) gives π and (5,0) gives π/2. A zero vector gives 0.
        /// </summary>
        private double Azimuth(double dY, double dX)
        {
            double dAngle = 0;
            if (dY > 0)
            {
                if (dX >= 0)
                {
                    dAngle = Math.Atan(dX / dY);
                }
                if (dX < 0)
                {
                    dAngle = Math.Atan(dX / dY) + 2 * Math.PI;
                }
            }
            if (dY == 0)
            {
                if (dX > 0)
                {
                    dAngle = Math.PI / 2;
                }
                if (dX < 0)
                {
                    dAngle = 3 * Math.PI / 2;
                }
            }
            if (dY < 0)
            {
                dAngle = Math.Atan(dX / dY) + Math.PI;
            }
            return dAngle;
        }

        /// <summary>
        /// Packs an angle into the D.MMSS form read by DmsToRadians. For example, 30.5 degrees
        /// becomes 30.30, and leftover seconds carry into further decimals.
        /// </summary>
        public static double RadiansToDms(double dRadians)
        {
            double dDegrees, dMinutes, dSeconds;
            double dDms = 0;
            dRadians = dRadians * 180 / Math.PI;
            dDegrees = Math.Truncate(dRadians);
            dMinutes = Math.Truncate((dRadians - dDegrees) * 60);
            dSeconds = ((dRadians - dDegrees) * 60 - dMinutes) * 60;
            dDms = dDegrees + dMinutes / 100 + dSeconds / 10000;
            return dDms;
        }

        /// <summary>
        /// Unpacks D.MMSS. For example, 30.1530 is 30 degrees, 15 minutes and 30 seconds, which is
        /// about 30.2583 degrees before the conversion to radians.
        /// </summary>
        public static double DmsToRadians(double dDms)
        {
            double dDegrees, dMinutes, dSeconds;
            double dRadians = 0;
            dDegrees = Math.Truncate(dDms);
            // Rounded first, so 30.15, held as 30.1499999..., still gives 15 minutes.
            dMinutes = Math.Truncate(Math.Round((dDms - dDegrees) * 100, 6));
            dSeconds = ((dDms - dDegrees) * 100 - dMinutes) * 100;
            dRadians = (dDegrees + dMinutes / 60 + dSeconds / 3600) * Math.PI / 180;
            return dRadians;
        }

        /// <summary>
        /// Uses only X and Y. The result is positive when basePt lies right of the direction
        /// firstPt→secondPt, negative when it lies left, and 0 when the three points are collinear.
        /// For example, base (5,5) with (0,0)→(0,10) gives 50.
        /// </summary>
        private static double CrossProduct(Point3d basePt, Point3d firstPt, Point3d secondPt)
        {
            Vector3d firstVec = basePt.GetVectorTo(firstPt);
            Vector3d secondVec = basePt.GetVectorTo(secondPt);
            return secondVec.X * firstVec.Y - firstVec.X * secondVec.Y;
        }
    }
}
