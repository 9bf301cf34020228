/*
 * Drives the text host through a typed session of wzzj with its answers, then list and quit, and
 * checks the listing shows hello at 10,20,0.
 */
using Xunit;

namespace cad.Tests
{
    public class HostTests
    {
        [Fact]
        public void TheHostRunsATypedCommandAndListsWhatItDrew()
        {
            Cad.Reset();
            string output = Cad.Host("wzzj\nhello\n10,20\nlist\nquit\n");
            Assert.Contains("DBText\t", output);
            Assert.Contains("\t10,20,0\thello", output);
        }
    }
}
