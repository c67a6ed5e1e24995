/*
 * Tests URL decoding: + becomes a space, runs of %XX escapes decode as UTF-8, and invalid or
 * truncated escapes are kept as written.
 */
using Com.HP.App.HPToolkit;
using Xunit;

namespace HPTests.HPToolkit
{
    public class URLDecoderTests
    {
        [Fact]
        public void PlusAndEscapeRunsDecodeAsUtf8()
        {
            Assert.Equal("caf\u00e9 au lait 100%", URLDecoder.Decode("caf%C3%A9+au+lait+100%25"));
        }

        [Fact]
        public void BadOrShortEscapesStayLiteral()
        {
            Assert.Equal("%G1x", URLDecoder.Decode("%G1x"));
            Assert.Equal("a%4", URLDecoder.Decode("a%4"));
        }
    }
}
