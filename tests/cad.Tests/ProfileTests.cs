/*
 * Tests for the profile commands, run either through the MainClass dialog or on a ProfilePlotter
 * directly. Private fields and methods are reached by reflection through Get, Set and Call, so
 * renaming one breaks these tests only when they run. Drawing builds a route with attributed block
 * inserts, and Dmhz drives the dialog with scripted command-line answers. Plotter builds a
 * five-point profile with 100-long pages for the lookup, interpolation, page-splitting and
 * page-count tests. Every builder starts with Cad.Reset, so no drawing state carries over between
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using DoubleTypes;
using ProfilePlot;
using Xunit;
using static Protection.ProtectionGuard;

namespace cad.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Finds instance members of any visibility but not static ones. A missing name makes
        /// GetField or GetMethod return null, and the helper then throws a NullReferenceException.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        static object Get(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
        static void Set(object o, string name, object v) { o.GetType().GetField(name, Any).SetValue(o, v); }
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }

        /// <summary>
        /// Resolved next to MainClass's assembly; DrawDrawsTheTemplatesLabelKinds overwrites this
        /// file and restores it in a finally block.
        /// </summary>
        static readonly string Template = Path.Combine(Path.GetDirectoryName(typeof(MainClass).Assembly.Location), "dmt", "profile.txt");
        // Answers to button 2: from a route, pick it, start and end elevations, no copy.
        const string Load = "1\n10,0\n10\n20\n\n";

        /// <summary>A route (0,0)-(200,0)-(200,100) with elevation blocks at chainages 50, 150 and 250 and one outside the band.</summary>
        static MainClass Drawing()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            // UnitFactor is static, so each builder sets it explicitly rather than relying on an
            // earlier test.
            LayerMapping.LayerMapper.UnitFactor = 1;
            // Legs of 200 and 100 give a route 300 long, which is the last chainage in the
            // expected output.
            Cad.Add(Cad.Pline(0, 0, 200, 0, 200, 100));
            string block = DecodeBase64Text("RwBDADIAMAAwAA==");
            // The block's one-unit line lies at (-300,-300), far from the route's band.
            CadTools.DrawingDatabase.CreateBlockFromEntities(new[] { Cad.Add(new Line(new Point3d(-300, -300, 0), new Point3d(-299, -300, 0))).ObjectId }, block, Point3d.Origin, true);
            // Each triple is x, y and the H attribute. (50,0.5) and (150,-0.5) lie half a unit off
            // the first leg, at chainages 50 and 150. (200.5,50) lies half a unit off the second
            // leg, at 200+50=250. (100,5) lies 5 off, and its 99 never appears in the output.
            foreach (double[] b in new[] { new[] { 50, 0.5, 12.5 }, new[] { 150, -0.5, 14.0 }, new[] { 200.5, 50, 13.0 }, new[] { 100, 5, 99.0 } })
                CadTools.DrawingDatabase.InsertBlockWithAttribute("0", block, new Point3d(b[0], b[1], 0), new Scale3d(1, 1, 1), 0, "H", b[2].ToString());
            return main;
        }

        /// <summary>Runs dmhz: picks the first drawing type, scales 1:1000 and 1:500, then clicks the buttons (or checks
        /// the radio buttons) named; any other dialog is cancelled.</summary>
        static string Dmhz(MainClass main, string answers, params string[] buttons)
        {
            // The handler runs for each dialog the command opens, and any form other than FormDMT
            // is closed unanswered.
            return Cad.Run(answers, () => Dialogs.Drive(main.ShowDmtDialog, f =>
            {
                if (!(f is FormDMT)) { f.Close(); return; }
                CheckedListBox types = (CheckedListBox)Get(f, "checkedListBoxType");
                types.SetItemChecked(0, true);
                types.SelectedIndex = 0;
                ((TextBox)Get(f, "textBoxScale2")).Text = "1000";
                ((TextBox)Get(f, "textBoxScale1")).Text = "500";
                // Buttons act in the order given. A name resolving to a RadioButton is checked;
                // any other name is cast to Button and clicked.
                foreach (string b in buttons)
                    if (Get(f, b) is RadioButton) ((RadioButton)Get(f, b)).Checked = true; else ((Button)Get(f, b)).PerformClick();
                // A clicked button may already have disposed the form, so Close is skipped then.
                if (!f.IsDisposed) f.Close();
            }));
        }

        [Fact]
        public void LoadTakesTheElevationBlocksAlongTheRoute()
        {
            MainClass main = Drawing();
            // Deleting the old output ensures the read below only sees what this run wrote.
            File.Delete("c:/hao.txt");
            Dmhz(main, Load, "button2");
            // The first and last rows come from the start and end elevations in Load; the rows
            // between come from the three blocks in the band.
            Assert.Equal(new[] { "0.00,10.000", "50.00,12.500", "150.00,14.000", "250.00,13.000", "300.00,20.000" }, File.ReadAllLines("c:/hao.txt"));
        }

        [Fact]
        public void DrawDrawsTheTemplatesLabelKinds()
        {
            MainClass main = Drawing();
            // Kept so the finally block can put the shipped template back.
            string shipped = File.ReadAllText(Template);
            string[] kinds = { "QwBhAG8AVAB1AFoAaABvAG4AZwBEAGkAYQBuAA==", "QgBpAGEAbwBHAGEAbwA=", "TABpAEMAaABlAG4AZwA=",
                "RAB1AGEAbgBNAGkAYQBuAFgAaQBhAG4AWgBoAG8AbgBnAEQAaQBhAG4A", "QgBpAEwAaQBDAGgAaQA=", "QgBhAGkATQBpAFoAaAB1AGEAbgBnAA==",
                "RwBvAG4AZwBMAGkAWgBoAHUAYQBuAGcA", "WgBoAGkAWABpAGEAbgBRAHUAWABpAGEAbgBaAGgAbwBuAGcARABpAGEAbgA=", "SgBpAGEAbgBKAHUA",
                "WgBoAHUAYQBuAGcASABhAG8AWgBoAHUAYQBuAEoAaQBhAG8A", "VAB1AFoAaABpAFoAaABhAG4AZwBTAGgAdQA=" };
            // Writes a name line, the row count, then one "kind,10,offset" row per kind, with
            // offsets 0, 20 … 200.
            File.WriteAllLines(Template, new[] { "test", kinds.Length.ToString() }.Concat(kinds.Select((k, i) => DecodeBase64Text(k) + ",10," + (i * 20))));
            // After loading: the insertion point, then the vertex name prefix that the vertex-angle row asks for. Drawing to a new
            // file whose save dialog was cancelled draws as well.
            try { Dmhz(main, Load + "0,-500\nJD\n", "button2", "radioButtonSaveToNew", "button1"); }
            finally { File.WriteAllText(Template, shipped); }
            var ms = Cad.ModelSpace();
            // The value curve (the fourth row, placed at 10,60 from the insertion point) runs through the five profile points.
            Polyline curve = ms.OfType<Polyline>().Single(p => p.NumberOfVertices == 5 && p.GetPoint2dAt(1).X == 60);
            // Each X is the row's X of 10 plus the chainage: 10+0, 10+50, 10+150, 10+250, 10+300.
            Assert.Equal(new double[] { 10, 60, 160, 260, 310 }, Enumerable.Range(0, 5).Select(i => curve.GetPoint2dAt(i).X));
            // The elevation 12.5 from the first block appears as text, formatted with the decoded
            // pattern.
            Assert.Contains(ms.OfType<DBText>(), t => t.TextString == 12.5.ToString(DecodeBase64Text("MAAuADAAMAA=")));
        }

        /// <summary>A plotter holding the profile (0,10) (50,12.5) (150,14) (250,13) (300,20), pages 100 long.</summary>
        static ProfilePlotter Plotter()
        {
            Cad.Reset();
            ProfilePlotter p = new ProfilePlotter();
            p.Profile = new[] { new Point2d2(0, 10), new Point2d2(50, 12.5), new Point2d2(150, 14), new Point2d2(250, 13), new Point2d2(300, 20) };
            // The page length is set by reflection, since the test uses no public setter for it.
            Set(p, "segmentLength", 100.0);
            return p;
        }

        /// <summary>
        /// Reads the private profile field, which SplitIntoSegments and DrawProfile rewrite with
        /// added points.
        /// </summary>
        static double[] Xs(ProfilePlotter p) { return ((Point2d2[])Get(p, "profile")).Select(q => q.X).ToArray(); }

        [Fact]
        public void FindIndexAndInterpolateValue()
        {
            ProfilePlotter p = Plotter();
            // The result is the last point whose X does not exceed the distance, clamped to 0…4.
            // For example, 100 falls between 50 and 150 and gives 1, while 400 gives 4.
            Assert.Equal(new[] { 0, 0, 1, 2, 4, 4 }, new[] { -5, 0, 100, 150, 300, 400.0 }.Select(d => (int)Call(p, "FindIndex", d)));
            Set(p, "startDistance", 100.0);
            // With startDistance 100, index 1 (the 50–150 leg) gives 12.5+(50/100)·1.5=13.25.
            // Index 4, the last point, gives its own 20, and index -1 gives 0.
            Assert.Equal(new[] { 0, 13.25, 20 }, new[] { -1, 1, 4 }.Select(i => (double)Call(p, "InterpolateValue", i)));
            Set(p, "startDistance", 20.0);
            // On leg 0, 20 along from 10 toward 12.5 over 50 gives 10+20·0.05=11.
            Assert.Equal(11, (double)Call(p, "InterpolateValue", 0), 9);
        }

        [Theory]
        [InlineData(0, 0, 100, new double[] { 0, 50, 100, 150, 200, 250, 300 }, 13.25)]
        [InlineData(0, 30, 100, new double[] { 0, 50, 100, 150, 230, 250, 300 }, 13.25)]
        [InlineData(60, 0, 100, new double[] { 0, 50, 150, 160, 250, 260, 300 }, 13.9)]
        [InlineData(0, 0, 40, new double[] { 0, 40, 50, 80, 120, 150, 160, 200, 240, 250, 280, 300 }, 12)]
        public void SplitIntoSegmentsAddsAPointAtEachPageEnd(double offset, double gap, double length, double[] xs, double firstEndValue)
        {
            ProfilePlotter p = Plotter();
            Set(p, "segmentLength", length);
            // gapMode is given a boxed double, 1.0 when a gap is used and 0.0 otherwise.
            Set(p, "gapMode", gap > 0 ? 1.0 : 0.0);
            Set(p, "segmentGap", gap);
            Call(p, "SplitIntoSegments", offset);
            // Page ends are offset+length·k, plus the gap per page when gapMode is on. With gap 30
            // the second end is 100+30+100=230, and no point is added at 200.
            Assert.Equal(xs, Xs(p));
            // With offset 60 and length 100, the end at 160 lies on the 150–250 leg:
            // 14−10/100=13.9.
            Assert.Equal(firstEndValue, ((Point2d2[])Get(p, "profile")).Single(q => q.X == offset + length).Y, 9);
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(1, 2)]
        public void PageCountWithAndWithoutGaps(double gapMode, double pages)
        {
            ProfilePlotter p = Plotter();
            Set(p, "segmentLength", 1000.0);
            Set(p, "segmentGap", 500.0);
            Set(p, "gapMode", gapMode);
            // A 2200 route with 1000 pages needs ⌈2200/1000⌉=3 pages without gaps. With a 500 gap
            // each page spans 1500, so 2 pages are needed.
            p.DrawProfile(Cad.Pline(0, 0, 2200, 0), "profile", Point3d.Origin, "All", "");
            Assert.Equal(pages, Get(p, "pageCount"));
        }

        [Fact]
        public void RangeStartsAtAInterpolatedAndDrawsThePagesToB()
        {
            ProfilePlotter p = Plotter();
            p.IsSegmented = true;
            // "60-250" covers 190 of the route, so two 100-long pages start at 60 and points are
            // added at 60, 160 and 260.
            p.DrawProfile(Cad.Pline(0, 0, 300, 0), "profile", Point3d.Origin, "60-250", "");
            Assert.Equal(new double[] { 0, 50, 60, 150, 160, 250, 260, 300 }, Xs(p));
            // The new start point at 60 is interpolated on the 50–150 leg: 12.5+10·0.015=12.65.
            Assert.Equal(12.65, ((Point2d2[])Get(p, "profile"))[2].Y, 9);
            // Two pages, each moving the insertion point down by a sheet (300 + 100).
            Assert.Equal(-800, ((Point3d)Get(p, "insertPoint")).Y);
        }
    }
}
