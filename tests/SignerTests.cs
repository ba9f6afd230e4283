/*
 * Checks AWSSigner.UrlEncode: letters, digits and - _ . ~ pass through, everything else becomes
 * uppercase percent-escaped UTF-8 bytes (é gives %C3%A9), and '/' survives only when the second
 * argument is true.
 */
using Xunit;

namespace Tests
{
    public class SignerTests
    {
        private AWSManager.AWSSigner signer = new AWSManager.AWSSigner("key", "secret");

        [Fact]
        public void UnreservedCharactersStayAndTheRestAreEscapedInUppercaseHex()
        {
            Assert.Equal("aZ09-_.~", signer.UrlEncode("aZ09-_.~", false));
            Assert.Equal("%C3%A9%20%27%2A%3E", signer.UrlEncode("é '*>", false));
        }

        [Fact]
        public void SlashStaysOnlyInAPath()
        {
            Assert.Equal("a/b", signer.UrlEncode("a/b", true));
            Assert.Equal("a%2Fb", signer.UrlEncode("a/b", false));
        }
    }
}
