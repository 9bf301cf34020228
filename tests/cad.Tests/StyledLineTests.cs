using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LayerMapping;
using Xunit;

namespace cad.Tests
{
    /// <summary>WQ, fw, dl, GL, k, s, drawpline, t, insblock; PolylineDrawer's keywords; GetBearing.</summary>
    public class StyledLineTests
    {
        /// <summary>
        /// Path3 is an L-shaped path (east, then north), and Square is an open, clockwise 10-unit
        /// square. A blank answer at the end of each ends point input.
        /// </summary>
        const string Path3 = "0,0\n10,0\n10,10\n\n", Square = "0,0\n0,10\n10,10\n10,0\n\n";


        static string Run(Func<MainClass, Action> command, string answers)
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            LayerMapper.UnitFactor = 1;
            LayerMapper.BaseOffset = 0;
            // command(main) is evaluated after the reset, so the returned action works on the new
            // MainClass.
            return Cad.Run(answers, command(main));
        }

        /// <summary>Each command sent as its first letter, point and angle in steps of π/4: "s10,0,0@4".</summary>
        static string Sig(string output)
        {
            // A last token ending with this decoded suffix is read as an angle; any other last
            // token leaves the signature without an angle.
            string r = Cad.Hidden("cgA=");
            return string.Join(" ", output.Split('\n').Where(l => l.StartsWith("Command: ")).Select(l =>
            {
                string[] t = l.Trim().Split(' ');
                // t[1] is the command name; a leading '-' is dropped and only its first letter is
                // kept. t[3] is the point.
                string a = t[t.Length - 1], s = t[1].TrimStart('-').Substring(0, 1) + t[3];
                // Angles are counted in quarter turns and rounded to 9 places to absorb float
                // error. π becomes "@4" and −π/4 becomes "@-1".
                return a.EndsWith(r) ? s + "@" + Math.Round(double.Parse(a.Substring(0, a.Length - r.Length)) / (Math.PI / 4), 9) : s;
            }));
        }

        static string Role(Entity e)
        {
            ResultBuffer rb = CadTools.DrawingDatabase.GetExtensionRecord(e.ObjectId, Cad.Hidden("RQBuAHQAaQB0AHkATgBhAG0AZQA="));
            // Null when the entity has no such record; otherwise the cast requires the first value
            // to be a string.
            return rb == null ? null : (string)rb.Cast<TypedValue>().First().Value;
        }

        /// <summary>A menu kind: the commands it sends, the entities it leaves, one of them tagged with its role.</summary>
        static void Kind(Func<MainClass, Action> command, string answers, string type, string sig, int entities)
        {
            Assert.Equal(sig, Sig(Run(command, answers)));
            // Counts every entity in model space, not only polylines.
            Assert.Equal(entities, Cad.ModelSpace().Count);
            Assert.Contains(Cad.Hidden(type), Cad.ModelSpace().Select(Role));
        }

        [Fact]
        public void WqWallGetsItsOffsetCopyAndOnNTheTwinLinetype()
        {
            // The offset copy is expected 2 units to the right of each leg: y=-2 beside the
            // eastward leg and x=12 beside the northward one.
            Run(m => m.DrawWqPattern, "2\n" + Path3 + "2\n" + Cad.Hidden("TgA=") + "\n");
            Polyline[] pl = Cad.ModelSpace().OfType<Polyline>().ToArray();
            // The expected twin name is the decoded prefix followed by one more than the number in
            // the second decoded name.
            string twin = Cad.Hidden("eAA=") + (int.Parse(Cad.Hidden("eAA1ADkA").Substring(1)) + 1);
            Assert.Equal(new[] { Cad.Hidden("SgBNAEQA"), twin, Cad.Hidden("nU/Ua4tP9FaZWA==") }, new[] { pl[0].Layer, pl[0].Linetype, Role(pl[0]) });
            Assert.Equal("0,-2 12,-2 12,10", Cad.Verts(pl[1]));
            Assert.Equal(Cad.Hidden("YwBvAG4AdABpAG4AdQBvAHUAcwA="), pl[1].Linetype);
        }

