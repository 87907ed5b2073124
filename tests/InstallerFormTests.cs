/*
 * Drives InstallerForm through its visible controls, as a user would, against a fresh CODEX_HOME
 * path for each test. Wait pumps the message loop and searches the whole control tree for exact
 * Text, so each step waits for a screen title or button before acting on it. The tests cover
 * finding Codex after a retry, each preview screen, and a full install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test points CODEX_HOME at a folder of its own, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GagaLift {
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own home path. The constructor
    /// sets it but never creates the folder, leaving Codex missing by default.
    /// </summary>
    public sealed class InstallerFormTests : IDisposable {
        // The apostrophe stands for a profile folder such as O'Brien.
        readonly string home = Path.Combine(Path.GetTempPath(), "codex's-" + Guid.NewGuid().ToString("N"));

        // The form's awaits come back through this context, as they do under Application.Run.
        public InstallerFormTests() { Environment.SetEnvironmentVariable("CODEX_HOME", home); SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); }
        public void Dispose() { if (Directory.Exists(home)) Directory.Delete(home, true); }

        /// <summary>
        /// Walks the tree depth first, yielding each child before its descendants. The walk is
        /// lazy, so each poll in Wait sees controls added since the previous poll.
        /// </summary>
        static IEnumerable<Control> All(Control parent) {
            foreach (Control child in parent.Controls) { yield return child; foreach (Control inner in All(child)) yield return inner; }
        }
        static Control Wait(Form form, string text) {
            // Polls every 10 ms for up to 30 seconds. Between checks, DoEvents lets queued
            // messages and continuations posted to the synchronization context run.
            for (DateTime until = DateTime.Now.AddSeconds(30); DateTime.Now < until; Thread.Sleep(10)) {
                // Matching is exact, so looking for "Install" finds the button and not the
                // "Install Gaga Lift" title.
                Application.DoEvents(); Control found = All(form).FirstOrDefault(c => c.Text == text); if (found != null) return found;
            }
            throw new TimeoutException("no control shows " + text);
        }

        [Fact]
        public void CheckAgainFindsCodexOnceItsHomeFolderExists() {
            var form = new InstallerForm(null); form.Show();
            Wait(form, "Codex is not found"); var check = (Button)Wait(form, "Check again");
            Directory.CreateDirectory(home); check.PerformClick();
            Wait(form, "Install Gaga Lift"); form.Close();
        }

        [Theory]
        [InlineData("loading", "Checking this PC"), InlineData("ready", "Install Gaga Lift"), InlineData("update", "Update Gaga Lift"), InlineData("missing", "Codex is not found")]
        [InlineData("progress", "Checking this PC"), InlineData("error", "Gaga Lift could not be installed"), InlineData("complete", "Gaga Lift is installed")]
        public void PreviewShowsEachScreenInEnglish(string state, string title) {
            var form = new InstallerForm(state); bool shown = false; form.Shown += delegate { shown = true; }; form.Show();
            while (!shown) Application.DoEvents();
            Wait(form, title); form.Close();
        }

        [Fact]
        public void InstallButtonPutsGagaLiftInPlace() {
            Directory.CreateDirectory(home); var form = new InstallerForm(null); form.Show();
            Wait(form, "Install Gaga Lift"); ((Button)Wait(form, "Install")).PerformClick();
            Wait(form, "Gaga Lift is installed"); form.Close();
            Assert.Equal("0.20.35", File.ReadAllText(Path.Combine(home, "gaga-lift", "VERSION")).Trim());
            // The path must sit in a ''' literal string, so the apostrophe in the home folder name
            // passes through unescaped. Lines are expected to be joined with \n alone.
            Assert.Contains("[plugins.\"gaga-lift\"]\npath = '''" + Path.Combine(home, "gaga-lift") + "'''", File.ReadAllText(Path.Combine(home, "config.toml")));
        }
    }
}
