/*
 * Runs Host.exe in a fresh mono process for each check and tests a subassembly that the tests
 * expect to build a proxy library from a template and pass the host's four calls on to it. The
 * constructor gives each test instance its own temporary folder, with the host and template in one
 * subfolder and the subassembly in another, and Dispose deletes it. Each test judges one run by
 * its exit code, its combined console output and whether the proxy file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test runs the host stand-in as its own mono process, since the subassembly's static
// constructor runs once in a process: Host.exe and the template in one folder, Subassembly.dll in another.
public class HostTests : IDisposable
{
    const string Class = "Graben_verbaut_Bettungstyp_3_gemaess_DINEN1610_V2021";
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string tpl, dll, proxy;

    public HostTests()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(dir, "host"));
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.Copy(Path.Combine(bin, "Host.exe"), Path.Combine(dir, "host", "Host.exe"));
        tpl = Path.Combine(dir, "host", "ProxyDllTemplate.tpl");
        File.Copy(Path.Combine(bin, "ProxyDllTemplate.tpl"), tpl);
        dll = Path.Combine(dir, "sub", "Subassembly.dll");
        File.Copy(Path.Combine(bin, "Subassembly.dll"), dll);
        // This is where the tests expect the subassembly to write the proxy, next to
        // Subassembly.dll.
        proxy = Path.Combine(dir, "sub", "f2e4b51e0bcc48b7b4ed3597bf3724d2_Proxy.dll");
    }

    public void Dispose() => Directory.Delete(dir, true);

    int Run(out string output)
    {
        var start = new ProcessStartInfo("mono", $"{dir}/host/Host.exe {dll} Subassembly.{Class}")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process host = Process.Start(start))
        {
            // Both streams are joined so that exceptions printed on either one can be matched.
            output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();
            return host.ExitCode;
        }
    }

    void AssertAllCallsForwarded()
    {
        Assert.Equal(0, Run(out string output));
        var calls = new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" };
        // One line is expected per call, in the order Host calls them. RemoveEmptyEntries drops
        // the empty piece left after the final newline.
        Assert.Equal(calls.Select(m => $"{m} {Class} f2e4b51e0bcc48b7b4ed3597bf3724d2 13.2.1758.0"),
            output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void FirstUseCompilesTemplateAndForwardsDrawAndTheOtherCalls()
    {
        AssertAllCallsForwarded();
        Assert.True(File.Exists(proxy));
    }

    [Fact]
    public void LibraryIsRebuiltOnlyForStrictlyNewerTemplate()
    {
        AssertAllCallsForwarded();
        DateTime built = new DateTime(2026, 1, 1);
        // Giving the proxy and template the same timestamp must not cause a rebuild. Only a
        // template one second newer does.
        File.SetLastWriteTime(proxy, built);
        File.SetLastWriteTime(tpl, built);
        AssertAllCallsForwarded();
        Assert.Equal(built, File.GetLastWriteTime(proxy));
        File.SetLastWriteTime(tpl, built.AddSeconds(1));
        AssertAllCallsForwarded();
        Assert.NotEqual(built, File.GetLastWriteTime(proxy));
        // Once the proxy exists, the calls must still succeed without the template.
        File.Delete(tpl);
        AssertAllCallsForwarded();
    }

    [Fact]
    public void NoLibraryAndNoTemplateOrABrokenLibraryFailsTheTypeInitializerWithItsCause()
    {
        File.Delete(tpl);
        Assert.NotEqual(0, Run(out string output));
        Assert.Contains("TypeInitializationException", output);
        Assert.Contains("FileNotFoundException", output);
        // A file that is not a library must surface as BadImageFormatException inside the type
        // initializer failure.
        File.WriteAllText(proxy, "not a library");
        Assert.NotEqual(0, Run(out output));
        Assert.Contains("TypeInitializationException", output);
        Assert.Contains("BadImageFormatException", output);
    }

    [Fact]
    public void TemplateThatDoesNotCompileLeavesNoLibrary()
    {
        File.WriteAllText(tpl, "not C#");
        Assert.NotEqual(0, Run(out string output));
        Assert.Contains("Failed to compile assembly from source!", output);
        Assert.False(File.Exists(proxy));
    }
}
