/*
 * Tests base-62 and hex encoding of unsigned 64-bit numbers, including round trips, zero and the
 * largest value. Also tests how a network ID is shown as a dashed lobby code and parsed back.
 */
using System;
using Derby.Tools;
using UnityEngine.Networking.Types;
using Xunit;

namespace Derby.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void BaseEncodingRoundTripsAndRefusesForeignCharacters()
        {
            // 62 is one 62 and no units, so it encodes as "10".
            Assert.Equal("10", BaseEncoding.EncodeBase62(62));
            Assert.Equal("0", BaseEncoding.EncodeBase62(0));
            Assert.Equal(123456789UL, BaseEncoding.DecodeBase62(BaseEncoding.EncodeBase62(123456789)));
            // The largest ulong round-trips without overflow.
            Assert.Equal(ulong.MaxValue, BaseEncoding.DecodeBase62(BaseEncoding.EncodeBase62(ulong.MaxValue)));
            Assert.Equal("FF", BaseEncoding.EncodeHex(255));
            // Trailing CR and LF are accepted when decoding.
            Assert.Equal(255UL, BaseEncoding.DecodeHex("FF\r\n"));
            // "G" is not a hex digit, so decoding throws ArgumentException.
            Assert.Throws<ArgumentException>(() => BaseEncoding.DecodeHex("FG"));
        }

        [Fact]
        public void LobbyCodeIsFormattedAndParsedBack()
        {
            var id = (NetworkID) 1234567890123456UL;
            var code = NetworkTools.FormatNetworkId(id);
            // The 16 digits are grouped in fours with dashes.
            Assert.Equal("1234-5678-9012-3456", code);
            // The string overload leaves a shorter final group: nine digits become "1234-5678-9".
            Assert.Equal("1234-5678-9", NetworkTools.FormatNetworkId("123456789"));

            Assert.True(NetworkTools.TryParseNetworkId(code, out var parsed));
            Assert.Equal(id, parsed);
            // Letters make parsing fail.
            Assert.False(NetworkTools.TryParseNetworkId("12ab-34", out _));
        }
    }
}
