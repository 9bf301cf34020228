/*
 * Checks the two dialog-driven commands, zd and lz. zd reads a comma-separated point file chosen
 * in a file dialog and plots each point; lz draws a straightened strip of a route. Each test
 * resets the drawing, sets the static LayerMapper factors its numbers assume, and runs the command
 * inside Dialogs.Drive. The Drive callback fills the dialog's private fields, found by reflection,
 * and clicks its buttons. Results are read back from model space and from the printed output that
 * Cad.Run returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace cad.Tests
{
    public class DialogTests
    {
        /// <summary>The dialog's control held in the given field.</summary>
        static Control Field(Form f, string field) { return (Control)f.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f); }

        /// <summary>Runs zd on a coordinate file of the given lines with block "pt"; returns the printed output.</summary>
        static string RunZd(params string[] lines)
        {
            MainClass main = Cad.NewMainClass();
            LayerMapping.LayerMapper.UnitFactor = 1;
            // zd's form is told to draw with block "pt", so that block must already be in the
            // block table.
            Cad.AddRecord(Cad.Db.BlockTableId, new BlockTableRecord { Name = "pt" });
            // The fixed temp name means each call overwrites the file written by the one before.
            string file = Path.Combine(Path.GetTempPath(), "zd.txt");
            File.WriteAllLines(file, lines);
            return Cad.Run("", () => Dialogs.Drive(main.ZhanDian, f =>
            {
                // The return keeps FormDrawPoint from also being handed to ChooseFile below.
                if (f is FormDrawPoint) { Field(f, "textBoxBlockName").Text = "pt"; ((Button)Field(f, "buttonDraw")).PerformClick(); return; }
                // Every other modal form gets the temp file's path typed in and accepted.
                Dialogs.ChooseFile(f, file);
            }));
        }

        [Fact]
        public void ZdPlotsEachPointOfTheFileAsALabelledBlock()
        {
            Cad.Reset();
            Application.SetSystemVariable(Cad.Hidden("VQBTAEUAUgBJADQA"), 1);
            LayerMapping.LayerMapper.ScaleFactor = 500;
            // With these settings P1,100,50,5 lands at (100, 200, 5): the file's third field
            // doubled gives X, its second doubled gives Y, and Z is kept.
            RunZd("header", "P1,100.000,50.000,5.000", "P2,10,20,-1.5");
            BlockReference[] blocks = Cad.ModelSpace().OfType<BlockReference>().ToArray();
            // X is north and Y east, both written times ScaleFactor/1000.
            Assert.Equal(new[] { new Point3d(100, 200, 5), new Point3d(40, 20, -1.5) }, blocks.Select(b => b.Position));
            Assert.All(blocks, b => Assert.Equal(Cad.Hidden("awB6AGQA"), b.Layer));
            // Each point gets two texts, its name and then its elevation to three decimals, so
            // -1.5 shows as -1.500.
            Assert.Equal(new[] { "P1", "5.000", "P2", "-1.500" }, Cad.ModelSpace().OfType<DBText>().Select(t => t.TextString));
        }

        [Fact]
        public void ZdReportsAndLeavesOutMalformedLines()
        {
            Cad.Reset();
            // Too few fields, too many, a non-numeric coordinate and an empty one.
            string[] bad = { "A,1,2", "B,1,2,3,4", "C,1,x2,3", "D,,2,3" };
            // The valid E line after the bad ones shows that reading carries on past them.
            string output = RunZd(new[] { "header" }.Concat(bad).Concat(new[] { "E,1,2,3" }).ToArray());
            // Only E becomes a block, and its 1,2,3 is placed at (2,1,3) with the first two values
            // swapped.
            Assert.Equal(new Point3d(2, 1, 3), Cad.ModelSpace().OfType<BlockReference>().Single().Position);
            Assert.All(bad, line => Assert.Contains(line, output));
        }

        [Fact]
        public void LzDrawsTheStraightenedStripAtTheInsertionPoint()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            LayerMapping.LayerMapper.UnitFactor = 1;
            Polyline route = new Polyline();
            route.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
            route.AddVertexAt(1, new Point2d(100, 0), 0, 0, 0);
            route.AddVertexAt(2, new Point2d(100, 100), 0, 0, 0);
            Cad.Add(route);
            // The text stands 5 above the route, 50 along it, which is 30 past the first point at
            // 20 along. In the strip it therefore lands at (30, -195).
            Cad.Add(new DBText { TextString = "a", Position = new Point3d(50, 5, 0) });
            // The route, then the two points (the second first, the first beside the route), then the insertion point.
            string output = Cad.Run("50,0\n100,50\n20,1\n0,-200\n", () => Dialogs.Drive(main.ShowLzDialog, f =>
            {
                // Half-width 10 puts the frames between y -190 and -210, around the base line at
                // -200.
                Field(f, "textBoxHalfWidth").Text = "10";
                // Extend 5 starts the strip at -5 and ends it at 135.
                Field(f, "textBoxExtend").Text = "5";
                ((Button)Field(f, "buttonDraw")).PerformClick();
            }));
            // One frame a segment (80 and 50 long), end to end, each 5 longer at the route's ends than the 130-long base line.
            Assert.Equal(new[] { "-5,-190 80,-190 80,-210 -5,-210", "80,-190 135,-190 135,-210 80,-210", "0,-200 130,-200" },
                Cad.ModelSpace().OfType<Polyline>().Skip(1).Select(p => string.Join(" ", Enumerable.Range(0, p.NumberOfVertices).Select(i => p.GetPoint2dAt(i)))));
            Assert.Equal(new Point3d(30, -195, 0), Cad.ModelSpace().OfType<DBText>().Last().Position);
            // Drawing the strip leaves the route visible.
            Assert.True(route.Visible);
            Assert.Contains("Command: " + Cad.Hidden("ZAByAGEAdwBvAHIAZABlAHIA"), output);
        }
    }
}