        [Theory]
        [InlineData(4, "", "2mg/Yg==", "i0,0,0@1 i0,10,0@-1 i10,10,0@-3 i10,0,0@-5", 1)]
        [InlineData(6, "3.5\n", "VQDwUzaW", "", 4)]
        [InlineData(7, "2\n", "SADwUzaW", "", 12)]
        [InlineData(8, "", "+l5Re2lyC04akMpe", "i0,0,0@5 i0,10,0@3 i10,10,0@1 i10,0,0@-1", 2)]
        public void FwKinds(int kind, string more, string type, string sig, int entities)
        {
            // For kinds 4 and 8, the inserts follow the clockwise square. Each corner turns the
            // angle by −π/2, and kind 8's angles are kind 4's plus π (@5 against @1).
            Kind(m => m.DrawFW, kind + "\n" + Square + more, type, sig, entities);
        }

        [Fact]
        public void FwUStepWithANegativeOpeningPutsTheCopiesOnTheLeftAndACancelDrawsNone()
        {
            // A −2.5 opening puts the two copies at y=1 and y=2, left of the eastward line;
            // Skip(1) passes over the source polyline.
            Run(m => m.DrawFW, "6\n0,0\n10,0\n\n-2.5\n");
            Assert.Equal(new[] { "0,1 10,1", "0,2 10,2" }, Cad.ModelSpace().OfType<Polyline>().Skip(1).Select(Cad.Verts));
            // A cancelled opening draws no copy and keeps the source.
            Run(m => m.DrawFW, "6\n0,0\n10,0\n\n^C\n");
            Assert.Equal("0,0 10,0", Cad.Verts(Cad.ModelSpace().OfType<Polyline>().Single()));
        }

        [Theory]
        [InlineData(1, "TZE1db9+", "s0,0,0@0 s10,0,0@4 i0,0,0 s10,0,0@2 s10,10,0@6 i10,0,0 i10,10,0")]
        [InlineData(3, "GpCvi79+", "i0,0,0@0 i10,0,0@4 i10,0,0@2 i10,10,0@6")]
        [InlineData(10, "DU6dT9Rri081db9+VFg=", "i0,0,0@0 s0,0,0@0 s10,0,0@4 i10,0,0@2 s10,0,0@2 s10,10,0@6 i10,10,0@2")]
        public void DlSymbolsFollowEachSegment(int kind, string type, string sig)
        {
            // Each leg sends symbols at its start in the leg's direction and at its end turned by
            // π. The east leg gives @0 and @4, and the north leg gives @2 and @6.
            Kind(m => m.DrawDLSS, kind + "\n" + Path3 + "\n", type, sig, 1);
            Polyline pl = Cad.ModelSpace().OfType<Polyline>().Single();
            Assert.Equal(new[] { Cad.Hidden("RwBYAFkAWgA="), Cad.Hidden("YwBvAG4AdABpAG4AdQBvAHUAcwA=") }, new[] { pl.Layer, pl.Linetype });
        }

        [Theory]
        [InlineData(11, Square, "nU/Ua4tPtW0ebQ==", "i0,0,0@5 i0,10,0@3 i10,10,0@1 i10,0,0@-1", 4)]
        [InlineData(12, Square, "bFHvjRZiwZTvjWVo", "i0,0,0@5 i0,10,0@3 i10,10,0@1 i10,0,0@-1", 2)]
        [InlineData(13, "0,0\n20,0\n\n\n2\n", "nU/Ua4tPwZTvjQ==", "", 4)]
        [InlineData(13, "0,0\n20,0\n\n\n^C\n", "nU/Ua4tPwZTvjQ==", "", 1)]
        public void GlKinds(int kind, string more, string type, string sig, int entities)
        {
            // For kind 13, answering the final prompt with 2 leaves 4 entities, while cancelling
            // it leaves only the source line.
            Kind(m => m.DrawGongLu, kind + "\n" + more, type, sig, entities);
        }

        [Fact]
        public void KWaveJoinsTopAndFoot()
        {
            Run(m => m.DrawK, "11\n0,0\n20,0\n\n\n0,5\n20,5\n\n\n");
            Polyline2d top = Cad.ModelSpace().OfType<Polyline2d>().First();
            Assert.Equal(new[] { Cad.Hidden("RABNAFQAWgA="), Cad.Hidden("J1mcZWFX") }, new[] { top.Layer, Role(top) });
            Polyline[] marks = Cad.ModelSpace().OfType<Polyline>().ToArray();
            // The ticks sit every 2 units from x=2 to x=20 on the 20-long top, which gives 10
            // ticks.
            Assert.Equal(10, marks.Length);
            // Ticks alternate between a short one (length 1) and a full one that reaches the foot
            // at y=5.
            Assert.Equal("2,0 2,1|4,0 4,5", Cad.Verts(marks[0]) + "|" + Cad.Verts(marks[1]));
        }

