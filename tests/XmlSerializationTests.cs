/*
 * Checks xml_serialization for PROXY_SERVER_SETTINGS. Writing an object and reading it back gives
 * an equal object, and bad input makes Read throw InvalidOperationException.
 */
using System;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    public class XmlSerializationTests
    {
        private readonly xml_serialization<PROXY_SERVER_SETTINGS> xml = new xml_serialization<PROXY_SERVER_SETTINGS>();

        [Fact]
        public void WrittenSettingsReadBackEqual()
        {
            PROXY_SERVER_SETTINGS settings = new PROXY_SERVER_SETTINGS { UseProxyServer = true, ProxyNeedAuth = true, ProxyPort = 3128, ProxyServer = "proxy.local", ProxyUserName = "ann" };

            string text = this.xml.Write(settings);

            // The port is checked as written text, so the element name and the number format are
            // fixed.
            Assert.Contains("<ProxyPort>3128</ProxyPort>", text);
            Assert.Equal(settings, this.xml.Read(text));
        }

        [Theory]
        [InlineData("<PROXY_SERVER_SETTINGS><ProxyPort>3128</PROXY_SERVER_SETTINGS>")]
        [InlineData("<OtherRoot />")]
        [InlineData("<PROXY_SERVER_SETTINGS><ProxyPort>many</ProxyPort></PROXY_SERVER_SETTINGS>")]
        public void BadXmlThrows(string text)
        {
            // The three cases are an unclosed ProxyPort element, a different root element and text
            // where a number belongs.
            Assert.Throws<InvalidOperationException>(() => this.xml.Read(text));
        }
    }
}
