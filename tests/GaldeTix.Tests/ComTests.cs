/*
 * Checks that TestCOM returns its argument unchanged, which shows the class can be created and
 * called.
 */
using Xunit;

namespace GaldeTix.Tests
{
    public class ComTests
    {
        [Fact]
        public void TestCOM_hands_back_what_it_is_given()
        {
            var com = new GaldeTix.COM.CentralniInformacijskiSustav();
            Assert.Equal("GaldeTix", com.TestCOM("GaldeTix"));
        }
    }
}