        [Fact]
        public void SPlainLineAsksLinetypeScale()
        {
            string output = Run(m => m.DrawS, "1\n0,0\n20,0\n\n" + Cad.Hidden("WQA=") + "\n");
            Polyline pl = Cad.ModelSpace().OfType<Polyline>().Single();
            Assert.Equal(new[] { Cad.Hidden("UwBYAFMAUwA="), Cad.Hidden("eAAzADMA"), Cad.Hidden("H1cojbNsYZZOVw==") }, new[] { pl.Layer, pl.Linetype, Role(pl) });
            // The transcript must contain the decoded command applied to the new polyline's
            // ObjectId.
            Assert.Contains("Command: " + Cad.Hidden("cABlAGQAaQB0AA==") + " " + pl.ObjectId + " ", output);
        }

        [Fact]
        public void DrawplineTurnsAGridLinetypeToItsTwin()
        {
            string x = Cad.Hidden("eAA=");
            // The answer is a pipe-joined layer, linetype, width and role. The record ending in 41
            // is created first, so the twin of the linetype ending in 40 exists.
            Run(m => () => { Cad.AddRecord(Cad.Db.LinetypeTableId, new LinetypeTableRecord { Name = x + "41" }); m.drawpline(); },
                "L1|" + x + "40|0.3|T1\n0,0\n10,0\n\n" + Cad.Hidden("TgA=") + "\n\n");
            Polyline pl = Cad.ModelSpace().OfType<Polyline>().Single();
            Assert.Equal(new object[] { "L1", x + "41", 0.3, "T1" }, new object[] { pl.Layer, pl.Linetype, pl.ConstantWidth, Role(pl) });
        }

        [Fact]
        public void TDrawsAnotherOfThePickedKindAtItsWidth()
        {
            Polyline2d picked2d = Cad.Pline(0, 20, 10, 20).ConvertTo(false);
            picked2d.ConstantWidth = 0.5;
            // The width answer of 2 times the unit factor of 0.25 gives 0.5. The second drawSame
            // picks the added Polyline2d at 5,20 and takes its own width.
            Run(m => () => { LayerMapper.UnitFactor = 0.25; m.drawpline(); m.drawSame(); Cad.Add(picked2d); m.drawSame(); },
                "L1|c|2|T1\n0,0\n10,0\n\n\n" + "5,0\n0,5\n10,5\n\n\n" + "5,20\n0,25\n10,25\n\n\n");
            Polyline[] pl = Cad.ModelSpace().OfType<Polyline>().ToArray();
            Assert.Equal("0,5 10,5", Cad.Verts(pl[1]));
            // The copy keeps the picked polyline's layer, linetype and role, and is drawn through
            // the newly picked points.
            Assert.Equal(new object[] { "L1", "c", 0.5, "T1" }, new object[] { pl[1].Layer, pl[1].Linetype, pl[1].ConstantWidth, Role(pl[1]) });
            Assert.Equal(0.5, pl[2].ConstantWidth);
        }

        [Fact]
        public void InsblockSendsBlocksAsInsertAndShapesAsShape()
        {
            ObjectId layer = ObjectId.Null;
            string output = Run(m => () =>
            {
                Cad.AddRecord(Cad.Db.BlockTableId, new BlockTableRecord { Name = "B1" });
                Cad.AddRecord(Cad.Db.LayerTableId, new LayerTableRecord { Name = "L1" });
                Cad.Add(new Shape { Name = "S1", Position = new Point3d(3, 3, 0) });
                // The rotation sent to both commands equals this base offset of 0.5.
                LayerMapper.BaseOffset = 0.5;
                m.insertBlock();
                layer = Cad.Db.Clayer;
                m.drawSame();
            }, "L1|B1|T1\n3,3\n");
            string at = Cad.Hidden("XAA="), turn = 0.5 + Cad.Hidden("cgA=");
            // A block insert is sent with the block name, the decoded point token, two scale
            // factors of 1 and the rotation; the shape line below has a single size.
            Assert.Contains("Command: " + string.Join(" ", Cad.Hidden("LQBpAG4AcwBlAHIAdAA="), "B1", at, 1, 1, turn), output);
            Assert.Contains("Command: " + string.Join(" ", Cad.Hidden("cwBoAGEAcABlAA=="), "S1", at, 1, turn), output);
            using (Transaction tr = Cad.Db.TransactionManager.StartTransaction())
                Assert.Equal(((LayerTable)tr.GetObject(Cad.Db.LayerTableId, OpenMode.ForRead))["L1"], layer);
        }

