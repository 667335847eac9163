/*
 * Builds a fresh temporary site with a four-section cm.ini, an XML config and a hotel list for
 * each test, then checks the cm-static.txt log the run writes there. The constructor starts the
 * stub on port 8799 and Dispose kills it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// Runs the built cm-static.exe under mono as a user does, against the stand-in stubs/cm_server.py on data of its own.
public class CmStaticTests : IDisposable
{
    static readonly string bin = AppDomain.CurrentDomain.BaseDirectory + "/";
    /// <summary>
    /// Four levels up from the output folder is the repository root that holds stubs/.
    /// </summary>
    static readonly string root = Path.Combine(bin, "../../../../");
    readonly string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly StringBuilder served = new StringBuilder();
    readonly Process stub;

    public CmStaticTests()
    {
        Directory.CreateDirectory(site);
        string[] cms = { "ResOnline", "UseROSS", "Update247", "UseROSS" };
        string ini = "", hotels = "";
        for (int i = 0; i < cms.Length; i++)
        {
            // Section i uses hotel h(i mod 3), so sections 0 to 2 get h0 to h2 and section 3
            // reuses h0.
            ini += "[" + i + "]\ncm=" + cms[i] + "\nurl=http://127.0.0.1:8799/\nhotel=h" + i % 3 + "\n";
            hotels += ",\"h" + i + "\":{\"user\":\"u\",\"password\":\"p\",\"rooms\":{\"r" + i + "\":\"Room " + i + "\"},\"rates\":{\"b" + i + "\":\"Rate " + i + "\"}}";
        }
        // The trailing password=wrong lands in the last section and overrides the config's p,
        // which RefusedLoginIsLoggedWithoutRooms relies on.
        File.WriteAllText(site + "/cm.ini", ini + "password=wrong\n");
        File.WriteAllText(site + "/cm-config.xml", "<config><user>u</user><password>p</password></config>");
        File.WriteAllText(site + "/hotels.json", "{" + hotels.Substring(1) + "}");
        stub = Start("python3", root + "stubs/cm_server.py 8799 " + site + "/hotels.json");
        stub.OutputDataReceived += (s, e) => { lock (served) served.AppendLine(e.Data); };
        stub.BeginOutputReadLine();
        // Treats the stub's first output line as readiness and waits up to 50 × 100 ms = 5 s for
        // it, then goes on regardless.
        for (int i = 0; i < 50 && served.Length == 0; i++)
            Thread.Sleep(100);
    }

    public void Dispose()
    {
        stub.Kill();
        // Removes the copy made by Run46HandsTheRunToTheNamedCopy; File.Delete does nothing when
        // the file is absent.
        File.Delete(bin + "satin-cm-static.exe");
    }

    static Process Start(string file, string arguments)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        // Points the child's http_proxy at the stub's port.
        info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:8799";
        return Process.Start(info);
    }

    string Run(string arguments)
    {
        Start("mono", bin + "cm-static.exe path=" + site + " " + arguments).WaitForExit();
        // The log is named after the process and sits in the site folder.
        return File.ReadAllText(site + "/cm-static.txt");
    }

    [Theory]
    [InlineData(1, "RESONLINE")]
    [InlineData(2, "USEROSS")]
    [InlineData(3, "UPDATE247")]
    public void LogsTheChosenSectionsRoomsAndRates(int cm, string source)
    {
        string log = Run("cm=" + cm);
        // cm is 1-based. For example, cm=2 expects room r1 and rate b1 from section 1.
        Assert.Contains(source + " 0 room r" + (cm - 1) + " Room " + (cm - 1), log);
        Assert.Contains(source + " 0 rate b" + (cm - 1) + " Rate " + (cm - 1), log);
    }

    [Fact]
    public void RefusedLoginIsLoggedWithoutRooms()
    {
        string log = Run("cm=4");
        // cm=4 selects the section carrying password=wrong.
        Assert.Contains("USEROSS -1 cm-static:USEROSS error : The remote server returned an error: (401)", log);
        Assert.DoesNotContain(" room ", log);
    }

    [Fact]
    public void FolderWithoutIniIsLogged()
    {
        File.Delete(site + "/cm.ini");
        Assert.Contains("cm.ini does not exist", Run(""));
    }

    [Fact]
    public void Run46HandsTheRunToTheNamedCopy()
    {
        File.Copy(bin + "cm-static.exe", bin + "satin-cm-static.exe");
        string log = Run("cm=2");
        // The copy's command line appears in the log.
        Assert.Contains("satin-cm-static.exe path=" + site + " cm=2", log);
        Assert.Contains("room r1", log);
    }

    [Fact]
    public void ProvokePingsTheAdminServerWithTheSiteName()
    {
        Directory.CreateDirectory(bin + "External");
        File.WriteAllText(bin + "External/satin-site-id.txt", "site name = Test Site\n");
        string log = Run("-provoke");
        // Stub output arrives on another thread, so reads of served take the same lock.
        lock (served)
            Assert.Contains("provoke site=Test Site program=cm-static", served.ToString());
        Assert.DoesNotContain("Error connecting", log);
    }
}
