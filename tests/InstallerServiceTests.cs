/*
 * Tests InstallerService directly. Each test creates its own CODEX_HOME folder and fakes an
 * earlier install by writing only a VERSION file into gaga-lift, then calls Prepare before Install
 * and checks the version, the config file and the folders left behind. The three cases are an
 * update that rewrites the config in place, a newer install that Prepare refuses, and a failed
 * registration that is rolled back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace GagaLift {
    public sealed class InstallerServiceTests : IDisposable {
        readonly string home = Path.Combine(Path.GetTempPath(), "codex-" + Guid.NewGuid().ToString("N"));
        string Config { get { return Path.Combine(home, "config.toml"); } }
        string InstalledVersion { get { return File.ReadAllText(Path.Combine(home, "gaga-lift", "VERSION")).Trim(); } }

        public InstallerServiceTests() { Directory.CreateDirectory(home); Environment.SetEnvironmentVariable("CODEX_HOME", home); }
        public void Dispose() { Directory.Delete(home, true); }

        void Install(string version) { Directory.CreateDirectory(Path.Combine(home, "gaga-lift")); File.WriteAllText(Path.Combine(home, "gaga-lift", "VERSION"), version); }

        [Fact]
        public void UpdateReplacesTheOlderVersionAndKeepsOneTable() {
            // 0.9.1 is older than 0.20.35 as a version, though not as a string.
            Install("0.9.1"); File.WriteAllText(Config, "model = 'o3'\n\n[plugins.\"gaga-lift\"]\npath = 'old'\n\n[tools]\nweb = true\n");
            var stages = new List<string>(); InstallResult result;
            using (var service = new InstallerService()) { service.Prepare(); Assert.Equal("0.9.1", service.InstalledVersion); result = service.Install(stages.Add); }
            Assert.True(result.Success); Assert.Equal(new[] { "validated", "registered", "checking" }, stages);
            // A single directory means the update left no backup or staging folder next to
            // gaga-lift.
            Assert.Equal("0.20.35", InstalledVersion); Assert.Single(Directory.GetDirectories(home));
            string config = File.ReadAllText(Config);
            // Exactly one gaga-lift table must remain, with the old path gone, while the model key
            // before it and the [tools] table after it survive untouched.
            Assert.Single(Regex.Matches(config, Regex.Escape("[plugins.\"gaga-lift\"]"))); Assert.DoesNotContain("'old'", config);
            Assert.StartsWith("model = 'o3'\n", config); Assert.Contains("[tools]\nweb = true\n", config);
        }

        [Fact]
        public void NewerInstalledVersionIsRefused() {
            Install("0.21.0");
            using (var service = new InstallerService()) Assert.Equal("NEWER_VERSION", Assert.Throws<InvalidOperationException>(() => service.Prepare()).Message);
        }

        [Fact]
        public void FailedRegistrationPutsTheEarlierVersionBack() {
            // Putting a directory where config.toml should be makes registration fail, so the
            // rollback path runs.
            Install("0.20.0"); Directory.CreateDirectory(Config); InstallResult result;
            using (var service = new InstallerService()) { service.Prepare(); result = service.Install(delegate { }); }
            Assert.False(result.Success); Assert.Equal("REGISTER_FAILED", result.Code); Assert.Equal("restored", result.Recovery);
            // The two directories are the restored gaga-lift folder and the config.toml directory
            // the test made.
            Assert.Equal("0.20.0", InstalledVersion); Assert.Equal(2, Directory.GetDirectories(home).Length);
        }
    }
}
