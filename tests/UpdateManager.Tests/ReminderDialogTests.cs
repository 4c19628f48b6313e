using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Torlalor.UpdateManager.Model;
using Torlalor.UpdateProcess.HelperDialogs;
using Xunit;

namespace UpdateManager.Tests
{
    public class ReminderDialogTests
    {
        // WinForms needs an X display: without one, a private Xvfb is started and is stopped once this process ends.
        static ReminderDialogTests()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            string script = "Xvfb -displayfd 1 -nolisten tcp -noreset 2>/dev/null & x=$!; exec >/dev/null; while kill -0 " + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $x";
            var xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
        }

        [Fact]
        public void RemindMeLaterPostponesByTheChosenDelay()
        {
            using (var dialog = new AutomaticallyInstallUpdatesMsg())
            {
                var selector = (ComboBox)typeof(AutomaticallyInstallUpdatesMsg).GetField("cbRemindMeLaterSelector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                selector.SelectedIndex = 2; // the user picks the third option, two hours
                typeof(AutomaticallyInstallUpdatesMsg).GetMethod("lnkListDelay_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, null });
                Assert.Equal(TimeSpan.FromHours(2), dialog.SelectedDelay);
                Assert.Equal(ReminderDialogExitState.Remind, dialog.ExitState);
            }
        }
    }
}
