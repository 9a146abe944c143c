using System;
using System.Linq;
using System.Text;
using GarroTro;
using LorlaRix;
using mdnsSocketServices;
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
        int a3 = 12 + a1.Length + 16;
        byte[] msg = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 3, 0, 0, 0, 0 }.Concat(a1)
            .Concat(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 4 })
            .Concat(new byte[] { 0xC0, (byte)a3, 0, 1, 0, 1, 0, 0, 0, 120, 0, 4, 10, 1, 2, 5 }).ToArray();
        mdnsParser p = new mdnsParser(msg);
        Assert.Equal(new[] { "unit-1.local", "unit-1.local", "" }, p.ans.Select(a => a.name));
        Assert.Equal(new[] { "10.1.2.3", "10.1.2.4", "10.1.2.5" }, p.ans.Select(a => a.data));
    }

    [Fact]
    public void MdnsQueryAsksForThePtrOfTheService()
    {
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
