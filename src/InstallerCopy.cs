/*
 * Holds every user-facing English string of the setup window in one static table keyed by dotted
 * names, and hands them out through Text. Keys are grouped by a prefix naming the screen or part
 * they belong to (loading, ready, update, reinstall, missing, progress, stage, error, complete),
 * plus button and hint entries. The table is built once, when the type is first used, and every
 * instance shares it.
 */
using System.Collections.Generic;

namespace GagaLift {
    /// <summary>
    /// Instances hold no state of their own: the culture passed to the constructor is not stored,
    /// so any two instances return identical text for the same key.
    /// </summary>
    internal sealed class InstallerCopy {
        /// <summary>
        /// Built with a collection initializer, which calls Add for each pair, so a repeated key
        /// would throw an ArgumentException while the type initializes and leave the class
        /// unusable. update.versions holds the composite-format placeholders {0} and {1}, labelled
        /// as the installed and the new version. complete.steps holds a literal newline that splits
        /// it into two numbered lines. Stage entries ending in … mark work under way, and those
        /// starting with ✓ mark work done.
        /// </summary>
        static readonly Dictionary<string, string> english = new Dictionary<string, string> {
            { "window.title", "Gaga Lift Setup" },
            { "loading.title", "Checking this PC" }, { "loading.copy", "Looking for Codex and any earlier version of Gaga Lift. This takes a moment." },
            { "ready.title", "Install Gaga Lift" }, { "ready.copy", "Gaga Lift is not installed on this PC yet." },
            { "ready.note", "Codex was found. Gaga Lift will be added to it." }, { "ready.scope", "Only this Windows account and its Codex home folder are changed." },
            { "ready.hint", "Installing takes less than a minute." },
            { "update.title", "Update Gaga Lift" }, { "update.copy", "An older version of Gaga Lift is installed on this PC." },
            { "update.note", "Only Gaga Lift's own folder is replaced; your Codex settings stay." }, { "update.restart", "Restart Codex afterwards so that it loads this version." },
            { "update.versions", "Installed {0} · New {1}" },
            { "reinstall.title", "Reinstall Gaga Lift" }, { "reinstall.copy", "This version of Gaga Lift is already installed. Reinstalling puts it back in place." },
            { "missing.title", "Codex is not found" }, { "missing.copy", "Gaga Lift works inside Codex, and Codex is not on this PC." },
            { "missing.note", "Install the Codex app and open it once, then check again." },
            { "progress.copy", "Adding Gaga Lift to Codex. This takes a moment." }, { "progress.checking", "Making sure everything is in place." },
            { "progress.accessible", "Installation progress" }, { "progress.hint", "This window can't be closed until the install finishes." },
            { "stage.validating", "Validating the package…" }, { "stage.validated", "✓ Package validated" },
            { "stage.registering", "Registering with Codex" }, { "stage.registered", "✓ Registered with Codex" },
            { "stage.checkPending", "Final check" }, { "stage.checking", "Running the final check…" },
            { "error.title", "Gaga Lift could not be installed" }, { "error.copy", "Something went wrong while setting up Gaga Lift." },
            { "error.restored", "Nothing was left half done: this PC was put back as it was before." },
            { "error.support", "The earlier state could not be put back. Copy the error and send it to support." },
            { "error.newer", "A newer version of Gaga Lift is already installed on this PC." }, { "error.unchanged", "Nothing was changed." },
            { "error.details", "Show details" }, { "error.hide", "Hide details" }, { "error.privacy", "These details hold no personal data." },
            { "complete.title", "Gaga Lift is installed" }, { "complete.copy", "Gaga Lift has been added to Codex." },
            { "complete.steps", "1. Restart Codex.\n2. Paste this prompt into a new chat:" }, { "complete.prompt", "Use Gaga Lift to help me with this task." },
            { "complete.pin", "Pinning Gaga Lift in Codex is optional." }, { "hint.optional", "You can close this window now." },
            { "button.install", "Install" }, { "button.update", "Update" }, { "button.reinstall", "Reinstall" }, { "button.check", "Check again" },
            { "button.getCodex", "Get Codex" }, { "button.retry", "Try again" }, { "button.copyError", "Copy error" }, { "button.copy", "Copy" }, { "button.done", "Done" },
        };

        /// <summary>
        /// English is the only language that ships, so every culture gets it.
        /// </summary>
        public InstallerCopy(string culture) { }
        /// <summary>
        /// Uses the dictionary indexer, so a key absent from the table throws KeyNotFoundException
        /// rather than returning null or the key itself. The text comes back unformatted,
        /// placeholders included.
        /// </summary>
        public string Text(string key) { return english[key]; }
    }
}
