/*
 * Tests commands that label points and tag entities: coordinate leaders, control points with name
 * and elevation, fixed or random elevation blocks, editing and erasing their labels, name tags
 * shown as tooltips, and filling a boundary with a grid of blocks. Start resets the drawing, sets
 * UnitFactor 1 and BaseOffset 0, and defines the given block names so the commands can insert
 * them. Texts, Blocks and Label read the results back from model space. Label takes a block's one
 * attribute that is not erased. Answers are typed through Cad.Run, with ^C standing for a cancel.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace cad.Tests
{
    /// <summary>bzzb, DrawKZD, BGC, EditHeight, EH, setname (with its tooltip) and tcblock.</summary>
    public class PointLabelTests
    {
        /// <summary>The elevation block BGC inserts and EditHeight and EH look for.</summary>
        static readonly string ElevationBlock = Cad.Hidden("ZwBjADIAMAAwAA==");

        /// <summary>A new MainClass with plain map settings and the named blocks defined in the drawing.</summary>
        static MainClass Start(params string[] blocks)
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            LayerMapping.LayerMapper.UnitFactor = 1;
            LayerMapping.LayerMapper.BaseOffset = 0;
            foreach (string name in blocks) Cad.AddRecord(Cad.Db.BlockTableId, new BlockTableRecord { Name = name });
            return main;
        }

        static string[] Texts() { return Cad.ModelSpace().OfType<DBText>().Select(t => t.TextString).ToArray(); }
        static BlockReference[] Blocks() { return Cad.ModelSpace().OfType<BlockReference>().ToArray(); }
        /// <summary>
        /// Single throws if a block has no live attribute or more than one.
        /// </summary>
        static AttributeReference Label(BlockReference b) { return b.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)id.GetObject(OpenMode.ForRead)).Single(a => !a.IsErased); }

        [Fact]
        public void BzzbLeaderWritesThePickedCoordinatesRightOrLeftOfTheElbow()
        {
            MainClass main = Start();
            // Both leaders pick 10,20. The first elbow at 30,40 lies to its right and the second
            // at 0,40 to its left.
            Cad.Run("1\n10,20\n30,40\n1\n10,20\n0,40\n", () => { main.DrawDimensionText(); main.DrawDimensionText(); });
            Line[] lines = Cad.ModelSpace().OfType<Line>().ToArray();
            Assert.Equal(4, lines.Length);
            Assert.Equal(new Point3d(30, 40, 0), lines[0].EndPoint);
            // The second line of each leader runs on past the elbow, to the right in the first
            // leader and to the left in the second.
            Assert.True(lines[1].EndPoint.X > 30 && lines[3].EndPoint.X < 0);
            // The first text holds the Y value 20.000 and the second the X value 10.000, each
            // after its own prefix.
            Assert.Equal(new[] { Cad.Hidden("WAA9AA==") + "20.000", Cad.Hidden("WQA9AA==") + "10.000" }, Texts().Take(2));
            // The left-hand text starts where its line ends.
            Assert.Equal(lines[3].EndPoint.X, Cad.ModelSpace().OfType<DBText>().Last().Position.X);
        }

        [Fact]
        public void BzzbRoundsEachCoordinateToTensUpFromSevenAndAHalf()
        {
            MainClass main = Start();
            // Mode 2 rounds to tens, going up only from 7.5. Thus 1237.6 and 1237.5 become 1240,
            // while 1234.8 and 1232.4 become 1230.
            Cad.Run("2\n1234.8,1237.6\n1237.5,1232.4\n^C\n", main.DrawDimensionText);
            string x = Cad.Hidden("WAA9AA=="), y = Cad.Hidden("WQA9AA==");
            Assert.Equal(new[] { x + "1240", y + "1230", x + "1230", y + "1240" }, Texts());
            // The first text sits at (1236, 1238.5), which is 1.2 right of and 0.9 above the first
            // pick.
            Assert.Equal(new Point3d(1236, 1238.5, 0), Cad.ModelSpace().OfType<DBText>().First().Position);
        }

        [Fact]
        public void DrawKzdPlacesTheBlockAtItsElevationWithNameElevationAndUnderline()
        {
            MainClass main = Start("K1");
            // The answers are block K1, name P7, elevation 12.5, then the insertion point.
            Cad.Run("K1\nP7\n12.5\n100,200\n", main.DrawKzdBlock);
            BlockReference b = Blocks().Single();
            Assert.Equal("K1", b.Name);
            Assert.Equal(new Point3d(100, 200, 12.5), b.Position);
            Assert.Equal(new[] { "P7", "12.500" }, Texts());
            // The underline starts 2 to the right of the insertion point.
            Assert.Equal(new Point3d(102, 200, 0), Cad.ModelSpace().OfType<Line>().Single().StartPoint);
        }

        [Fact]
        public void BgcInsertsTheElevationBlockWithTheTypedElevation()
        {
            MainClass main = Start(ElevationBlock);
            // Option 1, point 10,20, elevation 12.34, then a cancel.
            Cad.Run("1\n10,20\n12.34\n^C\n", main.RunBgcTool);
            BlockReference b = Blocks().Single();
            Assert.Equal(new Point3d(10, 20, 12.34), b.Position);
            Assert.Equal("12.34", Label(b).TextString);
            // The label uses the drawing's current text style.
            Assert.Equal(Cad.Db.Textstyle, Label(b).TextStyleId);
        }

        [Theory]
        [InlineData("2\n12\n10\n", 10, 11.99)]
        [InlineData("2\n5\n5\n", 5, 5)]
        public void BgcRandomElevationsStayWithinTheBoundsUpperExcluded(string bounds, double low, double high)
        {
            MainClass main = Start(ElevationBlock);
            // The bounds are typed as 12 then 10, followed by 40 picks at 1,1.
            Cad.Run(bounds + string.Concat(Enumerable.Repeat("1,1\n", 40)) + "^C\n", main.RunBgcTool);
            Assert.Equal(40, Blocks().Length);
            // Every Z stays between 10 and 11.99, so the upper bound 12 is never reached; equal
            // bounds of 5 give exactly 5.
            Assert.All(Blocks(), b => Assert.InRange(b.Position.Z, low, high));
            // Each label shows its block's Z to two decimals.
            Assert.All(Blocks(), b => Assert.Equal(b.Position.Z.ToString("0.00"), Label(b).TextString));
        }

        [Fact]
        public void BgcEndsOnCancelAtAnyPrompt()
        {
            MainClass main = Start(ElevationBlock);
            // The later answers after ^C are never read, so only one block is made.
            Cad.Run("1\n1,1\n2\n3,3\n^C\n4,4\n", main.RunBgcTool);
            Assert.Single(Blocks());
            // Cancelling at each prompt, or answering 3, adds no block.
            foreach (string answers in new[] { "^C\n", "2\n^C\n", "2\n12\n^C\n", "2\n12\n10\n^C\n1,1\n", "3\n1,1\n" })
                Cad.Run(answers, main.RunBgcTool);
            Assert.Single(Blocks());
        }

        [Fact]
        public void EditHeightChangesTheLabelAndTheBlocksZ()
        {
            MainClass main = Start(ElevationBlock);
            Cad.Run("1\n10,20\n12\n^C\n10,20\n15.5\n", () => { main.RunBgcTool(); main.EditHeight(); });
            BlockReference b = Blocks().Single();
            Assert.Equal(15.5, b.Position.Z);
            // The new height is written with two decimals, as 15.50.
            Assert.Equal("15.50", Label(b).TextString);
        }

        [Fact]
        public void EhErasesTheLabelsOfTheSelectedElevationBlocksOrOfOnePicked()
        {
            MainClass main = Start(ElevationBlock);
            // Three blocks are placed, at x 0, 10 and 20.
            Cad.Run("1\n0,0\n1\n10,0\n2\n20,0\n3\n^C\n", main.RunBgcTool);
            BlockReference[] b = Blocks();
            // With the first two blocks preselected, the command needs no typed answer.
            Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(new[] { b[0].ObjectId, b[1].ObjectId });
            Cad.Run("", main.EaseHeight);
            Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[0]);
            // With the selection cleared, the command takes a single pick on the third block.
            Cad.Run("20,0\n", main.EaseHeight);
            Assert.All(b, x => Assert.True(x.AttributeCollection.Cast<ObjectId>().All(id => id.IsErased)));
        }

        [Fact]
        public void SetnameRoleShowsAsTooltipExceptWhileACommandRuns()
        {
            Cad.Reset();
            Autodesk.AutoCAD.Host.Load(typeof(MainClass).Assembly);
            Cad.Add(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            var doc = Application.DocumentManager.MdiActiveDocument;
            Cad.Run("5,0\nroad\n", () => Dialogs.CloseAll(() => Autodesk.AutoCAD.Host.Execute("setname")));
            // Hovering 0.5 off the line shows its tag; 3 off, it shows nothing.
            Assert.Contains("road", doc.Editor.MoveCursor(new Point3d(5, 0.5, 0)));
            Assert.Equal("", doc.Editor.MoveCursor(new Point3d(5, 3, 0)));
            // While another command runs the tooltip is empty, and it comes back once that command
            // ends.
            doc.RaiseCommandWillStart("LINE");
            Assert.Equal("", doc.Editor.MoveCursor(new Point3d(5, 0, 0)));
            doc.RaiseCommandEnded("LINE");
            Assert.Contains("road", doc.Editor.MoveCursor(new Point3d(5, 0, 0)));
            // After zoom runs through the host, hovering the line gives an empty tooltip.
            Cad.Run("", () => Autodesk.AutoCAD.Host.Execute("zoom"));
            Assert.Equal("", doc.Editor.MoveCursor(new Point3d(5, 0, 0)));
        }

        [Fact]
        public void ASecondTagReplacesTheFirstAndOtherKeysStayBesideIt()
        {
            MainClass main = Start();
            Line line = Cad.Add(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            // A record under another key must survive the tagging.
            CadTools.DrawingDatabase.SetExtensionRecord(line.ObjectId, "other", new ResultBuffer(new TypedValue(1, "kept")));
            Cad.Run("5,0\nroad\n5,0\nriver\n", () => { main.setname(); main.setname(); });
            var record = CadTools.DrawingDatabase.GetExtensionRecord(line.ObjectId, Cad.Hidden("RQBuAHQAaQB0AHkATgBhAG0AZQA=")).Cast<TypedValue>();
            // The tag record holds only the second name.
            Assert.Equal("river", record.Single().Value);
            Assert.Equal("kept", CadTools.DrawingDatabase.GetExtensionRecord(line.ObjectId, "other").Cast<TypedValue>().Single().Value);
            // Asking for a key that was never set returns null.
            Assert.Null(CadTools.DrawingDatabase.GetExtensionRecord(line.ObjectId, "missing"));
        }

        [Fact]
        public void TcblockFillsADrawnBoundaryWithTheFixedBlockOnA100GridAndErasesIt()
        {
            MainClass main = Start(Cad.Hidden("YQBjAGYAZwB3AA=="));
            Cad.AddRecord(Cad.Db.LayerTableId, new LayerTableRecord { Name = Cad.Hidden("dABrAA==") });
            // The answers L, B and 4 are followed by a 360-by-360 square boundary drawn from
            // 120,120, closed with Enter.
            Cad.Run("L\nB\n4\n120,120\n480,120\n480,480\n120,480\n\n", main.TcBlock);
            // The drawn boundary is erased once it has been filled.
            Assert.Empty(Cad.ModelSpace().OfType<Polyline>());
            Assert.Equal(9, Blocks().Length);
            Assert.All(Blocks(), b => Assert.Equal(Cad.Hidden("dABrAA=="), b.Layer));
        }

        [Theory]
        [InlineData(false, "120,120 490,120 120,490", "200,200 200,300 200,400 300,200 300,300 400,200")]
        [InlineData(true, "120,120 480,120 480,480 120,480", "120,320 220,320 320,220 320,420 420,320")]
        public void InsertBlockGridKeepsTheGridPointsInsideTheBoundary(bool staggered, string boundary, string expected)
        {
            Start("blk");
            Polyline pl = new Polyline { Closed = true };
            foreach (string p in boundary.Split(' '))
                pl.AddVertexAt(pl.NumberOfVertices, new Point2d(double.Parse(p.Split(',')[0]), double.Parse(p.Split(',')[1])), 0, 0, 0);
            Cad.Add(pl);
            // The grid spacing is 100 both ways. Unstaggered, the triangle keeps the multiples of
            // 100 whose x+y stays within 600, so (200,400) is kept and (300,400) is dropped.
            new PolylineMarking.PolylineMarker().InsertBlockGrid(staggered, "0", "blk", pl, 100, 100, "Continuous");
            Assert.Equal(expected, string.Join(" ", Blocks().Select(b => b.Position.X + "," + b.Position.Y)));
        }
    }
}
