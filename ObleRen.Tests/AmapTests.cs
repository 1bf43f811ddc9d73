/*
 * Checks location lookups through a local location-service process. The constructor starts that
 * process once and points web requests at it. The WiFi test sends position frames over a terminal
 * connection and reads the window's view, while the cell test calls the lookup helper directly.
 */
using System.Threading;
using HardwareGprs;
using Xunit;

namespace ObleRen.Tests
{
    /// <summary>
    /// WiFi and base-station location, against the Amap stand-in in stubs/.
    /// </summary>
    public class AmapTests
    {
        public AmapTests()
        {
            // The empty call runs CAmapStub's static constructor, which sets the default web proxy
            // before any lookup is made.
            CAmapStub.FunEnsure();
        }

        [Fact]
        public void WiFiPosition_KnownAccessPointsShowStandInLocation_UnknownShowNone()
        {
            int l_iMark = CWindow.FunView().Length;
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0200, CTerminal.FunPosition(0x1, "540F02" + "AABBCCDDEEFF32" + "11223344556646"), 61));
                // Body 003D020000 echoes serial 0x3D = 61, then message 0x0200, then result 00.
                CTerminal.FunAssertReply(l_Terminal.FunReplies(1)[0], 0x8001, "003D020000");
                Assert.Contains("WiFi定位\r\nWiFi 经度：114.058000\r\nWiFi 纬度：22.544000\r\n", CWindow.FunWaitView(l_iMark, "WiFi定位"));

                l_iMark = CWindow.FunView().Length;
                l_Terminal.FunSend(CTerminal.FunFrame(0x0200, CTerminal.FunPosition(0x1, "540F02" + "0102030405063C" + "0A0B0C0D0E0F3C"), 62));
                Assert.DoesNotContain("WiFi", CWindow.FunWaitView(l_iMark, "未定位"));
            }
        }

        [Fact]
        public void LBS_KnownCellGivesLocation_UnknownGivesEmpty()
        {
            Assert.Equal("114.057865,22.543096", CPublic.FunLBSFromGaoDe("4301", "20986", "460", "0"));
            Assert.Equal("", CPublic.FunLBSFromGaoDe("4301", "1", "460", "0"));
        }
    }
}
