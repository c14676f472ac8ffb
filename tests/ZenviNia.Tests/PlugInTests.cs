using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rhino.PlugIns;
using Xunit;
using ZenviNia.Example;

/// <summary>
/// The Rhino plug-in through the host example, each test on fresh settings folders (Rhino's
/// plug-in settings and the application settings).
/// </summary>
public class PlugInTests
{
    static void FreshSettings()
    {
        string folder = Path.Combine(Path.GetTempPath(), "zenvinia-settings-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("RHINO_STANDIN_SETTINGS", Path.Combine(folder, "rhino"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
    }

    static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

    /// <summary>
    /// Runs act while answering the next window titled title as a user would (answer sees its
    /// controls); true when such a window was shown.
    /// </summary>
    static bool Answer(string title, Action<Form> answer, Action act)
    {
        bool shown = false;
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text.StartsWith(title));
            if (form == null)
                return;
            timer.Stop();
            shown = true;
            answer(form);
        };
        timer.Start();
        try { act(); }
        finally { timer.Dispose(); }
        return shown;
    }

    static void Eula(Form form, bool accept)
    {
        Button acceptButton = All(form).OfType<Button>().Single(b => b.Text == "Accept");
        Assert.False(acceptButton.Enabled);
        if (!accept)
        {
            All(form).OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
            return;
        }
        All(form).OfType<CheckBox>().Single().Checked = true;
        Assert.True(acceptButton.Enabled);
        acceptButton.PerformClick();
    }

    static string Dll => typeof(ZenviNia.GH.GHBanner).Assembly.Location;

    static RhinoHost Load(bool? accept)
    {
        RhinoHost host = null;
        bool shown = Answer("End User License Agreement", f => Eula(f, accept == true), () => host = RhinoHost.Load(Dll));
        Assert.Equal(accept.HasValue, shown);
        return host;
    }

    static string Output(Action act)
    {
        TextWriter old = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try { act(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }

    [Fact]
    public void FirstLoadAsksForTheEulaAndLaterLoadsDoNot()
    {
        FreshSettings();
        RhinoHost refused = Load(false);
        Assert.Null(refused.PlugIn);
        Assert.Equal(LoadReturnCode.ErrorNoDialog, refused.Loading);

        RhinoHost accepted = Load(true);
        Assert.Equal(LoadReturnCode.Success, accepted.Loading);
        Assert.Contains("meldaLixVersion", Rhino.Commands.Command.GetCommandNames());
        Assert.True(accepted.PlugIn.Settings.GetBool("AcceptedEULA", false));
        accepted.Shutdown();

        // Accepted once, the next load doesn't ask (whether it then loads depends on the stored
        // date's text, which hidden format strings make; see the README).
        RhinoHost again = Load(null);
        again.Shutdown();
    }

    [Fact]
    public void VersionAndSaveSettingsCommandsAndShutdownSaves()
    {
        FreshSettings();
        RhinoHost host = Load(true);
        string version = Output(() => Assert.True(host.Run("meldaLixVersion")));
        Assert.Contains(typeof(ZenviNia.GH.GHBanner).Assembly.GetName().Name, version);
        Assert.Contains(typeof(ZenviNia.GH.GHBanner).Assembly.GetName().Version.ToString(), version);

        string saved = Output(() => Assert.True(host.Run("meldaLixSaveSettings")));
        string file = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "ZenviNia", "ZenviNia.json");
        Assert.Contains(file, saved);
        Assert.True(File.Exists(file));
        // The next load reads the file: the options made then hold what was saved.
        string binary = OptionsHolder.Instance.Options.binary;
        File.Delete(file);
        host.Shutdown();
        Assert.True(File.Exists(file));
        Assert.Equal(binary, new ZenviNia.MelmeBexOptions().binary);
    }

    [Fact]
    public void LicenceRequestShowsTheMachineCodeAndTheServerRefusesAnUpdate()
    {
        FreshSettings();
        RhinoHost host = Load(true);
        string code = null;
        Assert.True(Answer("", f => { code = All(f).OfType<TextBox>().Select(t => t.Text).FirstOrDefault(t => t.Length > 0); f.Close(); }, () => Assert.True(host.Run("meldaLixZZLicenseRequest"))));
        Assert.Equal(LicenseHelper.getCode("", ""), code);

        LicenseServer.LicenseService.Start();
        try
        {
            Assert.False(host.Run("meldaLixZZLicenseUpdate"));
            Assert.Equal(1, LicenseServer.LicenseService.Requests);
        }
        finally { LicenseServer.LicenseService.Stop(); }
        // The licence check refuses, and the Tekla commands stop at it or at the Tekla environment check.
        Assert.False(host.Run("meldaLixConvertToIFC"));
        Assert.False(host.Run("meldaLixConvertFromIFC"));
        Assert.False(host.Run("ggInterpretTEKLA All"));
        host.Shutdown();
    }
}
