/*
 * Checks helper parsers and formatters. They cover hex and decimal id parsing, a single-address
 * email check, SHA-256 text, the UDID string, culture codes, and whether the account server at
 * LoginHelper.LidsServer answers.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Helpers;
using LanbeTro.LipLogin;
using Xunit;

namespace FenleRix.Tests
{
    public class LibsTests
    {
        [Theory]
        [InlineData("0x00c3", 0xc3u)]
        [InlineData("0X1B04", 0x1b04u)]
        [InlineData("c3", 0xc3u)]
        [InlineData("0xzz", 0u)]
        [InlineData(null, 0u)]
        [InlineData("0x1FFFFFFFF", 0u)]
        public void HexIdsParse(string text, uint expected)
        {
            // Both 0x and 0X prefixes and bare hex are accepted; non-hex digits, null and a value
            // above 0xFFFFFFFF each give 0 instead of throwing.
            Assert.Equal(expected, NumberHelper.ConvertHexStringToUint(text));
        }

        [Theory]
        [InlineData("156", 156)]
        [InlineData(" 0x009c", 156)]
        [InlineData("9c", 0)]
        [InlineData("", 0)]
        public void TaskIdsParseAsDecimalOrPrefixedHex(string text, int expected)
        {
            // Unprefixed text is read only as decimal, so "9c" gives 0, while leading whitespace
            // before a 0x prefix is tolerated.
            Assert.Equal(expected, text.TryParseGenericStringToInt32());
        }

        [Theory]
        [InlineData("user@mail.example", true)]
        [InlineData("User <user@mail.example>", false)]
        [InlineData("user.mail.example", false)]
        public void EmailMustBeOnePlainAddress(string text, bool expected)
        {
            Assert.Equal(expected, text.IsValidEmail());
        }

        [Fact]
        public void Sha256IsLowercaseHex()
        {
            // The digest is expected as lowercase hex with no separators.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", AnalyticsStrings.GetSHA256Hash("abc"));
        }

        [Fact]
        public void UdidIsHexIdAndBase64OfHashedUnitId()
        {
            // The UDID is the product id in lowercase hex without padding ("ff" for 255), a comma,
            // then Base64 text.
            Assert.Equal("ff,MDNhYzY3NDIxNmYzZTE1Yzc2MWVlMWE1ZTI1NWYwNjc5NTM2MjNjOGIzODhiNDQ1OWUxM2Y5NzhkN2M4NDZmNA==",
                AnalyticsStrings.GetUDID(255u, "1234"));
            // No unit id and none cached: the text "0" is hashed.
            Assert.Equal("4051,NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==",
                0x4051u.GetUDID());
        }

        [Theory]
        [InlineData("fr-CA", "fr", "ca", "fr-CA")]
        [InlineData("ja-JP", "ja", "jp", "ja-JP")]
        [InlineData("fr", "fr", "", "fr")]
        public void CultureCodes(string name, string language, string culture, string fullName)
        {
            // A culture without a region, such as "fr", gives an empty CultureCode; CultureCode is
            // lowercased while FullNameCode keeps the culture's own casing.
            CultureObject co = new CultureObject(new CultureInfo(name));

            Assert.Equal(language, co.LanguageCode);
            Assert.Equal(culture, co.CultureCode);
            Assert.Equal(fullName, co.FullNameCode);
        }

        [Fact]
        public void AccountServerRunsOnlyWhenItsAddressAnswers()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            try
            {
                LoginHelper.LidsServer = "http://127.0.0.1:" + port + "/";
                Assert.True(LoginHelper.IsLIDSServerRunning());

                LoginHelper.LidsServer = "";
                Assert.False(LoginHelper.IsLIDSServerRunning());
            }
            finally
            {
                server.Stop();
            }

            // Once the listener has stopped, the same address no longer answers, so the check
            // depends on a live connection and not on the address alone.
            LoginHelper.LidsServer = "http://127.0.0.1:" + port + "/";
            Assert.False(LoginHelper.IsLIDSServerRunning());
        }
    }
}
