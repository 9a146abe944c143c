/*
 * Tests how DatabaseRefresh compares the stored HelpVer and ModelVer with the versions a support
 * server reports, and what it stores. The static constructor serves a temporary folder from a
 * local SupportServer.Server on a free loopback port and points the SupportServer setting at it.
 * The server reports help 1.2 and model 1.1, one help topic and one model link. Tests cover an
 * older stored help version, an equal one, a fresh database, and a failed download.
 */
using System;
using System.IO;
using System.Net;
using GarroTro;
using LorlaRix;
using Xunit;

// The download tests replace every help topic and move HelpVer/ModelVer in the one database the tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WpfApplication.Tests;

public class DownloadTests
{
    /// <summary>
    /// Served as help/Mixers.html and expected back, unchanged, after DatabaseRefresh stores it as
    /// base64.
    /// </summary>
    const string Html = "<h1>Mixers</h1><p>Levels per input</p>";

    /// <summary>The support server stand-in on a free loopback port, serving a folder made here; the setting points at it.</summary>
    static DownloadTests()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "help"));
        File.WriteAllText(Path.Combine(dir, "help", "Mixers.html"), Html);
        File.WriteAllText(Path.Combine(dir, "models.txt"), "RU-NMP44=http://www.vendor-site.example/ru-nmp44\n");
        File.WriteAllText(Path.Combine(dir, "versions.txt"), "swversion=1.0.0.0\nhelpversion=1.2\nmodelversion=1.1\n");
        int port = TestSetup.FreePort();
        new SupportServer.Server(port, dir).Start();
        Datamanager.SaveSystemSetting("SupportServer", "http://127.0.0.1:" + port);
    }

    [Fact]
    public void OlderHelpIsReplacedByTheServersTopicsAndVersion()
    {
        // 1.1 is older than the server's 1.2, so the topics are replaced and HelpVer moves to 1.2.
        Datamanager.SaveSystemSetting("HelpVer", "1.1");
        DatabaseRefresh d = new DatabaseRefresh();
        d.LoadVersions();
        d.CheckhelpVersion();
        string stored = Datamanager.GetSystemHelpTopic("Mixers");
        Assert.True(DatabaseRefresh.IsBase64String(stored));
        Assert.Equal(Html, DatabaseRefresh.Base64Decode(stored));
        Assert.Equal("1.2", Datamanager.GetSystemSetting("HelpVer"));
    }

    [Fact]
    public void SameHelpVersionKeepsTheStoredTopics()
    {
        // With the stored version equal to the server's, nothing is fetched, and the topic saved
        // just before survives.
        Datamanager.SaveSystemSetting("HelpVer", "1.2");
        Datamanager.SaveSystemHelpTopic("Mixers", DatabaseRefresh.Base64Encode("kept"));
        DatabaseRefresh d = new DatabaseRefresh();
        d.LoadVersions();
        d.CheckhelpVersion();
        Assert.Equal("kept", DatabaseRefresh.Base64Decode(Datamanager.GetSystemHelpTopic("Mixers")));
    }

    [Fact]
    public void ModelInfoOfAFreshDatabaseIsDownloaded()
    {
        // Depends on ModelVer not having been saved by any earlier test, so that it still reads
        // "0.0".
        Assert.Equal("0.0", Datamanager.GetSystemSetting("ModelVer"));
        DatabaseRefresh d = new DatabaseRefresh();
        d.LoadVersions();
        d.CheckmodelVersion();
        Assert.Equal("http://www.vendor-site.example/ru-nmp44", Datamanager.GetSystemModel("RU-NMP44"));
        Assert.Equal("1.1", Datamanager.GetSystemSetting("ModelVer"));
    }

    [Fact]
    public void FailedHelpDownloadIsReportedAndKeepsTheStoredTopics()
    {
        Datamanager.SaveSystemHelpTopic("Mixers", DatabaseRefresh.Base64Encode("kept"));
        string server = Datamanager.GetSystemSetting("SupportServer");
        // Nothing listens on a newly freed port, so the request fails; the finally block puts the
        // real address back for the tests that follow.
        Datamanager.SaveSystemSetting("SupportServer", "http://127.0.0.1:" + TestSetup.FreePort());
        try
        {
            Assert.ThrowsAny<WebException>(() => new DatabaseRefresh().UpdateHelpTopics());
        }
        finally
        {
            Datamanager.SaveSystemSetting("SupportServer", server);
        }
        // A non-JSON body must throw before any topic is written, which the next assert checks.
        Assert.ThrowsAny<Exception>(() => new DatabaseRefresh().ProcessHelpTopics("<html>Server error</html>"));
        Assert.Equal("kept", DatabaseRefresh.Base64Decode(Datamanager.GetSystemHelpTopic("Mixers")));
    }
}
