/*
 * Tests the measuring and labelling commands: makexyz writing coordinate files, liangsuan
 * distances and areas, and baimigongli station labels along a polyline. Start resets the drawing,
 * sets the unit mode in USERI4 and the static map scale, and pins UnitFactor to 1. Depending on
 * the mode, the commands then scale their results by the map scale. The labels are checked through
 * the insert command lines printed during the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Protection;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace cad.Tests
{
    public class MeasureTests
    {
        static MainClass Start(short unitMode, double scale)
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Application.SetSystemVariable("USERI4", unitMode);
            LayerMapping.LayerMapper.ScaleFactor = scale;
            LayerMapping.LayerMapper.UnitFactor = 1;
            return main;
        }

        [Theory]
        [InlineData("uXANVCwAWAAsAFkALABIAA==", "1\n10,20,5\nA\n30,40.5\nB\n\n", "A,20.000,10.000,5.000", "B,40.500,30.000,0.000")]
        [InlineData("j173UywAWAAsAFkALABIAA==", "2\n10,20\n", "1,20.000,10.000,0.000", "2,40.500,30.000,0.000")]
        public void MakexyzWritesCopiesAndReadsTheFileButNoTable(string header, string answers, string line1, string line2)
        {
            MainClass main = Start(0, 1000);
            Polyline pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(10, 20), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(30, 40.5), 0, 0, 0);
            Cad.Add(pl);
            string copy = Path.Combine(Directory.GetCurrentDirectory(), "c:", "copy.txt");
            // Deleting the copy first means one left by an earlier run cannot pass the check.
            File.Delete(copy);
            string output = null;
            Dialogs.Drive(() =>
            {
                // Both runs sit inside one Drive, so any file dialog either of them opens is
                // answered with the copy path.
                Cad.Run(answers + "1\n0,0\n", main.MakeXYZS);
                output = Cad.Run("3\n,\n0,0\n", main.MakeXYZS);
            }, f => Dialogs.ChooseFile(f, copy));
            // After a header line, each vertex is written with its second coordinate first, so
            // vertex (10, 20) with elevation 5 becomes A,20.000,10.000,5.000.
            string[] expected = { Cad.Hidden(header), line1, line2 };
            Assert.Equal(expected, File.ReadAllLines(Cad.Hidden("YwA6AFwAaABhAG8ALgB0AHgAdAA=")));
            Assert.Equal(expected, File.ReadAllLines(copy));
            Assert.Contains(Cad.Hidden("aIg8aIGJPmWEdk1Pbn86AA=="), output);
            // makexyz draws no table.
            Assert.Empty(Cad.ModelSpace().OfType<Table>());
        }

        [Fact]
        public void LiangsuanPrintsTheDistanceBetweenTwoPicksAndNothingOnCancel()
        {
            MainClass main = Start(2, 1000);
            // The leading Enter takes the default option; the distance from 0,0 to 30,40 is 50,
            // printed as 50.000.
            Assert.EndsWith("50.000", Cad.Run("\n0,0\n30,40\n", main.LiangSuan));
            // Cancelling at the first prompt prints none of the result text.
            Assert.DoesNotContain(Cad.Hidden("2Y8kTrlw9JWEdp5bMFfdjbt5Ok4gAA=="), Cad.Run("\n^C\n", main.LiangSuan));
        }

        [Theory]
        [InlineData(1, "100.000", "800.000")]
        [InlineData(2, "50.000", "200.000")]
        public void LiangsuanScalesDistanceAndAreaByTheMapScaleInUnitMode1(short unitMode, string distance, string area)
        {
            // At scale 2000, mode 1 doubles the 50 distance to 100 and quadruples the rectangle's
            // 200 area to 800. Mode 2 leaves both as drawn.
            MainClass main = Start(unitMode, 2000);
            Assert.EndsWith(distance, Cad.Run("1\n0,0\n30,40\n", main.LiangSuan));
            Assert.Contains(area + " ", Cad.Run("2\n0,0\n10,0\n10,20\n0,20\n\n", main.LiangSuan));
        }

        static List<string> Inserts(string output)
        {
            return output.Split('\n').Where(l => l.StartsWith("Command: ")).ToList();
        }

        /// <summary>The inserts sent are the labels at these stations, numbered 1, 2, ...</summary>
        static void AssertLabels(List<string> inserts, params string[] stations)
        {
            Assert.Equal(stations.Length, inserts.Count);
            for (int i = 0; i < stations.Length; i++)
            {
                // Each insert line carries the station as its x, with y and z 0.
                Assert.Contains(" " + stations[i] + ",0,0 ", inserts[i]);
                // Each insert line ends with the label's number, counting up from 1.
                Assert.EndsWith(" " + (i + 1), inserts[i]);
            }
        }

        [Fact]
        public void BaimigongliInsertsKilometreLabelsOnA2dPolyline()
        {
            MainClass main = Start(0, 1000);
            Cad.Add(Cad.Pline(0, 0, 2500, 0));
            // On a 2500-long polyline at scale 1000, labels go at 1000 and 2000 and none at the
            // start.
            AssertLabels(Inserts(Cad.Run("\n50,0\n", main.BaiMiGongLi)), "1000", "2000");
            // Model space then holds a single Polyline2d in place of the Polyline that was added.
            Assert.IsType<Polyline2d>(Cad.ModelSpace().Single());
        }

        [Fact]
        public void BaimigongliNumbersTicksOneToNineThenZero()
        {
            MainClass main = Start(0, 1000);
            Cad.Add(Cad.Pline(0, 0, 1150, 0));
            // Option 1 puts 11 ticks every 100 along the 1150-long line. Each tick is numbered
            // with the hundreds digit of its station, so 900 gets 9, 1000 gets 0 and 1100 gets 1.
            Cad.Run("1\n50,0\n", main.BaiMiGongLi);
            List<Entity> ms = Cad.ModelSpace();
            Assert.Equal("1 2 3 4 5 6 7 8 9 0 1", string.Join(" ", ms.OfType<DBText>().Select(t => t.TextString)));
            Assert.Equal(Enumerable.Range(1, 11).Select(i => i * 100.0), ms.OfType<Line>().Select(l => l.StartPoint.X));
            // Each number stands at the end of its tick, and every tick is 15 long.
            Assert.Equal(ms.OfType<Line>().Select(l => l.EndPoint), ms.OfType<DBText>().Select(t => t.Position));
            Assert.All(ms.OfType<Line>(), l => Assert.Equal(15, l.StartPoint.DistanceTo(l.EndPoint), 9));
        }

        [Fact]
        public void BaimigongliStepsByTheMapScaleInUnitMode1()
        {
            MainClass main = Start(1, 500);
            Cad.Add(Cad.Pline(0, 0, 650, 0));
            Cad.Run("1\n50,0\n", main.BaiMiGongLi);
            // In mode 1 at scale 500 the ticks fall every 200, at 200, 400 and 600 on the 650
            // line.
            Assert.Equal(new[] { 200.0, 400, 600 }, Cad.ModelSpace().OfType<Line>().Select(l => l.StartPoint.X));
            // Erasing everything means the next pick at 50,0 can only find the new polyline.
            Cad.ModelSpace().ForEach(e => CadTools.DrawingDatabase.EraseEntity(e.ObjectId));
            Cad.Add(Cad.Pline(0, 0, 4500, 0));
            // Labels then fall every 2000, at 2000 and 4000 on the 4500 line.
            AssertLabels(Inserts(Cad.Run("2\n50,0\n", main.BaiMiGongLi)), "2000", "4000");
        }
    }
}
