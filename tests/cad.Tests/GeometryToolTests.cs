/*
 * Exercises the geometry commands: cut, offset trimming, mypoly and its jig keywords,
 * plselectmove, zp, shapetoblock and the load and activation hooks. Helpers add squares, lines and
 * shapes to model space. Dispatch loads the plug-in assembly into the host and executes a command
 * by name, closing any modal form it opens. Several commands work by sending command lines rather
 * than drawing, so Sent keeps the printed lines that start with "Command: ". PointsOf then pulls
 * the x,y,z words out of those lines for one command name.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using PolylineJigs;
using Xunit;
using AcadHost = Autodesk.AutoCAD.Host;

namespace cad.Tests
{
    public class GeometryToolTests
    {
        /// <summary>
        /// Builds a closed 10 by 10 square from (0,0). With ccw the corners run (0,0), (10,0),
        /// (10,10), (0,10); otherwise the same corners run in reverse, which flips the winding but
        /// keeps the shape.
        /// </summary>
        static Polyline Square(bool ccw)
        {
            Polyline pl = new Polyline { Closed = true };
            double[] x = { 0, 10, 10, 0 }, y = { 0, 0, 10, 10 };
            for (int i = 0; i < 4; i++) pl.AddVertexAt(i, new Point2d(x[ccw ? i : 3 - i], y[ccw ? i : 3 - i]), 0, 0, 0);
            return Cad.Add(pl);
        }

        static Line AddLine(double x1, double y1, double x2, double y2) { return Cad.Add(new Line(new Point3d(x1, y1, 0), new Point3d(x2, y2, 0))); }

        /// <summary>
        /// The shape sits at (x, 1) with rotation 0.5 on layer 0, and ShapeToBlock is checked to
        /// carry that rotation over.
        /// </summary>
        static Shape AddShape(string name, double x) { return Cad.Add(new Shape { Name = name, Position = new Point3d(x, 1, 0), Rotation = 0.5, Layer = "0" }); }

        /// <summary>Loads the plug-in into the host and runs the command as the host dispatches it.</summary>
        static string Dispatch(string command, string answers)
        {
            // The assembly is loaded before Execute so the host can find the command by name.
            AcadHost.Load(typeof(MainClass).Assembly);
            return Cad.Run(answers, () => Dialogs.CloseAll(() => AcadHost.Execute(command)));
        }

        /// <summary>The command lines sent to the host, and the points of those that start with name.</summary>
        static string[] Sent(string output) { return output.Split('\n').Where(l => l.StartsWith("Command: ")).ToArray(); }
        /// <summary>
        /// A word counts as a point only if it has exactly two commas. Only X and Y are parsed, and
        /// Z is set to 0. The trailing space after name keeps a longer command that shares the
        /// prefix from matching.
        /// </summary>
        static Point3d[] PointsOf(string[] sent, string name)
        {
            return sent.Where(l => l.StartsWith("Command: " + name + " ")).SelectMany(l => l.Split(' '))
                .Where(w => w.Count(c => c == ',') == 2).Select(w => { string[] v = w.Split(','); return new Point3d(double.Parse(v[0]), double.Parse(v[1]), 0); }).ToArray();
        }

        [Fact]
        public void CutTurnsAClosed2dPolylineIntoAClosedOneOnItsLayerAndRunsAlongTheEdgesOfSixRings()
        {
            Cad.Reset();
            // The square becomes a heavy Polyline2d with its own layer and linetype, which cut
            // must copy to its result.
            Polyline square = Cad.Pline(0, 0, 10, 0, 10, 10, 0, 10);
            square.Closed = true;
            Polyline2d boundary = square.ConvertTo(false);
            boundary.Layer = "L5";
            boundary.Linetype = "X35";
            Cad.Add(boundary);
            string[] sent = Sent(Dispatch("cut", "0,5\n"));
            string zoom = "Command: " + Cad.Hidden("WgBvAG8AbQA=") + " ";
            // The first line zooms a window reaching 5 past the square on every side, from -5,-5
            // to 15,15.
            Assert.StartsWith(zoom + Cad.Hidden("VwA=") + " -5,-5,0 15,15,0", sent.First());
            Assert.Equal(zoom + Cad.Hidden("UAA="), sent.Last().TrimEnd());
            // 24 lines are sent, four for each of the six rings around the square.
            Assert.Equal(24, sent.Count(l => l.StartsWith("Command: " + Cad.Hidden("VABSAEkATQA="))));
            // Every point sent is more than 5.7 from the centre (5,5) in the larger of its x and y
            // distances. That puts it at least 0.7 outside the square's half-width of 5.
            Assert.All(PointsOf(sent, Cad.Hidden("VABSAEkATQA=")), q => Assert.True(Math.Max(Math.Abs(q.X - 5), Math.Abs(q.Y - 5)) > 5.7));
            // The single Polyline left is closed and keeps the boundary's layer and linetype.
            Polyline pl = Cad.ModelSpace().OfType<Polyline>().Single();
            Assert.Equal(new object[] { true, "L5", "X35" }, new object[] { pl.Closed, pl.Layer, pl.Linetype });
        }

        [Theory, InlineData(true), InlineData(false)]
        public void TrimOffsetsTakesTheSideWithTheLargerArea(bool ccw)
        {
            Cad.Reset();
            Square(ccw);
            // OffsetDrawer is called directly, with one pick at 0,5 on the square's left edge.
            Point3d[] p = PointsOf(Sent(Cad.Run("0,5\n", new OffsetDrafting.OffsetDrawer().ProcessSelectedEntity)), Cad.Hidden("VABSAEkATQA="));
            Assert.Equal(48, p.Length);
            Assert.All(p, q => Assert.True(Math.Max(Math.Abs(q.X - 5), Math.Abs(q.Y - 5)) > 5.7));
            // For either winding the outermost points reach x -4.8 and y 14.8, which is 4.8
            // outside the square.
            Assert.Equal(-4.8, p.Min(q => q.X), 6);
            Assert.Equal(14.8, p.Max(q => q.Y), 6);
        }

        [Fact]
        public void MypolyKeepsTheDrawnPolylineOnEnterWithArcsFromArcToLineAndNothingOnCancel()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            // After A, the segments to 20 and 30 are arcs with bulge 0.5; after L, the segment to
            // 40 is a line again; the final Enter keeps the polyline.
            Cad.Run("0,0\n10,0\nA\n20,0\n30,0\nL\n40,0\n\n", main.MyPolyJig);
            Polyline pl = Cad.ModelSpace().OfType<Polyline>().Single();
            Assert.Equal(new[] { 0.0, 10, 20, 30, 40 }, Enumerable.Range(0, pl.NumberOfVertices).Select(i => pl.GetPoint2dAt(i).X));
            Assert.Equal(new[] { 0, 0.5, 0.5, 0 }, Enumerable.Range(0, 4).Select(pl.GetBulgeAt));
            // This run ends with ^C, so model space still holds only the first polyline.
            Cad.Run("30,0\n40,0\n^C\n", main.MyPolyJig);
            Assert.Single(Cad.ModelSpace());
        }

        // The perpendicular keyword J, with the cursor's vertex at the origin: a point on the line of the last segment, and a last
        // vertex where the cursor's lies. Both leave finite vertices.
        [Theory]
        [InlineData("20,0\n10,10\n", "20,0 10,10 0,0")]
        [InlineData("10,0\n0,0\n", "10,0 0,0")]
        public void MypolyPerpendicularKeywordKeepsTheVerticesFinite(string points, string vertices)
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Cad.Run(points + Cad.Hidden("SgA=") + "\n5,5\n\n", main.MyPolyJig);
            // The vertices are compared as a string of x,y pairs.
            Assert.Equal(vertices, Cad.Verts(Cad.ModelSpace().OfType<Polyline>().Single()));
        }

        // The angle-and-distance keyword: the point at a D.MMSS angle from the back-direction (its azimuth) and a distance. The
        // moving vertex is at the origin, the fixed one at (x, y); 180 and 10 go on straight to -2(x, y).
        [Theory]
        [InlineData(3, 4, 180, -6, -8)]
        [InlineData(-3, 4, 180, 6, -8)]
        [InlineData(-3, -4, 180, 6, 8)]
        [InlineData(3, -4, 180, -6, 8)]
        [InlineData(5, 0, 180, -10, 0)]
        [InlineData(-5, 0, 180, 10, 0)]
        [InlineData(0, 5, 90, 10, 0)]
        [InlineData(0, 5, 30.1530, 5.0390, 8.6376)]
        [InlineData(0, 5, 30.15, 5.0377, 8.6384)]
        public void JigAngleKeywordTurnsTheDmsAngleFromTheAzimuth(double x, double y, double dms, double ex, double ey)
        {
            Cad.Reset();
            PolylineDrawJig jig = new PolylineDrawJig(Matrix3d.Identity);
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The first drag takes the fixed vertex x,y and AddVertex fixes it. The second drag
            // takes the keyword, the D.MMSS angle and the distance 10. For (0,5) and 90, the back
            // direction points north and turning 90 clockwise points east, so the vertex lands at
            // (10,0). Likewise 30.1530 is 30°15'30", which gives (5.0390, 8.6376).
            Cad.Run(x + "," + y + "\n" + Cad.Hidden("VwA=") + "\n" + dms + "\n10\n", () => { ed.Drag(jig); jig.AddVertex(); ed.Drag(jig); });
            Point2d p = ((Polyline)jig.GetEntity()).GetPoint2dAt(1);
            Assert.Equal(ex, p.X, 4);
            Assert.Equal(ey, p.Y, 4);
            // Converting 30.1530 to radians and back returns it to 9 decimals.
            Assert.Equal(30.1530, PolylineDrawJig.RadiansToDms(PolylineDrawJig.DmsToRadians(30.1530)), 9);
        }

        [Fact]
        public void PlselectdoCopiesWhatTheBoundaryCrossesAndMovesWhatLiesWithin()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Square(true);
            // The lines lie inside the square, across its right edge and wholly outside it.
            Line inside = AddLine(2, 2, 4, 4), crossing = AddLine(8, 5, 15, 5), outside = AddLine(20, 0, 30, 0);
            // The answers are the square at 0,5, base 0,0, second point 0,100 and Enter. The
            // inside and crossing lines are copied 100 up, and all three originals stay where they
            // were.
            Cad.Run("0,5\n0,0\n0,100\n\n", main.plselectmove);
            Assert.Equal(new[] { 2.0, 8, 20 }, Cad.ModelSpace().OfType<Line>().Where(l => l.StartPoint.Y < 50).Select(l => l.StartPoint.X));
            Assert.Equal(new[] { 2.0, 8 }, Cad.ModelSpace().OfType<Line>().Where(l => l.StartPoint.Y > 50).Select(l => l.StartPoint.X));
            // Answering 2 at the last prompt moves instead: only the inside line shifts by (50,0).
            Cad.Run("0,5\n0,0\n50,0\n2\n", main.plselectmove);
            Assert.Equal(new Point3d(52, 2, 0), inside.StartPoint);
            Assert.Equal(new Point3d(8, 5, 0), crossing.StartPoint);
            Assert.Equal(new Point3d(20, 0, 0), outside.StartPoint);
        }

        [Fact]
        public void ZpTurnsTheSelectionAboutTheFirstPointByTheBearing()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Line line = AddLine(1, 1, 4, 5);
            // The line from (1,1) to (4,5) is 5 long. Turning it about (1,1) so that the bearing
            // from 1,1 to 4,5 points along +X puts its end at (6,1).
            Cad.Run("all\n1,1\n4,5\n", main.DrawZpLine);
            Assert.Equal(6, line.EndPoint.X, 9);
            Assert.Equal(1, line.EndPoint.Y, 9);
        }

        [Fact]
        public void ShapetoblockReplacesShapesWithABlockAndLeavesTheOthers()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            // UnitFactor 2 shows up below as the inserted blocks' X scale.
            LayerMapping.LayerMapper.UnitFactor = 2;
            Database file = new Database();
            file.ModelSpace.AppendEntity(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
            // This drawing is saved in the working directory under the shape's name, so the shape
            // named fileblock7 can be replaced from the file.
            file.SaveAs("fileblock7" + Cad.Hidden("LgBkAHcAZwA="), DwgVersion.Current);
            Cad.AddRecord(Cad.Db.BlockTableId, new BlockTableRecord { Name = "inblock7" });
            AddShape("inblock7", 1);
            AddShape("fileblock7", 2);
            // noblock7 has neither a definition nor a file, so this shape is left as it is.
            Shape none = AddShape("noblock7", 3);
            try { Cad.Run("", main.ShapeToBlock); }
            finally { File.Delete("fileblock7" + Cad.Hidden("LgBkAHcAZwA=")); }
            // The blocks keep the shapes' order and their rotation of 0.5.
            Assert.Equal(new[] { "inblock7", "fileblock7" }, Cad.ModelSpace().OfType<BlockReference>().Select(b => b.Name));
            Assert.All(Cad.ModelSpace().OfType<BlockReference>(), b => Assert.Equal(0.5, b.Rotation));
            Assert.Equal(2, Cad.ModelSpace().OfType<BlockReference>().First().ScaleFactors.X);
            Assert.Same(none, Cad.ModelSpace().OfType<Shape>().Single());
        }

        [Fact]
        public void LoadHooksTheDocumentAndActivationReloadsTheSettingsAndHooksTheNewOne()
        {
            Cad.Reset();
            Application.SetSystemVariable(Cad.Hidden("VQBTAEUAUgBJADUA"), 500);
            // The two values reappear below as ScaleFactor 500 and UnitFactor 0.5, which is 1
            // divided by 2.
            Application.SetSystemVariable(Cad.Hidden("VQBTAEUAUgBJADQA"), 2);
            AcadHost.Load(typeof(MainClass).Assembly);
            // Loading writes the 500 into a third system variable.
            Assert.Contains("500", (string)Application.GetSystemVariable(Cad.Hidden("TQBvAGQAZQBNAGEAYwByAG8A")));
            // Once the line is tagged, hovering at its midpoint shows the tag as a tooltip.
            new PolylineTools.PolylineUtilities().TagEntityName(AddLine(0, 0, 10, 0), "tagged");
            Assert.Contains("tagged", Application.DocumentManager.MdiActiveDocument.Editor.MoveCursor(new Point3d(5, 0, 0)));

            // Activating a new document reloads both factors from the system variables.
            Application.DocumentManager.Activate(new Document(new Database()));
            Assert.Equal(500, LayerMapping.LayerMapper.ScaleFactor);
            Assert.Equal(0.5, LayerMapping.LayerMapper.UnitFactor);
            Cad.AddRecord(Cad.Db.BlockTableId, new BlockTableRecord { Name = "inblock7" });
            AddShape("inblock7", 1);
            Cad.Run("", () => AcadHost.Execute(Cad.Hidden("YwBsAG8AcwBlAA==")));
            // The command run in the new document scales the block by the reloaded UnitFactor of
            // 0.5.
            Assert.Equal(0.5, Cad.ModelSpace().OfType<BlockReference>().Single().ScaleFactors.X);
        }
    }
}
