/*
 * Tests startup parts against hand-built input: saving and reading settings and help topics in
 * Datamanager, mdnsParser on byte-level DNS packets, RangeFinder at the top of the IPv4 space,
 * reuse of a UDP port after a listener is disposed, and the layout of a V2 command frame. The mDNS
 * packets use the standard 12-byte header and length-prefixed labels. Some are cut short or use
 * self-referring name pointers, to show the parser stops instead of failing or looping.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarroTro;
using LorlaRix;
using mdnsSocketServices;
using SocketServices;
using WpfApp1;
using Xunit;

namespace WpfApplication.Tests;

public class StartTests
{
    [Fact]
    public void SettingIsStoredAndReadBackAndOverwritten()
    {
        Datamanager.SaveSystemSetting("Form1RetryTimeout", "2500");
        Assert.Equal("2500", Datamanager.GetSystemSetting("Form1RetryTimeout"));
        Datamanager.SaveSystemSetting("Form1RetryTimeout", "4000");
        Assert.Equal("4000", Datamanager.GetSystemSetting("Form1RetryTimeout"));
        // A missing setting reads as an empty string, not null, which MainWindow relies on when it
        // reads HelpMode and Form1RetryTimeout.
        Assert.Equal("", Datamanager.GetSystemSetting("NoSuchSetting"));
    }

    [Fact]
    public void HelpTopicIsStoredAndDecodedAsHelpFormReadsIt()
    {
        Datamanager.SaveSystemHelpTopic("Dashboard", DatabaseRefresh.Base64Encode("<h1>Units</h1>"));
        string stored = Datamanager.GetSystemHelpTopic("Dashboard");
        Assert.True(DatabaseRefresh.IsBase64String(stored));
        Assert.Equal("<h1>Units</h1>", DatabaseRefresh.Base64Decode(stored));
        Assert.Contains("Dashboard", Datamanager.GetSystemHelpTopics());
    }

    [Fact]
    public void MdnsAnswerGivesHostNameAndAddress()
    {
        // A response (flags 0x8400) with one A answer: unit-1.local -> 10.1.2.3
        byte[] msg = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 0 }
            .Concat(new byte[] { 6 }).Concat(Encoding.ASCII.GetBytes("unit-1"))
            .Concat(new byte[] { 5 }).Concat(Encoding.ASCII.GetBytes("local")).Concat(new byte[] { 0 })
            .Concat(new byte[] { 0, 1, 0x80, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 3 }).ToArray();
        // Layout: flags 0x84 0x00 mark an authoritative response, with one answer. The name is 6
        // "unit-1" 5 "local" 0, then type 1 (A), class 0x8001 (cache-flush bit plus IN), TTL 120,
        // length 4 and the address bytes.
        mdnsParser p = new mdnsParser(msg);
        Assert.Equal(1, p.responseFlag);
        Answer a = Assert.Single(p.ans);
        Assert.Equal("unit-1.local", a.name);
        Assert.Equal((int)pTYPE.A, a.Type);
        Assert.Equal("10.1.2.3", a.data);
    }

    [Fact]
    public void MdnsCompressedNameIsFollowedAndAPointerLoopEnds()
    {
        // Answer 1 at offset 12 names unit-1.local; answer 2 points back at it (0xC00C);
        // answer 3 points at itself, which must end the name rather than loop.
        byte[] a1 = new byte[] { 6 }.Concat(Encoding.ASCII.GetBytes("unit-1")).Concat(new byte[] { 5 })
            .Concat(Encoding.ASCII.GetBytes("local")).Concat(new byte[] { 0, 0, 1, 0, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 3 }).ToArray();
        // Answer 1 is 28 bytes (a 14-byte name, 10 fixed bytes, 4 data) and answer 2 is 16 bytes
        // (a 2-byte pointer, 10 fixed, 4 data). So answer 3 starts at 12 + 28 + 16 = 56, the
        // offset its own pointer names.
        int a3 = 12 + a1.Length + 16;
        byte[] msg = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 3, 0, 0, 0, 0 }.Concat(a1)
            .Concat(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 4 })
            .Concat(new byte[] { 0xC0, (byte)a3, 0, 1, 0, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 5 }).ToArray();
        mdnsParser p = new mdnsParser(msg);
        // The self-pointing name comes back empty, yet its address is still read.
        Assert.Equal(new[] { "unit-1.local", "unit-1.local", "" }, p.ans.Select(a => a.name));
        Assert.Equal(new[] { "10.1.2.3", "10.1.2.4", "10.1.2.5" }, p.ans.Select(a => a.data));
    }

    [Fact]
    public void MdnsPacketsShorterThanTheirHeaderOrCountsAreReadAsFarAsTheyGo()
    {
        // Five bytes cannot hold the 12-byte header, so no answers come back.
        Assert.Empty(new mdnsParser(new byte[] { 0, 0, 0x84, 0, 0 }).ans);
        // The header counts two answers: the first is whole, the second ends inside its fixed fields.
        byte[] msg = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 2, 0, 0, 0, 0 }
            .Concat(new byte[] { 6 }).Concat(Encoding.ASCII.GetBytes("unit-1"))
            .Concat(new byte[] { 5 }).Concat(Encoding.ASCII.GetBytes("local")).Concat(new byte[] { 0 })
            .Concat(new byte[] { 0, 1, 0x80, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 3 })
            .Concat(new byte[] { 0xC0, 12, 0, 1, 0x80 }).ToArray();
        mdnsParser p = new mdnsParser(msg);
        // Removing the last 7 bytes takes away the 5-byte partial answer and 2 of the first
        // answer's 4 address bytes, so its declared length runs past the end too.
        Assert.Equal("10.1.2.3", Assert.Single(p.ans).data);
        // An answer whose data runs past the end is not read either.
        Assert.Empty(new mdnsParser(msg.Take(msg.Length - 7).ToArray()).ans);
    }

    [Fact]
    public void MdnsAaaaAnswerGivesTheWholeIPv6Address()
    {
        // Type 28 is AAAA, with a 16-byte address.
        byte[] msg = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 0 }
            .Concat(new byte[] { 6 }).Concat(Encoding.ASCII.GetBytes("unit-1"))
            .Concat(new byte[] { 5 }).Concat(Encoding.ASCII.GetBytes("local")).Concat(new byte[] { 0 })
            .Concat(new byte[] { 0, 28, 0x80, 1, 0, 0, 0, 120, 0, 16 })
            .Concat(IPAddress.Parse("fe80::1:2").GetAddressBytes()).ToArray();
        // The address is expected in its compressed text form, as IPAddress prints it.
        Assert.Equal("fe80::1:2", Assert.Single(new mdnsParser(msg).ans).data);
    }

    [Fact]
    public void AddressRangeEndingAtTheLastAddressEnds()
    {
        Assert.Equal(new[] { "255.255.255.254", "255.255.255.255" },
            new RangeFinder().GetIPRange(IPAddress.Parse("255.255.255.254"), IPAddress.Parse("255.255.255.255")).Take(3));
    }

    [Fact]
    public void UdpListenerDisposedWhileReceivingLetsAnotherListenOnItsPort()
    {
        int port = TestSetup.FreePort();
        UDPListener first = new UDPListener("224.0.0.251", port, false);
        first.startListen();
        // The first listener is disposed while its receive is still pending; after a 300 ms pause,
        // a second listener must be able to bind the same port.
        first.Dispose();
        Thread.Sleep(300);
        using UDPListener second = new UDPListener("224.0.0.251", port, false);
        byte[] got = null;
        second.msgReceived += (s, e) => got = e.Message;
        second.startListen();
        using (UdpClient c = new UdpClient()) c.Send(new byte[] { 1, 2 }, 2, new IPEndPoint(IPAddress.Loopback, port));
        // Polls for up to 50 × 20 ms = 1 s for the datagram.
        for (int i = 0; i < 50 && got == null; i++) Thread.Sleep(20);
        Assert.Equal(new byte[] { 1, 2 }, got);
    }

    [Fact]
    public void MdnsQueryAsksForThePtrOfTheService()
    {
        // The built query is parsed back: it must be a request with one question, the service
        // name, of type PTR.
        byte[] q = new mdnsParser(null).buildQuery("_netaudio-arc._udp.local", (int)pTYPE.PTR);
        mdnsParser p = new mdnsParser(q);
        Assert.Equal(1, p.requestFlag);
        Question question = Assert.Single(p.que);
        Assert.Equal("_netaudio-arc._udp.local", question.name);
        Assert.Equal((int)pTYPE.PTR, question.Type);
    }

    [Fact]
    public void V2FrameCarriesHeaderCountLengthAndData()
    {
        // Expected frame: "V2" at bytes 0–1, frame count 1 at byte 2, total length 27 at bytes
        // 8–9. The frame at byte 20 holds command 05 01, length 0 7 (2 + 2 + 3 data bytes), then 7
        // 8 9, ending at 20 + 7 = 27.
        rn_v2_packet_builder b = new rn_v2_packet_builder();
        b.build_header();
        b.add_cmd_frame(0x0501, new byte[] { 7, 8, 9 });
        Assert.Equal("V2", Encoding.ASCII.GetString(b._raw_cmd, 0, 2));
        Assert.Equal(1, b._raw_cmd[2]);
        Assert.Equal(27, b._ptr);
        Assert.Equal(new byte[] { 0, 27 }, b._raw_cmd.Skip(8).Take(2).ToArray());
        Assert.Equal(new byte[] { 0x05, 0x01, 0, 7, 7, 8, 9 }, b._raw_cmd.Skip(20).Take(7).ToArray());
    }
}
