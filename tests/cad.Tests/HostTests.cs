using Autodesk.AutoCAD;
using Xunit;

namespace cad.Tests
{
    public class HostTests
    {
        [Fact]
        public void TheHostRunsATypedCommandAndListsWhatItDrew()
        {
            Cad.Reset();
            string output = null;
            Dialogs.CloseAll(() => output = Cad.Run("wzzj\nhello\n10,20\nlist\nquit\n", () =>
            {
                Host.Load(typeof(MainClass).Assembly);
                Host.Run();
            }));
            Assert.Contains("DBText\t", output);
            Assert.Contains("\t10,20,0\thello", output);
        }
    }
}
