/*
 * Builds a single-window installer whose whole UI is rebuilt by Render from a few fields: state,
 * stage, failure, recovery, details, busy and the current InstallerService. Prepare and Install
 * change those fields around background calls to the service and call Render before and after each
 * call. Prepare sets state to loading, then to missing, ready, update or error. Install sets it to
 * progress, then to complete or error. Worker-thread progress reaches the UI only through
 * BeginInvoke. A non-null preview string freezes the form in that state and turns both operations
 * off.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GagaLift {
    internal sealed class InstallerForm : Form {
        /// <summary>
        /// Palette reused by every control that Render builds: window background, main text,
        /// secondary text and the accent used for primary buttons, links and the mark.
        /// </summary>
        readonly Color background = Color.FromArgb(32, 35, 30), ink = Color.FromArgb(238, 242, 232), subdued = Color.FromArgb(178, 187, 170), accent = Color.FromArgb(199, 223, 167);
        readonly InstallerCopy strings;
        InstallerService service;
        bool busy;
        /// <summary>
        /// Render recognises state as one of loading, ready, update, missing, progress, error or
        /// complete. Any other value gets the loading title and copy. failure holds the code shown
        /// in error details and copied text.
        /// </summary>
        string state = "loading", stage, failure = "INSTALL_FAILED", recovery;
        bool details;
        string preview;

        public InstallerForm(string preview) {
            this.preview = preview; strings = new InstallerCopy(CultureInfo.CurrentUICulture.Name);
            Text = strings.Text("window.title"); BackColor = background; ForeColor = ink;
            // Sizes in this form are written for 96 DPI, and Dpi scaling enlarges them on
            // higher-DPI screens.
            Font = new Font("Segoe UI", 10F); AutoScaleDimensions = new SizeF(96, 96);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(640, 476);
            MinimumSize = new Size(620, 505);
            StartPosition = FormStartPosition.CenterScreen; MaximizeBox = false;
            // In preview mode the handler pins stage to checking and recovery to restored, so the
            // progress and error screens show their fullest variants. It never calls Prepare.
            Shown += async (s, e) => {
                if (preview != null) { state = preview; stage = "checking"; recovery = "restored"; Render(); return; } await Prepare();
            };
            // Closing is refused while Prepare or Install is running, so the service is never
            // disposed under a running call.
            FormClosing += (s,e) => { if (busy) e.Cancel = true; };
            FormClosed += (s,e) => { if (service != null) service.Dispose(); };
            Render();
        }
        /// <summary>
        /// Draws the brand mark inside the 35 by 35 panel created in Render. The 32-pixel square
        /// starts at 1, so the 1.7-pixel pen stays inside the panel.
        /// </summary>
        void PaintMark(object sender, PaintEventArgs e) {
            using (var pen = new Pen(accent, 1.7F)) {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.DrawRectangle(pen, 1, 1, 32, 32);
                e.Graphics.DrawLine(pen, 5, 28, 29, 28);
                e.Graphics.DrawLines(pen, new[] { new Point(7, 14), new Point(11, 10), new Point(15, 14) });
                e.Graphics.DrawLine(pen, 11, 10, 11, 25);
                e.Graphics.DrawLines(pen, new[] { new Point(15, 9), new Point(19, 5), new Point(23, 9) });
                e.Graphics.DrawLine(pen, 19, 5, 19, 25);
                e.Graphics.DrawLine(pen, 26, 15, 26, 25);
            }
        }
        /// <summary>
        /// Labels wrap at 550 pixels wide and stack from the top, with 15 pixels of space below
        /// each one.
        /// </summary>
        Label LabelFor(string text, float size, Color color, bool bold) {
            var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(550, 0), ForeColor = color, BackColor = Color.Transparent, Font = new Font("Segoe UI", size, bold ? FontStyle.Bold : FontStyle.Regular), Margin = new Padding(0, 0, 0, 15), Dock = DockStyle.Top };
            // A control never disposes the font it is given, and Render makes new labels each time.
            label.Disposed += delegate { label.Font.Dispose(); }; return label;
        }
        /// <summary>
        /// Primary buttons use the accent fill with dark text, and secondary buttons use a dark
        /// fill with ink text. The caption doubles as the accessible name.
        /// </summary>
        Button ButtonFor(string text, bool primary, EventHandler action) {
            var button = new Button { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(112, 38), Padding = new Padding(12, 4, 12, 4), FlatStyle = FlatStyle.Flat, BackColor = primary ? accent : Color.FromArgb(42, 48, 37), ForeColor = primary ? Color.FromArgb(32, 39, 24) : ink, Margin = new Padding(8, 0, 0, 0), AccessibleName = text };
            button.FlatAppearance.BorderColor = primary ? accent : Color.FromArgb(78, 91, 65); button.Click += action;
            return button;
        }
        /// <summary>
        /// Grows the single-column table by one auto-sized row and places the control in that new
        /// last row, so controls appear in call order.
        /// </summary>
        void AddRow(TableLayoutPanel layout, Control control) {
            layout.RowCount += 1; int row = layout.RowCount - 1;
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize)); layout.Controls.Add(control, 0, row);
        }

        /// <summary>
        /// Every Render throws away the existing controls and builds a new tree: a root table whose
        /// filling top row holds a scrollable content table and whose auto-sized bottom row holds
        /// the footer. Layout is suspended so the rebuild shows as one change.
        /// </summary>
        void Render() {
            SuspendLayout();
            while (Controls.Count > 0) Controls[0].Dispose();
            var root = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(30, 26, 30, 24), ColumnCount = 1, RowCount = 2, BackColor = background };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            var scroll = new Panel { Name = "contentHost", Dock = DockStyle.Fill, AutoScroll = true, Margin = Padding.Empty };
            var content = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1, RowCount = 0, Margin = Padding.Empty };
            content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            var brand = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Top, Margin = new Padding(0, 0, 0, 20) };
            var mark = new Panel { Size = new Size(35, 35), Margin = new Padding(0, 0, 9, 0) }; mark.Paint += PaintMark; brand.Controls.Add(mark);
            var name = LabelFor("Gaga Lift", 13, ink, true); name.Margin = new Padding(0, 6, 0, 0); brand.Controls.Add(name);
            AddRow(content, brand);
            // Text starts as the loading copy with no notice. Each state branch below replaces it,
            // and warning switches the notice to amber colours.
            string title = strings.Text("loading.title"), copy = strings.Text("loading.copy"), note = null; bool warning = false;
            if (state == "ready") { title = strings.Text("ready.title"); copy = strings.Text("ready.copy"); note = strings.Text("ready.note"); }
            else if (state == "update") { title = strings.Text("update.title"); copy = strings.Text("update.copy"); note = strings.Text("update.note"); }
            else if (state == "missing") { title = strings.Text("missing.title"); copy = strings.Text("missing.copy"); note = strings.Text("missing.note"); warning = true; }
            else if (state == "progress") copy = stage == "checking" ? strings.Text("progress.checking") : strings.Text("progress.copy");
            else if (state == "error") { title = strings.Text("error.title"); copy = strings.Text("error.copy"); note = recovery == "restored" ? strings.Text("error.restored") : strings.Text("error.support"); warning = true; }
            else if (state == "complete") { title = strings.Text("complete.title"); copy = strings.Text("complete.copy"); }
            // A NEWER_VERSION failure overrides the generic error copy and the restored or support
            // note, whatever recovery holds.
            if (state == "error" && failure == "NEWER_VERSION") { copy = strings.Text("error.newer"); note = strings.Text("error.unchanged"); }
            if (state == "update" && service != null && service.InstalledVersion == service.Version) { title = strings.Text("reinstall.title"); copy = strings.Text("reinstall.copy"); }
            AddRow(content, LabelFor(title, 20, ink, true)); AddRow(content, LabelFor(copy, 10.5F, subdued, false));
            if (note != null) { var notice = LabelFor(note, 10, warning ? Color.FromArgb(233, 215, 179) : Color.FromArgb(210, 230, 180), false); notice.Padding = new Padding(13); notice.BackColor = warning ? Color.FromArgb(52, 48, 37) : Color.FromArgb(43, 50, 37); AddRow(content, notice); }
            if (state == "ready") AddRow(content, LabelFor(strings.Text("ready.scope"), 10.5F, subdued, false));
            if (state == "update") AddRow(content, LabelFor(strings.Text("update.restart"), 10.5F, subdued, false));
            if (state == "loading" || state == "progress") {
                // The checklist is built from stage. Null shows validating and registering. A
                // value of registered shows validated, registered and the pending check. A value
                // of checking shows all three steps as done.
                if (state == "progress") AddRow(content, LabelFor((stage != null ? strings.Text("stage.validated") : strings.Text("stage.validating")) + "\n\n" + (stage == "registered" || stage == "checking" ? strings.Text("stage.registered") : strings.Text("stage.registering")) + "\n\n" + strings.Text(stage == "checking" ? "stage.checking" : "stage.checkPending"), 10.5F, ink, false));
                AddRow(content, new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Height = 5, Dock = DockStyle.Top, Margin = new Padding(0, 4, 0, 15), AccessibleName = strings.Text("progress.accessible") });
            }
            if (state == "error") {
                // Clicking the link flips details and rebuilds the whole form, which adds or
                // removes the version and failure line.
                var toggle = new LinkLabel { Text = details ? strings.Text("error.hide") : strings.Text("error.details"), AutoSize = true, LinkColor = accent, ActiveLinkColor = ink, Margin = new Padding(0, 0, 0, 10) };
                toggle.LinkClicked += delegate { details = !details; Render(); }; AddRow(content, toggle);
                if (details) AddRow(content, LabelFor("Gaga Lift " + (service == null ? "" : service.Version) + " · " + failure + "\n" + strings.Text("error.privacy"), 9, subdued, false));
            }
            if (state == "complete") {
                AddRow(content, LabelFor(strings.Text("complete.steps"), 10.5F, ink, false));
                // A two-column strip in which the prompt text fills the left cell and a copy
                // button sits in the auto-sized right cell.
                var prompt = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Top, ColumnCount = 2, RowCount = 1, Padding = new Padding(10, 4, 4, 4), Margin = new Padding(0, 0, 0, 12), BackColor = Color.FromArgb(25, 29, 22) };
                prompt.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); prompt.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                var promptText = LabelFor(strings.Text("complete.prompt"), 10.5F, ink, false); promptText.Margin = new Padding(0, 10, 12, 0); prompt.Controls.Add(promptText, 0, 0);
                prompt.Controls.Add(ButtonFor(strings.Text("button.copy"), false, delegate { Copy(strings.Text("complete.prompt")); }), 1, 0); AddRow(content, prompt);
                AddRow(content, LabelFor(strings.Text("complete.pin"), 10.5F, subdued, false));
            }
            // Footer with a flexible left cell and an auto-sized right cell. The paint handler
            // draws a one-pixel divider across its top edge.
            var foot = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Padding = new Padding(0, 17, 0, 0), Margin = Padding.Empty };
            foot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); foot.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            foot.Paint += delegate(object s, PaintEventArgs e) { using (Pen pen = new Pen(Color.FromArgb(63, 70, 56))) e.Graphics.DrawLine(pen, 0, 0, foot.Width, 0); };
            Button primary = null, secondary = null;
            // Install is only wired to buttons in the ready and update states. Prepare reaches
            // those states only after it has created the service, so service is set when Install
            // runs outside preview mode.
            if (state == "ready" || state == "update") { primary = ButtonFor(state == "ready" ? strings.Text("button.install") : service != null && service.InstalledVersion == service.Version ? strings.Text("button.reinstall") : strings.Text("button.update"), true, async delegate { await Install(); }); }
            else if (state == "missing") { primary = ButtonFor(strings.Text("button.check"), true, async delegate { await Prepare(); }); secondary = ButtonFor(strings.Text("button.getCodex"), false, delegate { OpenGuide(); }); }
            else if (state == "error") { primary = ButtonFor(strings.Text("button.retry"), true, async delegate { await Prepare(); }); secondary = ButtonFor(strings.Text("button.copyError"), false, delegate { Copy("Gaga Lift " + (service == null ? "" : service.Version) + " · Windows x64 · " + failure); }); }
            else if (state == "complete") primary = ButtonFor(strings.Text("button.done"), true, delegate { Close(); });
            // Choice of footer hint: progress text while busy or in progress, otherwise the
            // optional hint. Update and ready then override it with their own text. The hint is
            // shown only when no secondary button takes the left cell.
            string helper = busy || state == "progress" ? strings.Text("progress.hint") : strings.Text("hint.optional");
            if (state == "update") helper = string.Format(strings.Text("update.versions"), service == null ? "0.20.34" : service.InstalledVersion, service == null ? "0.20.35" : service.Version);
            if (state == "ready") helper = strings.Text("ready.hint");
            if (secondary != null) { secondary.Margin = Padding.Empty; secondary.Anchor = AnchorStyles.Left; foot.Controls.Add(secondary, 0, 0); }
            else { var hint = LabelFor(helper, 9, subdued, false); hint.MaximumSize = new Size(310, 0); hint.Margin = new Padding(0, 8, 8, 0); foot.Controls.Add(hint, 0, 0); }
            if (primary != null) { primary.Anchor = AnchorStyles.Right; foot.Controls.Add(primary, 1, 0); }
            scroll.Controls.Add(content); root.Controls.Add(scroll, 0, 0); root.Controls.Add(foot, 0, 1);
            // Setting AcceptButton to a null primary means Enter triggers nothing on screens
            // without a primary button.
            Controls.Add(root); AcceptButton = primary; ResumeLayout(true);
        }

        /// <summary>
        /// Both calls run on the thread pool so the window stays responsive. A fresh service is
        /// created on every attempt, and the previous one is disposed first. Preflight returning
        /// false gives missing. A null InstalledVersion gives ready, and any other value gives
        /// update.
        /// </summary>
        async Task Prepare() {
            if (preview != null) return;
            busy = true; state = "loading"; Render();
            try {
                if (service != null) service.Dispose(); service = new InstallerService();
                await Task.Run(service.Prepare);
                bool codexFound = await Task.Run(delegate { return service.Preflight(); });
                state = !codexFound ? "missing" : service.InstalledVersion == null ? "ready" : "update";
            } catch (Exception error) {
                state = "error";
                // Only an InvalidOperationException with the exact message NEWER_VERSION keeps
                // that code. Every other exception is reported as START_FAILED. recovery is
                // cleared so the error note shows the support text.
                failure = error is InvalidOperationException && error.Message == "NEWER_VERSION" ? "NEWER_VERSION" : "START_FAILED";
                recovery = null;
            } finally { busy = false; Render(); }
        }

        async Task Install() {
            if (preview != null) return;
            busy = true; state = "progress"; stage = null; Render();
            // The service reports each stage from the worker thread. BeginInvoke posts the stage
            // change and the re-render to the UI thread without blocking the install.
            InstallResult result = await Task.Run(delegate { return service.Install(delegate(string value) { BeginInvoke(new Action(delegate { stage = value; Render(); })); }); });
            // failure and recovery come straight from the result, so the error screen's code and
            // its restored or support note reflect this attempt.
            state = result.Success ? "complete" : "error"; failure = result.Code; recovery = result.Recovery; busy = false; Render();
        }

        /// <summary>
        /// Clipboard access can throw when another process holds the clipboard. A system beep is
        /// the only feedback for that, and for a failed browser launch below.
        /// </summary>
        void Copy(string value) { try { Clipboard.SetText(value); } catch { System.Media.SystemSounds.Beep.Play(); } }
        void OpenGuide() { try { Process.Start(new ProcessStartInfo("https://developers.openai.com/codex/app") { UseShellExecute = true }); } catch { System.Media.SystemSounds.Beep.Play(); } }
    }
}
