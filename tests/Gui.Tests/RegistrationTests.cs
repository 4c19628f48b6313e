using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Dorvodor.Registration.Api;
using Dorvodor.Registration.Gui;
using Xunit;

public class RegistrationTests
{
    // WinForms needs an X display: without one, a private Xvfb is started and is stopped once this process ends.
    static RegistrationTests()
    {
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            return;
        int pid = Process.GetCurrentProcess().Id;
        // Xvfb picks a free display and writes its number once it takes connections; without -noreset
        // it resets when its first client leaves, and a form opened during that reset finds no display.
        string script = "Xvfb -displayfd 1 -nolisten tcp -noreset 2>/dev/null & x=$!; exec >/dev/null; while kill -0 " + pid + " 2>/dev/null; do sleep 1; done; kill $x";
        var xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
        Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
    }

    // RegistrationForm is not opened here: its layout takes font units and alignments from the hidden
    // number table, whose placeholders (the keys) are no valid values.
    [Fact]
    public void CodeForm_Opens_AndCancelClosesIt()
    {
        using (var form = new RegistrationForm2())
        {
            form.Show();
            Assert.True(form.Visible);
            var cancel = (Button)typeof(RegistrationForm2).GetField("CancelButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            cancel.PerformClick();
            Assert.Equal(DialogResult.Cancel, form.DialogResult);
            Assert.False(form.Visible);
        }
    }
}
