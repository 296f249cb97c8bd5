using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenraNex.Tests
{
    /// <summary>
    /// Plays the user's part: a timer, started before the call, finds the windows the code opens in
    /// Application.OpenForms. Message boxes are noted and closed, file dialogs take their default
    /// name in the current folder, and the given actions run on the options and progress windows.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 1 };
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        public Dialogs()
        {
            _timer.Tick += OnTick;
            _timer.Start();
        }

        public List<string> Messages { get; } = new List<string>();
        public Action<FenraNexForm> OnOptions { get; set; }
        public bool CancelProgress { get; set; }

        /// <summary>Whether the progress window's client area held its whole Cancel button when it was pressed.</summary>
        public bool ProgressCancelShown { get; private set; }

        /// <summary>What went wrong in the options window; it is closed then, or after a minute.</summary>
        public Exception Error { get; set; }

        public void Dispose()
        {
            _timer.Dispose();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
        }

        /// <summary>Clicks an item of the options window's Config... menu.</summary>
        public static void ClickMenu(FenraNexForm form, string name)
        {
            ((ToolStripItem)typeof(FenraNexForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (_clock.Elapsed.TotalSeconds > 60)
            {
                Error = new TimeoutException("a window stayed open");
                Application.OpenForms.OfType<FenraNexForm>().ToList().ForEach(f => f.Close());
            }
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !_seen.Contains(f)).ToList())
            {
                Action act = null;
                if (form is FenraNexForm)
                {
                    Action<FenraNexForm> onOptions = OnOptions;
                    act = () =>
                    {
                        try { onOptions((FenraNexForm)form); }
                        catch (Exception ex) { Error = ex; form.Close(); }
                    };
                }
                else if (form is FenraNexProgressBarForm)
                {
                    if (!CancelProgress) continue;
                    Button cancel = form.Controls.OfType<Button>().Single();
                    ProgressCancelShown = form.ClientRectangle.Contains(cancel.Bounds);
                    cancel.PerformClick();
                }
                else if (form.GetType().Name.Contains("MessageBox") || form is FenraNexAboutForm)
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    Messages.Add(text != null ? (string)text.GetValue(form) : string.Join("|", form.Controls.OfType<Label>().Select(l => l.Text)));
                    act = form.Close;
                }
                else if (form.AcceptButton != null)
                {
                    // A file dialog: its default name, in the current folder, whichever folder it opened in.
                    foreach (ComboBox name in form.Controls.OfType<ComboBox>().Where(c => c.DropDownStyle == ComboBoxStyle.DropDown))
                    {
                        name.Text = Path.Combine(Environment.CurrentDirectory, name.Text);
                    }
                    act = ((Button)form.AcceptButton).PerformClick;
                }
                _seen.Add(form);
                if (act != null)
                {
                    form.BeginInvoke(act);
                }
            }
        }
    }

    /// <summary>
    /// Each test runs in an emptied folder (the dialogs' default) with the form's settings at their defaults.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected TestBase()
        {
            // One folder for all: Mono's file dialogs reopen the last folder they were in.
            Folder = Path.Combine(Path.GetTempPath(), "fenranex-tests");
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            // Mono's file dialogs fall back to the desktop when their last folder is gone.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Type settings = typeof(FenraNexForm).Assembly.GetType("FenraNex.Properties.Settings");
            ((ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null)).Reset();
        }

        protected string Folder { get; }

        protected Dialogs Dialogs { get; } = new Dialogs();

        public void Dispose()
        {
            Dialogs.Dispose();
        }

        protected static UIApplication Sample(params string[] selected)
        {
            UIApplication revit = RevitHost.SampleModel.Open(false);
            Document document = revit.ActiveUIDocument.Document;
            revit.ActiveUIDocument.Selection.SetElementIds(selected.Select(name => Named(document, name).Id).ToList());
            return revit;
        }

        protected static Element Named(Document document, string name)
        {
            return new FilteredElementCollector(document).First(e => e.Name == name);
        }

        /// <summary>
        /// Runs the command as Revit does; onOptions plays the user in the options window.
        /// </summary>
        protected Result RunCommand(UIApplication revit, Action<FenraNexForm> onOptions)
        {
            Dialogs.OnOptions = onOptions;
            string message = string.Empty;
            Result result = new FenraNexCommand().Execute(new ExternalCommandData { Application = revit }, ref message, new ElementSet());
            if (Dialogs.Error != null)
            {
                throw new Exception("In the options window", Dialogs.Error);
            }
            return result;
        }
    }
}