        [Theory]
        [InlineData("VwA=", "0,0\n10,0\n{0}\n90.3\n5\n\n", "0,0 10,0 10.04,5")]
        [InlineData("VwA=", "0,0\n10,0\n{0}\n30.15\n1000\n\n", "0,0 10,0 -853.84,503.77")]
        [InlineData("QgA=", "0,0\n10,0\n{0}\n0,0\n5\n4,0\n3\n\n", "0,0 10,0 4,-3")]
        [InlineData("QgA=", "0,0\n10,0\n{0}\n0,0\n5\n1,0\n1\n\n", "0,0 10,0")]
        [InlineData("RQA=", "0,0\n10,0\n{0}\n5\n\n", "0,0 10,0 15,0")]
        [InlineData("SgA=", "0,0\n10,0\n{0}\n13,5\n\n", "0,0 10,0 10,5 13,5")]
        [InlineData("SgA=", "0,0\n10,10\n{0}\n3,3\n\n", "0,0 10,10 10,10 3,3")]
        [InlineData("SgA=", "0,0\n10,0\n10,0\n{0}\n13,5\n\n", "0,0 10,0 10,0")]
        [InlineData("RwA=", "0,0\n10,0\n10,10\n{0}\n", "0,0 10,0 10,10 0,10 closed")]
        [InlineData("QwA=", "0,0\n10,0\n10,10\n{0}\n", "0,0 10,0 10,10 closed")]
        [InlineData("VQA=", "0,0\n10,0\n10,10\n{0}\n{0}\n\n", "0,0 10,0")]
        [InlineData("SAA=", "0,0\n10,0\n{0}\n-5,0\n\n", "-5,0 0,0 10,0")]
        public void DrawPolylineKeywords(string keyword, string answers, string vertices)
        {
            Cad.Reset();
            Polyline pl = null;
            // The decoded keyword fills {0} in the answers. The expected string lists the vertices
            // and ends with "closed" for a closed polyline.
            Cad.Run(string.Format(answers, Cad.Hidden(keyword)), () => pl = new PolylineDrawing.PolylineDrawer().DrawPolyline("L1", "c"));
            Assert.Equal(vertices, Cad.Verts(pl));
        }

        [Theory]
        [InlineData(1, 1, -0.25)]
        [InlineData(-1, 1, 1.25)]
        [InlineData(-1, -1, 0.75)]
        [InlineData(1, -1, 0.25)]
        [InlineData(0, 1, -0.5)]
        [InlineData(0, -1, 0.5)]
        [InlineData(-1, 0, 1)]
        public void GetBearingQuadrants(double dx, double dy, double halfTurns)
        {
            // Only the difference from (2,3) matters, and the result runs clockwise from +X into
            // the range [−π/2, 3π/2). For example, (1,1) gives −π/4 and (−1,1) gives 5π/4.
            Assert.Equal(halfTurns * Math.PI, PolylineTools.PolylineUtilities.GetBearing(new Point3d(2, 3, 0), new Point3d(2 + dx, 3 + dy, 0)), 9);
        }

        [Fact]
        public void AngleCounterClockwiseTellsALeftTurnWhicheverWayTheLineRuns()
        {
            PolylineTools.PolylineUtilities u = new PolylineTools.PolylineUtilities();
            Assert.Equal(Math.PI / 2, u.AngleCounterClockwise(new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0)), 9);
            // An east-then-north path and a west-then-south path both turn left, and both give
            // π/2.
            Assert.Equal(Math.PI / 2, u.AngleCounterClockwise(new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0)), 9);
        }
    }
}
