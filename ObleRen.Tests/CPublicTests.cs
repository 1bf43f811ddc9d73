/*
 * Checks CPublic's static helpers one group at a time: 0x58, 0x5A and 0x5B packets, a UTF-16
 * command string sent over a loopback socket, hex, BCD and number conversions, reflection-based
 * JSON, phone numbers from ids, distances and cell table names. Each test builds a value and
 * compares it with fixed bytes or text, mostly through Hex.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HardwareGprs;
using Xunit;

namespace ObleRen.Tests
{
    /// <summary>
    /// CPublic's helper groups.
    /// </summary>
    public class CPublicTests
    {
        private static string Hex(byte[] p_Data)
        {
            // FunByteArrayToHexStr puts a space after every byte, as in "0A FF ", so trimming lets
            // expected strings end at the last byte.
            return CPublic.FunByteArrayToHexStr(p_Data).TrimEnd();
        }

        [Fact]
        public void Packets58_BuildAndVerify()
        {
            byte[] l_Pack = CPublic.Fun58QuadatiaXieYiDaBao(0x0102, 0x0304, 0x05060708, new byte[] { 0xAA, 0xBB });
            // The length 0x000C = 12 counts the bytes after the length field, and each value is
            // written low byte first. The check 0x65 is the XOR of every byte from 58 through BB.
            Assert.Equal("58 28 0C 00 02 01 04 03 08 07 06 05 AA BB 65 0D", Hex(l_Pack));
            Assert.Equal(l_Pack, CPublic.Fun58XieYiDaBao(0x0102, 0x0304, 0x05060708, new byte[] { 0xAA, 0xBB }));
            Assert.True(CPublic.FunVerify58(l_Pack));
            // Flipping one data bit, AA to AB, breaks the XOR check, so verification fails.
            l_Pack[12] ^= 0x01;
            Assert.False(CPublic.FunVerify58(l_Pack));

            byte[] l_Uart = CPublic.FunQuadatiaUartTouChuanPack(1, new byte[] { 0x31 });
            // The check 0x58 is again the XOR of all earlier bytes, and the first argument 1 lands
            // as 01 00 ahead of data 31. This is the SPI layout below, with 0x15 in place of 0x13.
            Assert.Equal("58 28 0D 00 15 00 00 00 00 00 00 00 01 00 31 58 0D", Hex(l_Uart));
            Assert.True(CPublic.FunVerify58(l_Uart));
            Assert.Equal(CPublic.Fun58XieYiDaBao(0x13, 0, 0, new byte[] { 1, 0, 0x31 }), CPublic.FunQuadatiaSpiTouChuanPack(1, new byte[] { 0x31 }));
        }

        [Fact]
        public void Packets5A_BuildForProtocolTwoOnly()
        {
            // The trailing 5, 1, 1 add 05 after the data, which raises the length from 0x0F to
            // 0x10. They also set bytes 6 and 7 to 01 81, which are 00 00 without them.
            Assert.Equal("58 28 10 00 5A 00 01 81 00 00 00 00 34 12 01 02 03 05 99 0D", Hex(CPublic.FunGetSendByte(0x5A, 2, (ushort)0x1234, 1, 2, 3, 5, 1, 1)));
            Assert.Equal("58 28 0F 00 5A 00 00 00 00 00 00 00 34 12 01 02 03 03 0D", Hex(CPublic.FunGetSendByte(0x5A, 2, (ushort)0x1234, 1, 2, 3)));
            Assert.Null(CPublic.FunGetSendByte(0x5A, 1, (ushort)0x1234, 1, 2, 3, 5, 1, 1));
            Assert.Equal(new byte[] { 0x00, 0x80 }, CPublic.FunCutBytes(CPublic.Fun5AXieYiDaBao(0x5A, 0, 1, null, 1), 6, 2));
            Assert.Equal(new byte[] { 0x01, 0x00 }, CPublic.FunCutBytes(CPublic.Fun5AXieYiDaBao(0x5A, 0, 0, null, 2), 6, 2));
            Assert.Equal(new byte[] { 0x00, 0x01 }, CPublic.FunCutBytes(CPublic.Fun5AXieYiDaBaoChild(0x5B, 1, 0, null), 6, 2));
            byte[] l_5B = null;
            // The call runs on a background thread with a two-second Join, so a call that never
            // returns fails the test instead of blocking the run.
            System.Threading.Thread l_Thread = new System.Threading.Thread(() => l_5B = CPublic.FunGetSendByte(0x5B, 2, (ushort)0x1234, 1)) { IsBackground = true };
            l_Thread.Start();
            Assert.True(l_Thread.Join(2000));
            Assert.Equal(CPublic.FunGetSendByte(0x5B, 2, (ushort)0x1234), l_5B);
        }

        [Fact]
        public void OtherPacketsAndStreams()
        {
            // The length 0x0007, written high byte first, covers the four id bytes, the data byte,
            // the check and 0D. The check 0x29 is the XOR of all earlier bytes.
            Assert.Equal("29 29 80 00 07 01 02 03 04 AA 29 0D", Hex(CPublic.FunZuZhiFaSong(0x80, new byte[] { 1, 2, 3, 4 }, new byte[] { 0xAA })));
            Assert.Equal("40 40 61 81 02 01 00 02 0D 0A", Hex(CPublic.FunImageBeginPack(0x0102, 1, 0x0200)));

            string l_Command = CPublic.FunFengZhuang('A', "xy\0");
            Assert.Equal(new[] { (char)0xFDFE, (char)4, (char)0xFDFA, 'A', 'x', 'y', '\0' }, l_Command.ToCharArray());
            byte[] l_Bytes = CPublic.FunStrToBytes(l_Command);
            // Each char becomes two bytes, low byte first, so 0xFDFE gives FE FD and A gives 41
            // 00.
            Assert.Equal("FE FD 04 00 FA FD 41 00 78 00 79 00 00 00", Hex(l_Bytes));
            string l_Back = CPublic.FunBytesToStr(l_Bytes, 0, l_Bytes.Length);
            Assert.Equal(l_Command, l_Back);
            int l_iIndex = 0, l_iValue = 0;
            // Reads advance l_iIndex: the int comes back first, then "xy" up to its terminator.
            // "z" has no terminator, so the next string read gives null, and no bytes remain for
            // another int.
            string l_Stream = CPublic.FunIntToStringEx(0x12345678) + "xy\0z";
            Assert.True(CPublic.FunGetInt32(l_Stream, ref l_iIndex, ref l_iValue));
            Assert.Equal(0x12345678, l_iValue);
            Assert.Equal("xy", CPublic.FunGetString(l_Stream, ref l_iIndex));
            Assert.Null(CPublic.FunGetString(l_Stream, ref l_iIndex));
            Assert.False(CPublic.FunGetInt32(l_Stream, ref l_iIndex, ref l_iValue));

            TcpListener l_Listener = new TcpListener(IPAddress.Loopback, 0);
            l_Listener.Start();
            using (TcpClient l_Client = new TcpClient("127.0.0.1", ((IPEndPoint)l_Listener.LocalEndpoint).Port))
            using (TcpClient l_Server = l_Listener.AcceptTcpClient())
            {
                Assert.True(CPublic.FunFaSong(l_Client.GetStream(), 'A', "xy\0"));
                Assert.True(CPublic.FunSend(l_Client.GetStream(), new byte[] { 0x7E }));
                byte[] l_Received = new byte[15];
                int l_iLen = 0;
                while (l_iLen < 15) l_iLen += l_Server.GetStream().Read(l_Received, l_iLen, 15 - l_iLen);
                Assert.Equal(Hex(l_Bytes) + " 7E", Hex(l_Received));
            }
            l_Listener.Stop();
        }

        [Fact]
        public void Conversions()
        {
            Assert.Equal("0A FF ", CPublic.FunByteArrayToHexStr(new byte[] { 0x0A, 0xFF }));
            Assert.Equal("", CPublic.FunBytesToString(null));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, CPublic.Fun16StrToByteArray("0A FF"));
            Assert.Null(CPublic.Fun16StrToByteArray("0AF"));
            Assert.Equal(new byte[] { 0x01, 0x80 }, CPublic.Fun2StrToByteArray("00000001 10000000"));
            Assert.Null(CPublic.Fun2StrToByteArray("0101"));
            Assert.Equal(0x1234, CPublic.FunBytesToUInt16Big(new byte[] { 0, 0x12, 0x34 }, 1));
            Assert.Equal(0x89ABCDEFu, CPublic.FunBytesToUInt32Big(new byte[] { 0x89, 0xAB, 0xCD, 0xEF }, 0));
            // The result is degrees as three digits, then minutes with three decimals. So 113.5
            // gives 113 and 30.000, 22.25 gives 022 and 15.000, and 180 gives null.
            Assert.Equal(new byte[] { 0x11, 0x33, 0x00, 0x00 }, CPublic.FunJwdToBCD4(113.5));
            Assert.Equal(new byte[] { 0x02, 0x21, 0x50, 0x00 }, CPublic.FunJwdToBCD4(22.25));
            Assert.Null(CPublic.FunJwdToBCD4(180));
            Assert.Equal(new byte[] { 0x12, 0x34 }, CPublic.FunStringToBcd("1234"));
            Assert.Equal(123, CPublic.FunByteToInt(Encoding.ASCII.GetBytes("123")));
            Assert.Equal(0, CPublic.FunByteToInt(Encoding.ASCII.GetBytes("x")));
            Assert.Equal(new byte[] { 0x37, 0, 0 }, CPublic.FunIntToByte(7, 3));
            Assert.Equal(new byte[] { 0x34, 0x32, 0 }, CPublic.FunIntToByte(42, 3));
            // Digits are written as ASCII and padded with zeros up to the size, but a longer
            // number keeps all its digits.
            Assert.Equal(Encoding.ASCII.GetBytes("12345"), CPublic.FunIntToByte(12345, 3));
            // Each format code takes the next argument: %m as two bytes, %d as four, %c as one and
            // %s as ASCII without a terminator. The Big version writes multi-byte values high byte
            // first.
            Assert.Equal("02 01 05 00 00 00 07 61 62", Hex(CPublic.FunGetByte("%m%d%c%s", (ushort)0x0102, 5, 7, "ab")));
            Assert.Equal("01 02 00 00 00 05 07 61 62", Hex(CPublic.FunGetByteBig("%m%d%c%s", (ushort)0x0102, 5, 7, "ab")));
            // The 60-byte array is copied whole and the double takes eight bytes: 60 + 8 = 68.
            Assert.Equal(68, CPublic.FunGetByte("%x%f", new byte[60], 0.0).Length);
            Assert.Equal("00 00 00 00 00 00 00 00", Hex(CPublic.FunGetByteBig("%f", 0.0)));
            Assert.Equal(new byte[] { 1, 3, 4 }, CPublic.FunAddBytes(new byte[] { 1 }, new byte[] { 2, 3, 4 }, 1, 2));
            Assert.Equal(new byte[] { 2, 3 }, CPublic.FunCutBytes(new byte[] { 1, 2, 3, 4 }, 1, 2));
            Assert.Null(CPublic.FunCutBytes(new byte[] { 1, 2 }, 1, 2));
            // This is the XOR of the three bytes from offset 1: 1 ^ 2 ^ 4 = 7.
            Assert.Equal(7, CPublic.FunGetEOByBytes(new byte[] { 9, 1, 2, 4 }, 1, 3));
            // The expected value is the MD5 hex of "abc", so the spaces around the input do not
            // change the hash.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CPublic.FunGetMD5(" abc "));
            Assert.Equal("  ab", CPublic.FunGetDingChangStr("ab", 4, 0));
            // Mode 0 pads on the left and mode 1 on the right. The CJK char counts as two columns,
            // so two spaces fill the width of 4.
            Assert.Equal("中  ", CPublic.FunGetDingChangStr("中", 4, 1));
            // Each mark test accepts its own byte: * for start, # for end, @ for the base-station
            // end and ] for the SJTC end.
            Assert.True(CPublic.FunFindBegin((byte)'*') && CPublic.FunFindEnd((byte)'#') && CPublic.FunFindEndJiZhan((byte)'@') && CPublic.FunFindEnd_SJTC((byte)']'));
            Assert.False(CPublic.FunFindBegin((byte)'#') || CPublic.FunFindEnd((byte)'*') || CPublic.FunFindEndJiZhan((byte)']') || CPublic.FunFindEnd_SJTC((byte)'@'));
        }

        public class CItem
        {
            /// <summary>
            /// ObjectToJson writes only Name, Count and Items below, so this indexed property is
            /// left out.
            /// </summary>
            public int this[int p_iIndex] { get { return p_iIndex; } }
            public string Name { get; set; }
            public int Count { get; set; }
            public List<CItem> Items { get; set; }
        }

        [Fact]
        public void Json()
        {
            CItem l_Item = new CItem { Name = "a:b,{c}", Count = 3, Items = new List<CItem> { new CItem { Name = "d", Count = 1, Items = new List<CItem>() } } };
            // Strings are single-quoted with : , { } replaced by their full-width forms, and lists
            // become arrays of objects.
            Assert.Equal("{\"Name\":'a：b，｛c｝',\"Count\":3,\"Items\":[{\"Name\":'d',\"Count\":1,\"Items\":[]}]}", CPublic.ObjectToJson(l_Item));
            Assert.Equal("{\"Name\":null,\"Count\":0,\"Items\":null}", CPublic.ObjectToJson(new CItem()));
            Assert.Equal("[]", CPublic.JiHeToJson(new CItem[0]));
            // CR LF becomes <br/>, and each backslash and each double quote is doubled.
            Assert.Equal("x<br/>\\\\\"\"", CPublic.StringToJson("x\r\n\\\""));
            Assert.Equal("ab", CPublic.DeleteLast("ab,"));
            Assert.Equal("a", CPublic.DeleteLast("a"));
            byte[] l_Json = Encoding.UTF8.GetBytes("{\"name\":\"abc\",\"dt\":\"2026-12-18 10:20:30\"}");
            Assert.Equal("abc", CPublic.FunGetStringFromJson(l_Json, "name"));
            Assert.Equal("", CPublic.FunGetStringFromJson(l_Json, "none"));
            Assert.Equal(new DateTime(2026, 12, 18, 10, 20, 30), CPublic.FunGetDateTimeFromJson(l_Json, "dt"));
        }

        [Fact]
        public void PhoneNumbersFromIds()
        {
            Assert.Equal("13001020304", CPublic.FunIdToPhone(0x04030201));
            Assert.Equal("14501020304", CPublic.FunIdToPhone(0x84838281));
            // The id bytes, low byte first, are 63 82 83 04. They give 99, 02, 03 and 04, with the
            // top bits cleared, after 152.
            Assert.Equal("15299020304", CPublic.FunIdToPhoneEx(0x04838263));
            Assert.Equal("17801020304", CPublic.FunIdToPhoneEx180(0x04030201));
        }

        [Fact]
        public void Places()
        {
            // Points one degree of latitude apart are about 111175.56 metres apart, compared to
            // one decimal place. The same point twice gives 0.
            Assert.Equal(111175.56, CPublic.FunDegreesToMetres(114, 22, 114, 23), 1);
            Assert.Equal(0, CPublic.FunDegreesToMetres(118, 24.5, 118, 24.5), 3);
            Assert.Equal("Jz0020", CPublic.FunGetLbsDbNameEX(0));
            Assert.Equal("Jz2040", CPublic.FunGetLbsDbNameEX(2001));
            Assert.Equal("Jz2830", CPublic.FunGetLbsDbNameEX(30000));
            Assert.Equal("Jz64", CPublic.FunGetLbsDbNameEX(64001));
            Assert.Equal("LbsInfo", CPublic.FunGetLbsDbNameEX(-1));
        }
    }
}
