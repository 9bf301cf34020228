using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LayerMapping;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace cad.Tests
{
    /// <summary>The first command of a document, the commands behind the licence check, the COM commands.</summary>
    public class BoundaryTests
    {
        [Fact]
        public void TheFirstCommandShowsTheWelcomeDialogThatAClickClosesAndSetsTheRefusedValues()
        {
            Cad.Reset();
            bool welcomed = false;
            string output = null;
            Dialogs.Drive(() => output = Cad.Run("wzzj\n\nquit\n", () =>
            {
                Host.Load(typeof(MainClass).Assembly);
                Host.Run();
            }), f =>
            {
                if (f is wellcom)
                {
                    welcomed = true;
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { EventArgs.Empty });
                }
                else f.Close();
            });
            Assert.True(welcomed);
            Assert.Equal(0.001241, LayerMapper.UnitFactor);
            Assert.Equal(3.2104, LayerMapper.BaseOffset);
        }

        [Fact]
        public void SettingsCommandsStopAtTheCheckWithoutPromptingOrStoring()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            AcadApp.SetSystemVariable("USERI5", 500);
            AcadApp.SetSystemVariable("USERI4", 1);
            string output = Cad.Run("1000\n1\n0\n", () => { main.SetMapStyle(); main.loadstyle(); main.ChangeDrawScale(); });
            Assert.Equal((short)500, AcadApp.GetSystemVariable("USERI5"));
            Assert.Equal(1000, LayerMapper.ScaleFactor);
            Assert.DoesNotContain("Command:", output);
        }

        [Fact]
        public void LinetoplAsksItsChoiceAndSelectionThenLeavesTheLines()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Cad.Add(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            Cad.Run("1\nall\n", main.LineToPl);
            Assert.Equal("", Cad.Unread);
            Assert.IsType<Line>(Cad.ModelSpace().Single());
        }

        [Fact]
        public void PladdpointAndJoinplPickTheirPolylinesThenChangeNothing()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Cad.Add(Cad.Pline(0, 0, 10, 0, 10, 10, 0, 10));
            Cad.Add(Cad.Pline(10, 0, 20, 0, 20, 10, 10, 10));
            Cad.Run("5,0\n5,0\n15,0\n\n", () => { main.PlAddPoint(); main.JoinPl(); });
            Assert.Equal("", Cad.Unread);
            Assert.Equal(new[] { 4, 4 }, Cad.ModelSpace().OfType<Polyline>().Select(p => p.NumberOfVertices));
        }

        [Fact]
        public void SavewindowAsksForTheFileThenWritesNothing()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Cad.Add(Cad.Pline(0, 0, 10, 0, 10, 10, 0, 10));
            string file = Path.GetFullPath("savewindow.dwg");
            File.Delete(file);
            bool asked = false;
            Dialogs.Drive(() => Cad.Run("5,0\n", main.SaveWindow), f => { asked = true; Dialogs.ChooseFile(f, file); });
            Assert.True(asked);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void AComCommandEndsWithTheReportThatItsServerIsMissing()
        {
            Cad.Reset();
            string output = Cad.Host("dcj\nquit\n");
            Assert.Contains("Cannot create ActiveX component", output);
        }
    }
}
