/*
 * Runs wzzj with the answers "hello" and 10,20, then checks that the one DBText in model space
 * holds that text with its alignment point at the pick.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace cad.Tests
{
    public class FirstCommandTests
    {
        [Fact]
        public void WzzjWritesTheTypedTextAtThePickedPoint()
        {
            Cad.Reset();
            MainClass main = Cad.NewMainClass();
            Cad.Run("hello\n10,20\n", main.InsertTextAtPoint);
            DBText text = Cad.ModelSpace().OfType<DBText>().Single();
            Assert.Equal("hello", text.TextString);
            Assert.Equal(10, text.AlignmentPoint.X);
            Assert.Equal(20, text.AlignmentPoint.Y);
        }
    }
}
