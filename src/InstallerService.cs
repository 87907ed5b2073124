/*
 * Installs a bundled plugin folder into the Codex home and registers it in config.toml. Prepare
 * copies the payload folder beside the executable into a fresh temp staging folder, reads its
 * version, and refuses to go on if the installed copy is newer. Install moves any existing folder
 * aside, copies staging into place, rewrites the config with one plugin table and re-reads both.
 * If any step fails, it undoes the steps that were started. Prepare must run before Install, and
 * Dispose removes the staging folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GagaLift {
    internal sealed class InstallResult {
        public bool Success;
        public string Code, Recovery;
    }

    internal sealed class InstallerService : IDisposable {
        const string Table = "[plugins.\"gaga-lift\"]";
        /// <summary>
        /// CODEX_HOME wins when it is set; otherwise the home is the .codex folder under the user
        /// profile.
        /// </summary>
        readonly string home = Environment.GetEnvironmentVariable("CODEX_HOME") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".codex");
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each instance gets its own staging
        /// folder, whose name also suffixes the aside folder.
        /// </summary>
        readonly string staging = Path.Combine(Path.GetTempPath(), "gaga-lift-" + Guid.NewGuid().ToString("N"));
        public string Version { get; private set; }
        public string InstalledVersion { get; private set; }

        public void Prepare() {
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payload"), staging);
            Version = File.ReadAllText(Path.Combine(staging, "VERSION")).Trim();
            string installed = Path.Combine(home, "gaga-lift", "VERSION");
            InstalledVersion = File.Exists(installed) ? File.ReadAllText(installed).Trim() : null;
            // Comparison is by version component, so installed 2.1 against payload 2.0.5 throws
            // (minor 1 > 0). Equal versions pass, which allows reinstalling the same version.
            if (InstalledVersion != null && new Version(InstalledVersion) > new Version(Version)) throw new InvalidOperationException("NEWER_VERSION");
        }

        public bool Preflight() { return Directory.Exists(home); }

        public InstallResult Install(Action<string> progress) {
            // A multi-line literal string, as a plain one can't hold the apostrophe of a profile folder such as O'Brien.
            string target = Path.Combine(home, "gaga-lift"), config = Path.Combine(home, "config.toml"), entry = Table + "\npath = '''" + target + "'''\n";
            // The earlier folder waits beside the target, on the same volume, under a name no earlier run used.
            string aside = target + "-" + Path.GetFileName(staging), code = "PACKAGE_INVALID", before = null;
            // Each flag marks a step as started, so the catch undoes only those steps. placed and
            // registered are set before their step, so a half-finished copy or write is still
            // undone.
            bool moved = false, placed = false, registered = false;
            try {
                if (File.ReadAllText(Path.Combine(staging, "VERSION")).Trim() != Version) throw new InvalidDataException();
                // code moves forward after each stage, so a failure reports the stage that was
                // running.
                progress("validated"); code = "REGISTER_FAILED";
                // before is null when no config existed, which tells rollback to delete the file
                // rather than rewrite it.
                before = File.Exists(config) ? File.ReadAllText(config) : null;
                if (Directory.Exists(target)) { Directory.Move(target, aside); moved = true; }
                placed = true; CopyFolder(staging, target);
                registered = true; File.WriteAllText(config, Register(before) + entry);
                progress("registered"); code = "CHECK_FAILED"; progress("checking");
                // Re-reads from disk, so a copy or write that silently lost content still fails
                // the check.
                if (File.ReadAllText(Path.Combine(target, "VERSION")).Trim() != Version || !File.ReadAllText(config).Contains(entry)) throw new InvalidDataException();
            } catch {
                try {
                    // The partial target is deleted before the old folder moves back, because
                    // Directory.Move needs the destination to be absent.
                    if (placed && Directory.Exists(target)) Directory.Delete(target, true);
                    if (moved) Directory.Move(aside, target);
                    if (registered && before != null) File.WriteAllText(config, before); else if (registered && File.Exists(config)) File.Delete(config);
                    return new InstallResult { Code = code, Recovery = "restored" };
                } catch { return new InstallResult { Code = code }; }
            }
            // Gaga Lift is in place by now, so a folder that can't be deleted is left behind rather than reported.
            try { if (moved) Directory.Delete(aside, true); } catch { }
            return new InstallResult { Success = true };
        }

        public void Dispose() { if (Directory.Exists(staging)) Directory.Delete(staging, true); }

        /// <summary>
        /// Keeps every line of the config but those of an earlier Gaga Lift table, which runs up to the next table header.
        /// </summary>
        static string Register(string config) {
            var kept = new List<string>(); bool ours = false;
            foreach (string line in (config ?? "").Split('\n')) {
                // Only a header that exactly matches Table starts dropping lines, and any other
                // header ends it. Lines before the first header are always kept.
                if (line.TrimStart().StartsWith("[")) ours = line.Trim() == Table;
                if (!ours) kept.Add(line);
            }
            string rest = string.Join("\n", kept).TrimEnd();
            // A non-empty result ends with a blank line before the new entry. An empty or missing
            // config yields just the entry.
            return rest.Length > 0 ? rest + "\n\n" : "";
        }

        static void CopyFolder(string from, string to) {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from)) CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
