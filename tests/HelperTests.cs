using Xunit;

namespace IxviVex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Details_and_addresses_come_out_as_plain_text()
        {
            Assert.Equal("Hello world\r\nBye", ActLibrary.clean_Details(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 Hello \b world\b0\par Bye\par}"));
            Assert.Equal("Tom & Jerry\r\n<ok>", ActLibrary.clean_Details("<span style=\"color: #000000;\">Tom &amp; Jerry<br /></span><span>&lt;ok&gt;<br /></span>"));
            Assert.Equal("1 Main St, Springfield NSW 2000, Australia", ActLibrary.Format_Address_SingleLine("1 Main St", "", null, "Springfield", "NSW", "2000", "Australia"));
        }
    }
}
