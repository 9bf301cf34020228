/*
 * Builds a distance/value profile along a polyline and draws it as one or more pages of labelled
 * bands in the current AutoCAD drawing. BuildProfile selects attributed block references near the
 * route and reads each block's single attribute as a number. It places that value at the block's
 * distance along the route, between a start value and an end value that the user is prompted for.
 * DrawProfile reads a template text file of named items with positions, works out which pages to
 * draw, and calls DrawLabels once per page, which dispatches each item to one drawing helper. Page
 * state held in fields (the profile array, firstIndex/lastIndex, startDistance/startValue,
 * insertPoint, currentPage) is advanced by DrawProfile and read by every helper. Scale and Ratio
 * set the value and distance factors the helpers multiply by; if they are not set, the defaults
 * 5.0 and 1.0 apply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

using CornerTypes;
using TableExport;
using DoubleTypes;
using CadTools;
using LayerMapping;
using OffsetDrafting;
using PlotSettings;
using PolylineTools;
using Protection;
using Selection2;

namespace ProfilePlot
{
    /// <summary>
    /// Holds one profile and its drawing settings as mutable state, so a single instance is meant
    /// for one build-and-draw sequence at a time.
    /// </summary>
    class ProfilePlotter
    {
        /// <summary>
        /// Kinds of template items that produce drawing; template names map to these through
        /// GetLabelKinds, and any other name in the template is only a setting.
        /// </summary>
        private enum LabelKind
        {
            PlanStrip,
            ValueLabels,
            StationLabels,
            ValueCurve,
            ScaleText,
            HundredTicks,
            KilometerMarks,
            BendSymbols,
            SegmentLengths,
            VertexAngles,
            PageText
        }

        /// <summary>
        /// Name-to-kind lookup shared by all instances and built lazily on first use.
        /// </summary>
        private static Dictionary<string, LabelKind> labelKinds;

        /// <summary>
        /// Raw scale numbers as set; they are printed in the scale texts, while the factors below
        /// are what positions are computed with.
        /// </summary>
        int valueScale, distanceScale;
        /// <summary>
        /// Points with X as distance along the route and Y as the value, kept in ascending X order;
        /// FindIndex and InterpolateValue depend on that order, and SplitIntoSegments and
        /// InsertPoint replace the array.
        /// </summary>
        Point2d2[] profile;

        /// <summary>
        /// Parallel template arrays: labelNames[i] is the item name, labelPositions[i,0] and [i,1]
        /// its X and Y in template units, which the helpers multiply by LayerMapper.UnitFactor.
        /// </summary>
        string[] labelNames;
        double[,] labelPositions;

        /// <summary>
        /// Block names come from the template; vertexPrefix is typed in by the user while the
        /// template is read.
        /// </summary>
        string headerBlockName, extraBlockName, vertexPrefix;

        /// <summary>
        /// Drawing units per value unit and per distance unit, recomputed by the Scale and Ratio
        /// setters.
        /// </summary>
        double valueFactor = 5.0;
        double distanceFactor = 1.0;

        /// <summary>
        /// When true, the profile is drawn as pages, each covering segmentLength of drawing width.
        /// </summary>
        bool isSegmented = false;
        string labelPrefix = "", suffix = "";
        bool keepOrigin = false, useCurveStyle = true;

        /// <summary>
        /// startDistance/startValue are the profile distance and value at the left edge of the
        /// current page; firstIndex..lastIndex is the inclusive range of profile indices drawn on
        /// it.
        /// </summary>
        double startDistance = 0.0, startValue = 0.0;
        int firstIndex = 0, lastIndex = 0;
        /// <summary>
        /// Defaults that the template can override; values from the template are multiplied by
        /// LayerMapper.UnitFactor.
        /// </summary>
        double segmentLength = 1000, stripHeight = 30.0, bandHeight = 100.0, axisOffset = 0.0, segmentGap = 0.0;

        /// <summary>
        /// Reference point of the current page; DrawProfile moves it down for each new page unless
        /// keepOrigin is set.
        /// </summary>
        Point3d insertPoint = new Point3d();

        /// <summary>
        /// Chooses 1000 instead of LayerMapper.ScaleFactor as the base of both scale factors, and
        /// rescales route distances by ScaleFactor/1000.
        /// </summary>
        bool IsConvertedTo1000mmScalebValueSystem = false;

        /// <summary>
        /// gapMode 1.0 separates pages by segmentGap; currentPage and pageCount feed the page text
        /// item.
        /// </summary>
        double gapMode = 0.0, currentPage = 1.0, pageCount = 1.0;

        public ProfilePlotter()
        {
            IsConvertedTo1000mmScalebValueSystem = false;

            // The drawing's USERI4 system variable selects the unit system; only the value 1
            // switches to the 1000 base.
            short lDwg_Unit = (short)(Application.GetSystemVariable("USERI4"));

            if (lDwg_Unit == 1)
                IsConvertedTo1000mmScalebValueSystem = true;

            PolylineUtilities util = new PolylineUtilities();
            util.ApplyWidthAndLayer(null, 0.0, "DMT");
        }

        /// <summary>
        /// Example: with USERI4 = 1, Scale = 500 gives valueFactor 1000/500 = 2.0, so a value
        /// difference of 10 is drawn 20 units tall.
        /// </summary>
        public int Scale
        {
            set
            {
                valueFactor = valueScale = value;

                if (IsConvertedTo1000mmScalebValueSystem)
                    valueFactor = 1000.0 / valueFactor;
                else
                    valueFactor = LayerMapper.ScaleFactor / valueFactor;
            }
        }

        /// <summary>
        /// Example: with USERI4 = 1, Ratio = 2000 gives distanceFactor 0.5, so 100 units of route
        /// distance span 50 drawing units.
        /// </summary>
        public int Ratio
        {
            set
            {
                distanceFactor = distanceScale = value;

                if (IsConvertedTo1000mmScalebValueSystem)
                    distanceFactor = 1000.0 / distanceFactor;
                else
                    distanceFactor = LayerMapper.ScaleFactor / distanceFactor;
            }
        }

        /// <summary>
        /// The array is stored as given and is not sorted here, so callers must supply points in
        /// ascending X.
        /// </summary>
        public Point2d2[] Profile
        {
            set
            {
                profile = value;
            }
        }

        /// <summary>
        /// DrawProfile also forces this to true when a single page number is requested.
        /// </summary>
        public bool IsSegmented
        {
            set
            {
                isSegmented = value;
            }
        }

        public string LabelPrefix
        {
            set
            {
                labelPrefix = value;
            }
        }

        public string Suffix
        {
            set
            {
                suffix = value;
            }
        }

        /// <summary>
        /// When true, every page is drawn at the same insertPoint instead of stacking downward.
        /// </summary>
        public bool KeepOrigin
        {
            set
            {
                keepOrigin = value;
            }
        }

        /// <summary>
        /// Selects how DrawPlanStrip draws the route piece: true uses DrawOffsetSegment, false
        /// trims the polyline first and uses DrawPolylineSegments.
        /// </summary>
        public bool UseCurveStyle
        {
            set
            {
                useCurveStyle = value;
            }
        }

        // Collects the tagged point blocks along the route and builds the distance/value pairs
        public Point2d2[] BuildProfile(Polyline boundary, double offsetValue)
        {
            // A null route returns null before the user is prompted for anything.
            if (boundary == null)
                return null;

            List<Point2d2> points = new List<Point2d2>();
            Polyline leftPoly, rightPoly;

            // Only the first curve of each offset result is used, one on each side of the route at
            // the same distance.
            leftPoly = boundary.GetOffsetCurves(offsetValue)[0] as Polyline;
            rightPoly = boundary.GetOffsetCurves(-offsetValue)[0] as Polyline;

            Point3dCollection ptCollect = new Point3dCollection();
            int count;

            // Left-side vertices go in forward order and right-side vertices in reverse, so the
            // two sides join into one ring that encloses the route for the crossing selection.
            for (count = 0; count < leftPoly.NumberOfVertices; count++)
                ptCollect.Add(leftPoly.GetPoint3dAt(count));

            for (count = (rightPoly.NumberOfVertices - 1); count > -1; count--)
                ptCollect.Add(rightPoly.GetPoint3dAt(count));

            // Asks for the value at the route's start; the Dcancer result means the prompt was
            // cancelled and nothing is built. The answer becomes the point at distance 0.
            double val = Tools.GetXX.GetDouble(new object[] { ProtectionGuard.DecodeBase64Text("CgCTj2VRd425cNiaC3o=") });
            if (val == Tools.GetXX.Dcancer)
                return null;
            points.Insert(0, new Point2d2(0.0, val));

            // Editor crossing-polygon selection only finds objects visible on screen, so the view
            // is zoomed to the polygon's extents first.
            CornerPair bounds = PolylineUtilities.GetBoundingBox(ptCollect);

            CommandRunner.ZoomWindow(bounds.Min, bounds.Max);

            // The filter limits the selection to one entity type and one block name, both decoded
            // text constants.
            TypedValue[] filterlist = new TypedValue[2]
            {
                new TypedValue((int)DxfCode.Start, ProtectionGuard.DecodeBase64Text("SQBOAFMARQBSAFQA")),
                new TypedValue((int)DxfCode.BlockName, ProtectionGuard.DecodeBase64Text("RwBDADIAMAAwAA=="))
            };

            SelectionFilter selectFilter = new SelectionFilter(filterlist);
            EntitySelector selector = new EntitySelector();
            ObjectId[] blockIds;

            // A null result means nothing was selected, and the build stops with no profile.
            blockIds = selector.SelectCrossingPolygonObjectIds(ptCollect, selectFilter);

            if (blockIds == null)
                return null;

            PolylineUtilities util = new PolylineUtilities();

            foreach (ObjectId itemId in blockIds)
            {
                BlockReference blkrefItem = DrawingDatabase.GetEntity(itemId) as BlockReference;

                // The crossing polygon can reach past the offset band at corners, so blocks whose
                // closest route point is farther than offsetValue are skipped.
                Point3d closestPoint = boundary.GetClosestPointTo(blkrefItem.Position, true);

                if (util.Distance(closestPoint, blkrefItem.Position) > offsetValue)
                    continue;

                Point2d2 temporaryValue = new Point2d2();
                // X is the distance along the route rounded to two decimals, e.g. 1234.567 becomes
                // 1234.57, then rescaled in the 1000-based mode.
                temporaryValue.X = Math.Round(boundary.GetDistAtPoint(closestPoint), 2);
                if (IsConvertedTo1000mmScalebValueSystem)
                    temporaryValue.X = temporaryValue.X * LayerMapper.ScaleFactor / 1000.0;

                // Only blocks with exactly one attribute that is not erased are used; the
                // attribute text is parsed as a double and throws if it is not numeric.
                if (blkrefItem.AttributeCollection.Count == 1 && blkrefItem.AttributeCollection[0].IsErased == false)
                {
                    AttributeReference attrRef = DrawingDatabase.GetEntity(blkrefItem.AttributeCollection[0]) as AttributeReference;
                    temporaryValue.Y = double.Parse(attrRef.TextString);
                }
                else
                    continue;

                // Insertion sort: the new point goes before the first point with a larger X.
                // Example: with existing X 0, 50, 120, a block at 80 lands at index 2. A tie with
                // an existing X goes after it.
                int count2 = 0;
                for (; count2 < points.Count; count2++)
                {
                    if (temporaryValue.X < points[count2].X)
                    {
                        break;
                    }
                }

                points.Insert(count2, temporaryValue);
            }

            // Second prompt: the value at the route's end, which becomes the last point at the
            // full route length.
            val = Tools.GetXX.GetDouble(new object[] { ProtectionGuard.DecodeBase64Text("CgCTj2VRyH65cNiaC3o=") });
            if (val == Tools.GetXX.Dcancer)
                return null;

            double dDist = boundary.Length;
            if (IsConvertedTo1000mmScalebValueSystem)
                dDist = dDist * LayerMapper.ScaleFactor / 1000.0;

            // Appended rather than sorted in, so the end point is always last even if a block lies
            // exactly at the route's end.
            points.Add(new Point2d2(dDist, val));

            points.TrimExcess();

            profile = new Point2d2[points.Count];

            int j = 0;
            // Each point is written as one line, X then Y with decoded formats and separator, to a
            // working file whose path is a decoded constant, while the same points fill the
            // profile array.
            using (StreamWriter sw = new StreamWriter(ProtectionGuard.DecodeBase64Text("YwA6AFwAaABhAG8ALgB0AHgAdAA=")))
            {
                foreach (Point2d2 itemTempvalue in points)
                {
                    sw.WriteLine(itemTempvalue.X.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAA=")) + ProtectionGuard.DecodeBase64Text("LAA=") + itemTempvalue.Y.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")));
                    profile[j] = itemTempvalue;

                    j++;
                }
            }

            // Prompt with default 2; only the answer 1 offers a save dialog. An empty file name
            // skips the copy, and an existing target file is overwritten.
            double saveChoice = Tools.GetXX.GetDouble(new object[] { ProtectionGuard.DecodeBase64Text("L2YmVACXgYndT1hbh2X2TjBSB2OaWzBXuWUf/zEAPQAvZhv/MgA9ACZUIAA8ADIAPgA="), 2 });
            if (saveChoice == 1.0)
            {
                FileDialogHelper dialog = new FileDialogHelper();
                string fileName = dialog.PromptForFilePath(ProtectionGuard.DecodeBase64Text("UwBhAHYAZQA="), ProtectionGuard.DecodeBase64Text("dAB4AHQAOwBkAGEAdAA7ACoA"));
                if (fileName != "")
                    File.Copy(ProtectionGuard.DecodeBase64Text("YwA6AFwAaABhAG8ALgB0AHgAdAA="), fileName, true);
            }

            return profile;
        }

        /// <summary>
        /// rangeText selects what is drawn: a decoded keyword draws the whole profile; otherwise it
        /// is split on '-' into one page number or a from-to pair of profile distances. gridMode
        /// enables the grid under the value curve.
        /// </summary>
        public void DrawProfile(Polyline path, string templateName, Point3d basePoint,
            string rangeText, string gridMode)
        {
            // Starts as the template name; the template can replace it, and the result both
            // selects the page height and is inserted as a block.
            string levelName = templateName;

            // Nothing is drawn until BuildProfile or the Profile setter has supplied points.
            if (profile == null)
                return;

            this.insertPoint = basePoint;

            // The template is a text file found beside the executing assembly, in a decoded
            // subfolder, named after templateName plus a decoded extension.
            string directory = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
            directory = directory + ProtectionGuard.DecodeBase64Text("XABkAG0AdABcAA==") + templateName + ProtectionGuard.DecodeBase64Text("LgB0AHgAdAA=");
            StreamReader reader = new StreamReader(directory);

            // The first template line is skipped, the second holds the item count, and each
            // following line is "name,X" or "name,X,Y".
            reader.ReadLine();

            int count = int.Parse(reader.ReadLine());
            labelNames = new string[count];
            labelPositions = new double[count, 2];
            int i = 0;

            string[] strArr;
            for (; i < count; i++)
            {
                string str = reader.ReadLine();
                strArr = str.Split(',');

                labelNames[i] = strArr[0];

                // A missing or non-numeric X field is caught and leaves the array's default 0.
                try
                {
                    labelPositions[i, 0] = double.Parse(strArr[1]);
                }
                catch
                {
                }
                // Y is read only when a line has exactly three fields; otherwise it stays 0.
                if (strArr.Length == 3)
                    labelPositions[i, 1] = double.Parse(strArr[2]);

                // Some names set page geometry instead of drawing anything; DrawLabels finds no
                // kind for them and skips them.
                if (strArr[0] == ProtectionGuard.DecodeBase64Text("RAB1AGEAbgBNAGkAYQBuAEMAaABhAG4AZwBEAHUA"))
                    segmentLength = labelPositions[i, 0] * LayerMapper.UnitFactor;

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("QwBhAG8AVAB1AFIA"))
                    stripHeight = labelPositions[i, 0] * LayerMapper.UnitFactor;

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("RAB1AGEAbgBNAGkAYQBuAEsAdQBhAG4AZwBEAHUA"))
                    bandHeight = labelPositions[i, 0] * LayerMapper.UnitFactor;

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("RAB1AGEAbgBNAGkAYQBuAFgAaQBhAG4AVABvAEIAaQBhAG8AQwBoAGkA"))
                    axisOffset = labelPositions[i, 0] * LayerMapper.UnitFactor;

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("VAB1AEsAdQBhAG4AZwBOAGEAbQBlAA=="))
                    levelName = strArr[1];

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("TwBuAGwAeQBPAG4AZQBCAGkAYQBvAFQAbwB1AA=="))
                    gapMode = labelPositions[i, 0];

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("QgBpAGEAbwBUAG8AdQBOAGEAbQBlAA=="))
                    headerBlockName = strArr[1];

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("SABlAG4AZwBYAGkAYQBuAE4AYQBtAGUA"))
                    extraBlockName = strArr[1];

                if (strArr[0] == ProtectionGuard.DecodeBase64Text("QgBpAGEAbwBUAG8AdQBLAHUAYQBuAGcARAB1AA=="))
                    segmentGap = labelPositions[i, 0] * LayerMapper.UnitFactor;

                // This name is the same decoded text that GetLabelKinds maps to VertexAngles, so
                // that item both asks the user for the vertex name prefix and draws the angles.
                if (strArr[0] == ProtectionGuard.DecodeBase64Text("WgBoAHUAYQBuAGcASABhAG8AWgBoAHUAYQBuAEoAaQBhAG8A"))
                    vertexPrefix = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("CgCTj2VRaWj3U01SAH86AA=="));
            }

            reader.Close();

            // A single page number yields one field, a from-to range yields two.
            strArr = rangeText.Split('-');
            double lastPage = 0.0;
            double pages;

            // Pages needed for the whole route, rounded up. Example without gaps: length 2500 and
            // segmentLength 1000 give 1 + Round(1.5 + 0.5) = 3 pages.
            if (gapMode == 1.0)
            {
                pageCount = pages = 1.0 + Math.Round((path.Length - segmentLength) / (segmentLength + segmentGap) + 0.5);
                lastPage = pages;
            }
            else
            {
                pageCount = pages = 1.0 + Math.Round((path.Length - segmentLength) / segmentLength + 0.5);
                lastPage = pages;
            }

            // Whole profile: boundary points are inserted from distance 0, and drawing starts at
            // page 1 from the first point.
            if (strArr[0] == ProtectionGuard.DecodeBase64Text("QQBsAGwA"))
            {
                if (isSegmented)
                    SplitIntoSegments(0.0);

                firstIndex = 0;
                currentPage = 1.0;
                startDistance = 0.0;
            }

            if (strArr[0] != ProtectionGuard.DecodeBase64Text("QQBsAGwA"))
            {
                if (strArr.Length == 1)
                {
                    if (isSegmented)
                        SplitIntoSegments(0.0);

                    // Start of page p in profile units: (segmentLength*(p-1) + segmentGap*(p-2)) /
                    // distanceFactor. Example: segmentLength 1000, no gap, p = 3, distanceFactor
                    // 0.5 gives 4000.
                    currentPage = pages = double.Parse(strArr[0]);
                    lastPage = pages;
                    startDistance = (segmentLength * (currentPage - 1.0) + segmentGap * (currentPage - 2.0)) / distanceFactor;
                    // For page 1 with a gap, the formula goes negative (p-2 = -1), so it is
                    // clamped to 0.
                    if (startDistance < 0.0)
                        startDistance = 0.0;
                    // firstIndex is the last point at or before the page start, and the start
                    // value is interpolated there.
                    firstIndex = FindIndex(startDistance);
                    startValue = InterpolateValue(firstIndex - 1);
                    // Forced on so the paged loop runs; since currentPage equals lastPage it draws
                    // just this one page.
                    isSegmented = true;

                    // With gaps, every page after the first spans segmentLength plus segmentGap.
                    if (lastPage > 1.0 && gapMode == 1.0)
                        segmentLength += segmentGap;
                }

                if (strArr.Length == 2)
                {
                    // Range mode: the start value is interpolated after the point before the
                    // 'from' distance, then inserted as a new point so the first page begins
                    // exactly there.
                    firstIndex = FindIndex(double.Parse(strArr[0]));
                    startDistance = double.Parse(strArr[0]);
                    startValue = InterpolateValue(firstIndex);
                    firstIndex++;
                    InsertPoint(firstIndex, new Point2d2(startDistance, startValue));
                    if (isSegmented)
                        SplitIntoSegments(startDistance);

                    // SplitIntoSegments overwrites startDistance with the last boundary it
                    // inserts, so the 'from' distance is restored here.
                    startDistance = double.Parse(strArr[0]);

                    if (gapMode == 1.0)
                    {
                        pageCount = 1.0 + Math.Round((path.Length - segmentLength) / (segmentLength + segmentGap) + 0.5);
                        // Pages needed for the from-to span, then rounded up below. Example
                        // without gaps: from 500 to 3000 with distanceFactor 1 and segmentLength
                        // 1000 gives 2.5, which becomes 3.
                        lastPage = (double.Parse(strArr[1]) - startDistance) * distanceFactor / (segmentLength + segmentGap);
                    }
                    else
                    {
                        pageCount = 1.0 + Math.Round((path.Length - segmentLength) / segmentLength + 0.5);
                        lastPage = (double.Parse(strArr[1]) - startDistance) * distanceFactor / segmentLength;
                    }

                    currentPage = 1.0;

                    lastPage = Math.Round(lastPage + 0.5);
                }
            }

            ProgressMeter pEngine = new ProgressMeter();
            pEngine.Start(ProtectionGuard.DecodeBase64Text("Y2soVx91EGKtZWKXLgAuAC4ALgA="));

            // Unsegmented: one call draws every point at the current origin, and the meter gets
            // two steps.
            if (!isSegmented)
            {
                pEngine.SetLimit(2);
                pEngine.MeterProgress();
                System.Windows.Forms.Application.DoEvents();

                lastIndex = profile.Length - 1;
                DrawLabels(path, count, levelName, 0.0, gridMode);

                pEngine.Stop();
                pEngine.Dispose();
            }
            else
            {
                if (isSegmented)
                {
                    // Pages stack downward by (pageHeight + 100) * UnitFactor; one decoded level
                    // name uses the taller 594 height.
                    double pageHeight = 300.0;

                    if (levelName == ProtectionGuard.DecodeBase64Text("ZABtAHQAcwBwAHMA"))
                        pageHeight = 594.0;

                    // The meter limit covers all pages of the route even when only a range is
                    // drawn.
                    pEngine.SetLimit((int)pageCount + 1);

                    for (; currentPage <= lastPage; currentPage++)
                    {
                        pEngine.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();

                        if (currentPage == 1.0)
                        {
                            // The page ends at the last point at or before startDistance plus one
                            // page width in profile units. Example: segmentLength 1000 and
                            // distanceFactor 0.5 end a page starting at 0 at distance 2000.
                            lastIndex = FindIndex(startDistance + segmentLength / distanceFactor);
                            DrawLabels(path, count, levelName, 0.0, gridMode);
                            // After the first page, the width used for the following pages
                            // includes the gap.
                            if (gapMode == 1.0)
                                segmentLength += segmentGap;
                        }
                        else
                        {
                            lastIndex = FindIndex(startDistance + segmentLength / distanceFactor);
                            if (gapMode == 1.0)
                            {
                                // Clearing the header name means the header block is inserted on
                                // the first page only, and later pages are shifted left by the gap
                                // in template units.
                                headerBlockName = "";
                                DrawLabels(path, count, levelName, -segmentGap / LayerMapper.UnitFactor, gridMode);
                            }
                            else
                                DrawLabels(path, count, levelName, 0.0, gridMode);
                        }

                        // The next page starts at the point that ended this one, so boundary
                        // points appear on both pages; SplitIntoSegments put points at these
                        // boundaries.
                        firstIndex = lastIndex;
                        startDistance = profile[firstIndex].X;
                        startValue = profile[firstIndex].Y;

                        // each page moves down by one sheet unless the origin is kept
                        if (!keepOrigin)
                            insertPoint = new Point3d(insertPoint.X, insertPoint.Y - (pageHeight + 100.0) * LayerMapper.UnitFactor, 0.0);
                    }
                }

                pEngine.Stop();
                pEngine.Dispose();
            }
        }

        // Inserts interpolated points at every segment boundary of the profile
        private void SplitIntoSegments(double offset)
        {
            // Rebuilds the profile with an interpolated point added at each page boundary after
            // offset, so every page can start and end on a real point.
            List<Point2d2> points = new List<Point2d2>();
            // Boundaries fall at offset + step, offset + 2*step and so on, each also advanced by
            // the gap in gap mode.
            double nextBoundary = segmentLength + offset;
            double step = segmentLength;
            double gap = segmentGap;

            // In the 1000-based mode, page width and gap are converted into the same units as the
            // profile X values.
            if (IsConvertedTo1000mmScalebValueSystem)
            {
                step = segmentLength * LayerMapper.ScaleFactor / 1000.0;
                nextBoundary = step + offset;
                gap = gap * LayerMapper.ScaleFactor / 1000.0;
            }

            // If the whole profile fits before the first boundary, the profile is left unchanged.
            if (profile[profile.Length - 1].X <= nextBoundary)
                return;

            for (int index = 0; index < profile.Length; index++)
            {
                points.Add(profile[index]);

                // A gap between two points can span several boundaries, and each gets its point.
                while (profile[index].X > nextBoundary)
                {
                    Point2d2 splitPoint = new Point2d2();
                    // startDistance is set first because InterpolateValue reads it as the X to
                    // interpolate at.
                    startDistance = splitPoint.X = nextBoundary;
                    // Interpolates between the previous point and the current one; at index 0
                    // InterpolateValue returns 0.
                    splitPoint.Y = InterpolateValue(index - 1);
                    // The boundary point goes before the point just added. Example: points at 800
                    // and 1300 with step 1000 gain a point at 1000 between them, and the next
                    // boundary becomes 2000.
                    points.Insert(points.Count - 1, splitPoint);

                    nextBoundary += step;
                    if (gapMode == 1.0)
                        nextBoundary += gap;
                }
            }

            // The list is copied back into a new array, so profile afterwards holds the original
            // points plus the boundary points in X order.
            points.TrimExcess();
            profile = new Point2d2[points.Count];

            int j = 0;
            foreach (Point2d2 item in points)
            {
                profile[j] = item;
                j++;
            }
        }

        /// <summary>
        /// Rebuilds the profile with one point inserted at index; index equal to the length
        /// appends, and a larger index throws.
        /// </summary>
        private void InsertPoint(int index, Point2d2 point)
        {
            List<Point2d2> points = new List<Point2d2>();

            for (int k = 0; k < profile.Length; k++)
                points.Add(profile[k]);

            points.Insert(index, point);
            points.TrimExcess();

            profile = new Point2d2[points.Count];

            int j = 0;
            foreach (Point2d2 item in points)
            {
                profile[j] = item;
                j++;
            }
        }

        /// <summary>
        /// Returns the index of the last point whose X is at or below distance, searching from
        /// firstIndex onward. Example: X 0, 1000, 1500, 2000 and distance 1200 returns 1.
        /// </summary>
        private int FindIndex(double distance)
        {
            // Distances at or before the start map to 0, and at or past the last X they map to the
            // last index.
            if (distance <= 0.0)
                return 0;
            else if (distance >= profile[profile.Length - 1].X)
                return profile.Length - 1;

            // The search starts at the current page's first point, so distance must not lie before
            // profile[firstIndex].X.
            for (int index = firstIndex; index < profile.Length; index++)
            {
                if (distance < profile[index].X)
                    return index - 1;
            }

            return 0;
        }

        /// <summary>
        /// Builds the 11-entry name map once; Add would throw if two decoded names were equal.
        /// </summary>
        private static Dictionary<string, LabelKind> GetLabelKinds()
        {
            if (labelKinds == null)
            {
                Dictionary<string, LabelKind> kinds = new Dictionary<string, LabelKind>(11);
                kinds.Add(ProtectionGuard.DecodeBase64Text("QwBhAG8AVAB1AFoAaABvAG4AZwBEAGkAYQBuAA=="), LabelKind.PlanStrip);
                kinds.Add(ProtectionGuard.DecodeBase64Text("QgBpAGEAbwBHAGEAbwA="), LabelKind.ValueLabels);
                kinds.Add(ProtectionGuard.DecodeBase64Text("TABpAEMAaABlAG4AZwA="), LabelKind.StationLabels);
                kinds.Add(ProtectionGuard.DecodeBase64Text("RAB1AGEAbgBNAGkAYQBuAFgAaQBhAG4AWgBoAG8AbgBnAEQAaQBhAG4A"), LabelKind.ValueCurve);
                kinds.Add(ProtectionGuard.DecodeBase64Text("QgBpAEwAaQBDAGgAaQA="), LabelKind.ScaleText);
                kinds.Add(ProtectionGuard.DecodeBase64Text("QgBhAGkATQBpAFoAaAB1AGEAbgBnAA=="), LabelKind.HundredTicks);
                kinds.Add(ProtectionGuard.DecodeBase64Text("RwBvAG4AZwBMAGkAWgBoAHUAYQBuAGcA"), LabelKind.KilometerMarks);
                kinds.Add(ProtectionGuard.DecodeBase64Text("WgBoAGkAWABpAGEAbgBRAHUAWABpAGEAbgBaAGgAbwBuAGcARABpAGEAbgA="), LabelKind.BendSymbols);
                kinds.Add(ProtectionGuard.DecodeBase64Text("SgBpAGEAbgBKAHUA"), LabelKind.SegmentLengths);
                kinds.Add(ProtectionGuard.DecodeBase64Text("WgBoAHUAYQBuAGcASABhAG8AWgBoAHUAYQBuAEoAaQBhAG8A"), LabelKind.VertexAngles);
                kinds.Add(ProtectionGuard.DecodeBase64Text("VAB1AFoAaABpAFoAaABhAG4AZwBTAGgAdQA="), LabelKind.PageText);
                labelKinds = kinds;
            }

            return labelKinds;
        }

        // Draws every template item of the current page
        private void DrawLabels(Polyline path, int labelCount, string levelName, double shift, string gridMode)
        {
            // Text height shared by the profile text helpers, 2 template units scaled to drawing
            // units.
            double textHeight = 2.0 * LayerMapper.UnitFactor;

            for (int index = 0; index < labelCount; index++)
            {
                string label = labelNames[index];
                LabelKind kind;

                // Names that set geometry or are not recognised draw nothing here.
                if (label == null || !GetLabelKinds().TryGetValue(label, out kind))
                    continue;

                // shift is added to the X of items passed to helpers; the scale and page text
                // cases below read labelPositions directly and ignore it.
                double posX = labelPositions[index, 0] + shift;
                double posY = labelPositions[index, 1];

                switch (kind)
                {
                    case LabelKind.PlanStrip:
                        DrawPlanStrip(path, posX, posY);
                        break;

                    case LabelKind.ValueLabels:
                        DrawValueLabels(posX, posY, textHeight);
                        break;

                    case LabelKind.StationLabels:
                        DrawStationLabels(posX, posY, textHeight);
                        break;

                    case LabelKind.ValueCurve:
                        // The grid is drawn only when gridMode matches a decoded keyword, and
                        // before the curve.
                        if (gridMode == ProtectionGuard.DecodeBase64Text("RgBHAFcA"))
                            DrawGrid(posX, posY);
                        DrawValueCurve(path, posX, posY, textHeight);
                        break;

                    case LabelKind.ScaleText:
                        // In gap mode the scale texts appear on the first page only.
                        if (currentPage > 1.0 && gapMode == 1.0)
                            break;

                        DBText ratioText = new DBText();
                        ratioText.Position = new Point3d(insertPoint.X + labelPositions[index, 0] * LayerMapper.UnitFactor, insertPoint.Y + labelPositions[index, 1] * LayerMapper.UnitFactor, 0.0);
                        ratioText.TextString = ProtectionGuard.DecodeBase64Text("KmoRVNRri086XCAAMQA6AA==") + distanceScale.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                        ratioText.Height = 3.0 * LayerMapper.UnitFactor;
                        ratioText.WidthFactor = 0.8;
                        DrawingDatabase.AddEntityToCurrentSpace(ratioText);

                        // The second line, showing valueScale, sits 4 template units above the
                        // line that shows distanceScale.
                        DBText scaleText = new DBText();
                        scaleText.Position = new Point3d(insertPoint.X + labelPositions[index, 0] * LayerMapper.UnitFactor, insertPoint.Y + labelPositions[index, 1] * LayerMapper.UnitFactor + 4.0 * LayerMapper.UnitFactor, 0.0);
                        scaleText.TextString = ProtectionGuard.DecodeBase64Text("tX4RVNRri086XCAAMQA6AA==") + valueScale.ToString();
                        scaleText.Height = 3.0 * LayerMapper.UnitFactor;
                        scaleText.WidthFactor = 0.8;
                        DrawingDatabase.AddEntityToCurrentSpace(scaleText);
                        break;

                    case LabelKind.HundredTicks:
                        DrawHundredTicks(posX, posY, textHeight);
                        break;

                    case LabelKind.KilometerMarks:
                        DrawKilometerMarks(posX, posY, textHeight);
                        break;

                    case LabelKind.BendSymbols:
                        DrawBendSymbols(posX, posY, path);
                        break;

                    case LabelKind.SegmentLengths:
                        DrawSegmentLengths(posX, posY, textHeight);
                        break;

                    case LabelKind.VertexAngles:
                        DrawVertexAngles(posX, posY, textHeight, path);
                        break;

                    case LabelKind.PageText:
                        // Page text built from pageCount and currentPage, both formatted as whole
                        // numbers, between decoded pieces of text.
                        DBText pageText = new DBText();
                        pageText.Position = new Point3d(insertPoint.X + labelPositions[index, 0] * LayerMapper.UnitFactor, insertPoint.Y + labelPositions[index, 1] * LayerMapper.UnitFactor, 0.0);
                        pageText.TextString = string.Concat(
                            ProtectionGuard.DecodeBase64Text("cVEgAA=="),
                            pageCount.ToString(ProtectionGuard.DecodeBase64Text("MAA=")),
                            ProtectionGuard.DecodeBase64Text("IF8gACAALHsgAA=="),
                            currentPage.ToString(ProtectionGuard.DecodeBase64Text("MAA=")),
                            ProtectionGuard.DecodeBase64Text("IF8="));
                        pageText.Height = 3.0 * LayerMapper.UnitFactor;
                        pageText.WidthFactor = 0.8;
                        DrawingDatabase.AddEntityToCurrentSpace(pageText);
                        break;
                }
            }

            // Blocks are inserted after all items at the page's insertPoint; empty names, such as
            // the cleared header, are skipped.
            InsertTextBlocks(levelName, headerBlockName, extraBlockName);
        }

        /// <summary>
        /// Inserts each named block at insertPoint on a decoded layer, passing
        /// LayerMapper.UnitFactor and 0.0 to InsertBlock, and skips null or empty names.
        /// </summary>
        private void InsertTextBlocks(params string[] blockNames)
        {
            foreach (string blockName in blockNames)
            {
                if (blockName != "" && blockName != null)
                    DrawingDatabase.InsertBlock(blockName, ProtectionGuard.DecodeBase64Text("RABNAFQA"), LayerMapper.UnitFactor, 0.0, insertPoint);
            }
        }

        /// <summary>
        /// For each point on the page, draws a vertical station text and a 4-unit tick at its
        /// scaled distance from the page start.
        /// </summary>
        private void DrawStationLabels(double posX, double posY, double textHeight)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            // Offset starts unscaled and is multiplied by distanceFactor at the top of each pass,
            // so each value is scaled exactly once.
            double offset = profile[firstIndex].X - startDistance;
            int index = firstIndex;

            while (index <= lastIndex)
            {
                offset *= distanceFactor;

                // Station text is the integer part of X/1000, a decoded separator, and the
                // remainder times 1000. Example: X 12345.5 gives 12 and 345.5.
                double kilometers = profile[index].X / 1000.0;

                DBText text = new DBText();
                text.Height = textHeight;
                // Text is rotated a quarter turn and placed 0.5 left of the tick so it reads along
                // it.
                text.Rotation = Math.PI / 2.0;
                text.TextString = ((int)kilometers).ToString(ProtectionGuard.DecodeBase64Text("MAA="))
                    + ProtectionGuard.DecodeBase64Text("KwA=")
                    + ((kilometers - (int)kilometers) * 1000.0).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAA="));
                text.WidthFactor = 0.8;
                text.Position = new Point3d(insertPoint.X + posX + offset - 0.5, insertPoint.Y + posY + 0.5, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(text);

                Line tick = new Line();
                tick.StartPoint = new Point3d(insertPoint.X + posX + offset, insertPoint.Y + posY, 0.0);
                tick.EndPoint = new Point3d(tick.StartPoint.X, tick.StartPoint.Y + 4.0 * LayerMapper.UnitFactor, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(tick);

                index++;
                // Stops at the end of the array even if lastIndex would allow one more pass.
                if (index >= profile.Length)
                    return;

                offset = profile[index].X - startDistance;
            }
        }

        /// <summary>
        /// Same layout as DrawStationLabels, but the text is each point's value.
        /// </summary>
        private void DrawValueLabels(double posX, double posY, double textHeight)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            double offset = profile[firstIndex].X - startDistance;
            int index = firstIndex;

            while (index <= lastIndex)
            {
                offset *= distanceFactor;

                DBText text = new DBText();
                text.Height = textHeight;
                text.Rotation = Math.PI / 2.0;
                text.TextString = profile[index].Y.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAA="));
                text.WidthFactor = 0.8;
                text.Position = new Point3d(insertPoint.X + posX + offset - 0.5, insertPoint.Y + posY + 0.5, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(text);

                Line tick = new Line();
                tick.StartPoint = new Point3d(insertPoint.X + posX + offset, insertPoint.Y + posY, 0.0);
                tick.EndPoint = new Point3d(tick.StartPoint.X, tick.StartPoint.Y + 4.0 * LayerMapper.UnitFactor, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(tick);

                index++;
                if (index >= profile.Length)
                    return;

                offset = profile[index].X - startDistance;
            }
        }

        /// <summary>
        /// Labels route vertices rather than profile points: each vertex whose distance along the
        /// path falls within the page window gets an angle, a name and a marker.
        /// </summary>
        private void DrawVertexAngles(double posX, double posY, double textHeight, Polyline path)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            // The window starts at startDistance in drawing units and ends one page width later
            // when paged, or at the path's end otherwise.
            double startDist = startDistance * distanceFactor;
            double endDist = path.Length;
            if (startDist + segmentLength < endDist && isSegmented)
                endDist = startDist + segmentLength;

            PolylineUtilities util = new PolylineUtilities();
            double angle = 0.0;

            for (int index = 0; index < path.NumberOfVertices; index++)
            {
                double dist = path.GetDistAtPoint(path.GetPoint3dAt(index));

                if (dist >= startDist && dist <= endDist)
                {
                    Point3d textPoint = new Point3d(insertPoint.X + posX + dist - startDist, insertPoint.Y + posY + 0.5 * LayerMapper.UnitFactor, 0.0);

                    // Only interior vertices have neighbours to measure an angle from.
                    if (index > 0 && index < path.NumberOfVertices - 1)
                    {
                        angle = util.AngleCounterClockwise(path.GetPoint3dAt(index - 1), path.GetPoint3dAt(index), path.GetPoint3dAt(index + 1));
                        angle = PolylineUtilities.ToPackedDegrees(angle);
                    }

                    DBText angleText = new DBText();
                    angleText.Position = textPoint;
                    angleText.TextString = angle.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwADAA"));
                    angleText.HorizontalMode = TextHorizontalMode.TextMid;
                    angleText.AlignmentPoint = textPoint;

                    // The name is vertexPrefix followed by the vertex index, placed one text
                    // height plus one unit above the angle.
                    DBText nameText = new DBText();
                    nameText.Position = new Point3d(textPoint.X, textPoint.Y + textHeight + 1.0 * LayerMapper.UnitFactor, 0.0);
                    nameText.TextString = vertexPrefix + index.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                    nameText.HorizontalMode = TextHorizontalMode.TextMid;
                    nameText.AlignmentPoint = nameText.Position;

                    angleText.Height = nameText.Height = textHeight;
                    DrawingDatabase.AddEntityToCurrentSpace(angleText);
                    DrawingDatabase.AddEntityToCurrentSpace(nameText);

                    // Short vertical marker between 6 and 10 template units above the item
                    // position.
                    Line marker = new Line();
                    marker.StartPoint = new Point3d(textPoint.X, insertPoint.Y + posY + 10.0 * LayerMapper.UnitFactor, 0.0);
                    marker.EndPoint = new Point3d(textPoint.X, insertPoint.Y + posY + 6.0 * LayerMapper.UnitFactor, 0.0);
                    DrawingDatabase.AddEntityToCurrentSpace(marker);
                }
            }
        }

        /// <summary>
        /// Draws the value band: a vertical axis with ticks every 5 units, labels where a tick
        /// lands on a whole value, and the profile polyline scaled into the band.
        /// </summary>
        private void DrawValueCurve(Polyline path, double posX, double posY, double textHeight)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            double maxValue, minValue;
            // Min and max over the page's points set the band's range, so each page is scaled on
            // its own.
            maxValue = minValue = profile[firstIndex].Y;

            for (int index = firstIndex + 1; index <= lastIndex; index++)
            {
                if (profile[index].Y > maxValue)
                    maxValue = profile[index].Y;
                else if (profile[index].Y < minValue)
                    minValue = profile[index].Y;
            }

            double middle = (maxValue + minValue) / 2.0;
            // The band is centred on the page's mid value, and baseValue is the value at its
            // bottom, truncated toward zero. Example: min 100, max 140, bandHeight 100,
            // valueFactor 2 gives 120 - 25 = 95.
            double baseValue = (int)(middle - bandHeight / 2.0 / valueFactor);
            int tickValue = 0;

            // The axis stands axisOffset left of the item position and spans bandHeight centred on
            // it.
            Line axis = new Line();
            axis.StartPoint = new Point3d(insertPoint.X + posX - axisOffset, insertPoint.Y + posY - bandHeight / 2.0, 0.0);
            axis.EndPoint = new Point3d(axis.StartPoint.X, axis.StartPoint.Y + bandHeight, 0.0);
            DrawingDatabase.AddEntityToCurrentSpace(axis);

            double tickOffset = 5.0 * LayerMapper.UnitFactor;
            while (tickOffset < bandHeight)
            {
                Line tick = new Line();
                tick.StartPoint = new Point3d(insertPoint.X + posX - axisOffset, insertPoint.Y + posY - bandHeight / 2.0 + tickOffset, 0.0);
                tick.EndPoint = new Point3d(tick.StartPoint.X - 2.0 * LayerMapper.UnitFactor, tick.StartPoint.Y, 0.0);

                // A tick is labelled only when its height is a whole number of value units.
                // Example: valueFactor 2 leaves 5 unlabelled (2.5) and labels 10 with baseValue +
                // 5.
                tickValue = (int)(tickOffset / valueFactor);
                if (tickValue == tickOffset / valueFactor)
                {
                    DBText text = new DBText();
                    text.TextString = (baseValue + tickValue).ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                    text.Height = textHeight;
                    text.Position = new Point3d(tick.EndPoint.X - 1.0, tick.EndPoint.Y - 1.0, 0.0);
                    text.HorizontalMode = TextHorizontalMode.TextRight;
                    text.AlignmentPoint = text.Position;
                    DrawingDatabase.AddEntityToCurrentSpace(text);
                }

                DrawingDatabase.AddEntityToCurrentSpace(tick);
                tickOffset += 5.0 * LayerMapper.UnitFactor;
            }

            // tickValue is reused here as the running vertex index.
            Polyline curve = new Polyline();
            tickValue = 0;
            for (int index = firstIndex; index <= lastIndex; index++)
            {
                // X is the scaled distance from the page start; Y is the scaled height above the
                // band bottom, where baseValue sits.
                curve.AddVertexAt(tickValue, new Point2d(
                    insertPoint.X + posX + (profile[index].X - startDistance) * distanceFactor,
                    insertPoint.Y + posY - bandHeight / 2.0 + (profile[index].Y - baseValue) * valueFactor), 0.0, 0.0, 0.0);
                tickValue++;
            }

            DrawingDatabase.AddEntityToCurrentSpace(curve);
        }

        /// <summary>
        /// Linear interpolation at startDistance between point index and the next point. The two X
        /// values must differ. An index below 0 yields 0, and the last index returns that point's
        /// own value.
        /// </summary>
        private double InterpolateValue(int index)
        {
            if (index < 0) return 0;
            else if (index + 1 == profile.Length) return profile[index].Y;
            else
            {
                double valueA = profile[index + 1].Y - profile[index].Y;
                double valueB = profile[index + 1].X - profile[index].X;
                // Example: points (1000, 10) and (1500, 20) with startDistance 1200 give
                // 10*200/500 + 10 = 14.
                return ((valueA * (startDistance - profile[index].X)) / valueB) + profile[index].Y;
            }
        }

        /// <summary>
        /// Draws the piece of route covered by the current page as a strip of height stripHeight at
        /// the item position.
        /// </summary>
        private void DrawPlanStrip(Polyline path, double posX, double posY)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            // The page start is startDistance converted to drawing units along the path.
            Point3d startPoint = path.GetPointAtDist(startDistance * distanceFactor);

            // The page ends one page width later when paged, or at the path's end.
            double endDist = path.Length;
            if (startDistance * distanceFactor + segmentLength < endDist && isSegmented)
                endDist = startDistance * distanceFactor + segmentLength;

            Point3d endPoint = path.GetPointAtDist(endDist);
            Point3d targetPoint = new Point3d(insertPoint.X + posX, insertPoint.Y + posY, 0.0);

            OffsetDrawer drawer = new OffsetDrawer();
            // The strip is extended by axisOffset on the first page only.
            drawer.ExtendDistance = axisOffset * LayerMapper.UnitFactor;
            if (currentPage > 1.0)
                drawer.ExtendDistance = 0.0;

            // Both branches draw on the same decoded layer name.
            if (useCurveStyle)
                drawer.DrawOffsetSegment(ProtectionGuard.DecodeBase64Text("WABDAGwAaQBwAA=="), path, startPoint, endPoint, stripHeight, targetPoint);

            if (!useCurveStyle)
            {
                Polyline part = drawer.TrimPolylineBetween(path, startPoint, endPoint);
                drawer.DrawPolylineSegments(ProtectionGuard.DecodeBase64Text("WABDAGwAaQBwAA=="), part, targetPoint, stripHeight);
            }
        }

        /// <summary>
        /// Ticks each point on the page and prints the distance to the next point, rotated, at the
        /// midpoint of that span.
        /// </summary>
        private void DrawSegmentLengths(double posX, double posY, double textHeight)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            double offset = profile[firstIndex].X - startDistance;
            double length;
            int index = firstIndex;

            // Stops before lastIndex or before the last array element, so index + 1 is always a
            // valid point.
            while (index < lastIndex)
            {
                length = profile[index + 1].X - profile[index].X;
                offset *= distanceFactor;

                DBText text = new DBText();
                text.Height = textHeight;
                text.Rotation = Math.PI / 2.0;
                text.TextString = length.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAA"));
                text.WidthFactor = 0.8;
                // Half the text height is added so the rotated text is centred on the span.
                // Example: points 1000 and 1250 with distanceFactor 0.5 put the text 62.5 plus
                // half a height from the first tick.
                text.Position = new Point3d(insertPoint.X + posX + offset + length * distanceFactor / 2.0 + text.Height / 2.0, insertPoint.Y + posY + 1.0 * LayerMapper.UnitFactor, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(text);

                Line tick = new Line();
                tick.StartPoint = new Point3d(insertPoint.X + posX + offset, insertPoint.Y + posY, 0.0);
                tick.EndPoint = new Point3d(tick.StartPoint.X, tick.StartPoint.Y + 10.0 * LayerMapper.UnitFactor, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(tick);

                index++;
                offset = profile[index].X - startDistance;

                if (index + 1 >= profile.Length)
                    break;
            }

            // Closing tick at the page's last point, which the loop never ticks.
            Line lastTick = new Line();
            offset = (profile[lastIndex].X - startDistance) * distanceFactor;
            lastTick.StartPoint = new Point3d(insertPoint.X + posX + offset, insertPoint.Y + posY, 0.0);
            lastTick.EndPoint = new Point3d(lastTick.StartPoint.X, lastTick.StartPoint.Y + 10.0 * LayerMapper.UnitFactor, 0.0);
            DrawingDatabase.AddEntityToCurrentSpace(lastTick);
        }

        /// <summary>
        /// Ticks every 100 distance units starting at the first multiple of 100 after the page
        /// start, labelling them with the hundreds digit.
        /// </summary>
        private void DrawHundredTicks(double posX, double posY, double textHeight)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            // If startDistance formats as 2370, the last two characters 70 place the first tick at
            // (100 - 70) * distanceFactor.
            string digits = startDistance.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
            if (digits.Length > 2)
                digits = digits.Substring(digits.Length - 2, 2);

            double offset = (100 - int.Parse(digits)) * distanceFactor;
            int number = 1;

            // The third-last character gives the starting label; for 2370 that is 3 + 1 = 4.
            digits = startDistance.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
            if (digits.Length > 2)
                number = int.Parse(digits.Substring(digits.Length - 3, 1)) + 1;

            // The run is limited to what remains of the profile, at most one page width, or the
            // whole profile when not paged.
            double limit = segmentLength;
            if ((profile[profile.Length - 1].X - startDistance) * distanceFactor <= segmentLength)
                limit = (profile[profile.Length - 1].X - startDistance) * distanceFactor;
            if (!isSegmented)
                limit = profile[profile.Length - 1].X * distanceFactor;

            // Labels run 1 to 9; at 10 no text is drawn and the count resets, so the tick at each
            // thousand has no digit. Example from 4: 2400 to 2900 get 4 to 9, 3000 gets none, and
            // 3100 gets 1.
            while (offset <= limit)
            {
                if (number < 10)
                {
                    DBText text = new DBText();
                    text.Height = textHeight;
                    text.TextString = number.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                    text.Position = new Point3d(insertPoint.X + posX + offset + 1.0 * LayerMapper.UnitFactor, insertPoint.Y + posY + 1.0 * LayerMapper.UnitFactor, 0.0);
                    DrawingDatabase.AddEntityToCurrentSpace(text);
                }

                // The reset to 0 is followed by the increment below, so the next label is 1.
                if (number == 10)
                    number = 0;

                Line tick = new Line();
                tick.StartPoint = new Point3d(insertPoint.X + posX + offset, insertPoint.Y + posY, 0.0);
                tick.EndPoint = new Point3d(tick.StartPoint.X, tick.StartPoint.Y + 10.0 * LayerMapper.UnitFactor, 0.0);
                DrawingDatabase.AddEntityToCurrentSpace(tick);

                number++;
                offset += 100.0 * distanceFactor;
            }
        }

        /// <summary>
        /// Marks every multiple of 1000 distance units within the page with an inserted block and
        /// its thousand count.
        /// </summary>
        private void DrawKilometerMarks(double posX, double posY, double textHeight)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            // The first mark is the next whole thousand, so the count starts at the integer part
            // of startDistance/1000 plus 1.
            int kilometer = (int)(startDistance / 1000.0);

            string digits = startDistance.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
            if (digits.Length > 3)
                digits = digits.Substring(digits.Length - 3, 3);

            // If startDistance formats as 2370, the last three characters give (1000 - 370) *
            // distanceFactor to the first mark, labelled 3.
            double offset = (1000 - int.Parse(digits)) * distanceFactor;
            kilometer++;

            double limit = segmentLength;
            if ((profile[profile.Length - 1].X - startDistance) * distanceFactor <= segmentLength)
                limit = (profile[profile.Length - 1].X - startDistance) * distanceFactor;
            if (!isSegmented)
                limit = profile[profile.Length - 1].X * distanceFactor;

            // The limit comes from the same rule as DrawHundredTicks, computed independently here.
            while (offset <= limit)
            {
                if (kilometer > 0)
                {
                    // The decoded block goes 2.5 units above the item position, and the count text
                    // 3 units to its right.
                    Point3d markPoint = new Point3d(insertPoint.X + posX + offset, insertPoint.Y + posY + 2.5 * LayerMapper.UnitFactor, 0.0);
                    DrawingDatabase.InsertBlock(ProtectionGuard.DecodeBase64Text("awBpAGwAbAA="), ProtectionGuard.DecodeBase64Text("RABNAFQA"), LayerMapper.UnitFactor, 0.0, markPoint);

                    DBText text = new DBText();
                    text.Height = textHeight;
                    text.TextString = kilometer.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                    text.Position = new Point3d(markPoint.X + 3.0 * LayerMapper.UnitFactor, markPoint.Y, 0.0);
                    DrawingDatabase.AddEntityToCurrentSpace(text);
                }

                kilometer++;
                offset += 1000.0 * distanceFactor;
            }
        }

        /// <summary>
        /// Draws one wide polyline along the page with a V at each interior route vertex inside the
        /// window, pointing up for angles of 180 or more and down otherwise.
        /// </summary>
        private void DrawBendSymbols(double posX, double posY, Polyline path)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            // The window matches DrawVertexAngles, but ends are excluded here because both
            // comparisons are strict.
            double startDist = startDistance * distanceFactor;
            double endDist = path.Length;
            if (startDist + segmentLength < endDist && isSegmented)
                endDist = startDist + segmentLength;

            Polyline symbol = new Polyline();
            PolylineUtilities util = new PolylineUtilities();
            double angle;
            double dist = 0.0;
            double width = 0.4 * LayerMapper.UnitFactor;

            // Every vertex has the same start and end width of 0.4 template units.
            symbol.AddVertexAt(0, new Point2d(insertPoint.X + posX, insertPoint.Y + posY), 0.0, width, width);

            for (int index = 1; index < path.NumberOfVertices - 1; index++)
            {
                dist = path.GetDistAtPoint(path.GetPoint3dAt(index));

                // Each V is three vertices: 5 units before the vertex position, an apex 5 units up
                // or down, and 5 units after.
                if (dist > startDist && dist < endDist)
                {
                    symbol.AddVertexAt(symbol.NumberOfVertices, new Point2d(insertPoint.X + posX + dist - startDist - 5.0 * LayerMapper.UnitFactor, insertPoint.Y + posY), 0.0, width, width);

                    angle = util.AngleCounterClockwise(path.GetPoint3dAt(index - 1), path.GetPoint3dAt(index), path.GetPoint3dAt(index + 1));
                    angle = PolylineUtilities.ToPackedDegrees(angle);

                    // The two checks are exhaustive, so exactly one apex is added.
                    if (angle >= 180.0)
                        symbol.AddVertexAt(symbol.NumberOfVertices, new Point2d(insertPoint.X + posX + dist - startDist, insertPoint.Y + posY + 5.0 * LayerMapper.UnitFactor), 0.0, width, width);
                    if (angle < 180.0)
                        symbol.AddVertexAt(symbol.NumberOfVertices, new Point2d(insertPoint.X + posX + dist - startDist, insertPoint.Y + posY - 5.0 * LayerMapper.UnitFactor), 0.0, width, width);

                    symbol.AddVertexAt(symbol.NumberOfVertices, new Point2d(insertPoint.X + posX + dist - startDist + 5.0 * LayerMapper.UnitFactor, insertPoint.Y + posY), 0.0, width, width);
                }
            }

            // If the route continues past the window, the line ends at a full page width;
            // otherwise it ends at the page's last profile point.
            if (path.Length > endDist)
                symbol.AddVertexAt(symbol.NumberOfVertices, new Point2d(insertPoint.X + posX + segmentLength, insertPoint.Y + posY), 0.0, width, width);
            else
                symbol.AddVertexAt(symbol.NumberOfVertices, new Point2d(insertPoint.X + posX + (profile[lastIndex].X - startDistance) * distanceFactor, insertPoint.Y + posY), 0.0, width, width);

            DrawingDatabase.AddEntityToCurrentSpace(symbol);
        }

        /// <summary>
        /// Blue background grid for the value band, with lines every 5 template units.
        /// </summary>
        private void DrawGrid(double posX, double posY)
        {
            posX *= LayerMapper.UnitFactor;
            posY *= LayerMapper.UnitFactor;

            double rowOffset = 0.0;
            // Rows start at the band bottom and stay below its top. Example: bandHeight 100 with
            // UnitFactor 1 gives rows at 0 to 95.
            while (rowOffset < bandHeight)
            {
                Line row = new Line();
                row.StartPoint = new Point3d(insertPoint.X + posX, insertPoint.Y + posY - bandHeight / 2.0 + rowOffset, 0.0);
                row.EndPoint = new Point3d(row.StartPoint.X + segmentLength, row.StartPoint.Y, 0.0);
                row.Color = Color.FromColor(System.Drawing.Color.Blue);
                DrawingDatabase.AddEntityToCurrentSpace(row);

                rowOffset += 5.0 * LayerMapper.UnitFactor;
            }

            double columnOffset = 0.0;
            // Columns run across one page width, including a column at segmentLength when it is a
            // multiple of the step.
            while (columnOffset <= segmentLength)
            {
                Line column = new Line();
                column.StartPoint = new Point3d(insertPoint.X + posX + columnOffset, insertPoint.Y + posY - bandHeight / 2.0, 0.0);
                column.EndPoint = new Point3d(column.StartPoint.X, column.StartPoint.Y + bandHeight, 0.0);
                column.Color = Color.FromColor(System.Drawing.Color.Blue);
                DrawingDatabase.AddEntityToCurrentSpace(column);

                columnOffset += 5.0 * LayerMapper.UnitFactor;
            }
        }
    }
}
