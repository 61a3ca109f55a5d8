using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using fmloader;
using Un4seen.Bass;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the site stand-in and makes it the proxy of every web request, as http_proxy does for the program.</summary>
public class SiteFixture : IDisposable
{
    private readonly Process site;

    public SiteFixture()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "stubs", "site", "site.py"))) folder = Path.GetDirectoryName(folder);
        var start = new ProcessStartInfo("python3", "\"" + Path.Combine(folder, "stubs", "site", "site.py") + "\" 0");
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        site = Process.Start(start);
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + site.StandardOutput.ReadLine());
    }

    public void Dispose()
    {
        site.Kill();
    }
}

public class MainFormTests : IClassFixture<SiteFixture>
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    // One STA thread holds every form, as the program has one UI thread.
    private static readonly BlockingCollection<Action> uiJobs = new BlockingCollection<Action>();

    static MainFormTests()
    {
        var thread = new Thread(() =>
        {
            foreach (Action job in uiJobs.GetConsumingEnumerable()) job();
        });
        thread.IsBackground = true;
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    // Runs the job on the UI thread against a frmMain that has loaded the site, as Program.Main starts it.
    private static void WithLoadedForm(Action<frmMain, TreeView> job)
    {
        ExceptionDispatchInfo failure = null;
        var done = new ManualResetEvent(false);
        uiJobs.Add(() =>
        {
            try
            {
                using (var form = new frmMain())
                {
                    // Mono raises Load while it creates a visible form's handle, before it records
                    // the form's thread, so the workers' Invoke would run on their own threads;
                    // a handle made before Show records the thread first, as .NET does.
                    form.Handle.ToString();
                    form.Show();
                    var tree = (TreeView)form.Controls["lstTree"];
                    WaitFor(() => Field<int>(form, "counter") == 0 && tree.SelectedNode != null);
                    job(form, tree);
                }
            }
            catch (Exception e)
            {
                failure = ExceptionDispatchInfo.Capture(e);
            }
            done.Set();
        });
        done.WaitOne();
        if (failure != null) failure.Throw();
    }

    private static void WaitFor(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    // Raises a control's KeyDown as frmMain's designer wires it, without the control's own key handling.
    private static void Press(frmMain form, Control control, Keys keys)
    {
        typeof(frmMain).GetMethod(control.Name + "_KeyDown", Private).Invoke(form, new object[] { control, new KeyEventArgs(keys) });
    }

    private static TreeNode Node(TreeView tree, params string[] texts)
    {
        TreeNodeCollection nodes = tree.Nodes;
        TreeNode node = null;
        foreach (string text in texts)
        {
            node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
            nodes = node.Nodes;
        }
        return node;
    }

    private static T Field<T>(frmMain form, string name)
    {
        return (T)typeof(frmMain).GetField(name, Private).GetValue(form);
    }

    // Answers the save dialog with its OK button as soon as it opens, after typing chosenName
    // over offeredName when they are given.
    private static void AcceptSaveDialog(string offeredName = null, string chosenName = null)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                if (!(f is frmMain) && !(f is frmFileDownloader) && f.AcceptButton != null)
                {
                    timer.Dispose();
                    if (offeredName != null) f.Controls.OfType<ComboBox>().Single(c => c.Text == offeredName).Text = chosenName;
                    f.AcceptButton.PerformClick();
                }
        };
        timer.Start();
    }

    private static double Seconds(int stream)
    {
        return Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetPosition(stream));
    }

    [Fact]
    public void LoadFillsTheTreeAndLogsAMissingProgramme()
    {
        File.Delete("error.log");
        WithLoadedForm((form, tree) =>
        {
            var senders = Field<Dictionary<TreeNode, string[]>>(form, "senders");
            var episodes = tree.Nodes.Cast<TreeNode>().SelectMany(p => p.Nodes.Cast<TreeNode>()
                .Select(e => p.Text + "/" + e.Text + " " + senders[e][0])).OrderBy(x => x);
            Assert.Equal(new[]
            {
                "Весёлая азбука/Буква А http://cdn1.deti.fm/vardata/azbuka/a.mp3",
                "Весёлая азбука/Буква Б http://cdn1.deti.fm/vardata/azbuka/b.mp3",
                "Сказки на ночь/Колобок http://cdn1.deti.fm/vardata/skazki/kolobok.mp3",
                "Сказки на ночь/Репка: начало http://cdn2.deti.fm/vardata/skazki/repka.mp3"
            }, episodes);
        });
        Assert.Contains("/program_child/uid/13/kw13/13", File.ReadAllText("error.log"));
    }

    [Fact]
    public void SpaceOnAProgrammeShowsItsDescriptionAndEscapeGoesBack()
    {
        WithLoadedForm((form, tree) =>
        {
            var description = form.Controls["txtDescription"];
            tree.SelectedNode = Node(tree, "Сказки на ночь");
            Press(form, tree, Keys.Space);
            Assert.True(description.Visible && !tree.Visible && description.Focused);
            Assert.Equal("Сказки, которые читают перед сном.", description.Text);
            Press(form, description, Keys.Escape);
            Assert.True(tree.Visible && !description.Visible && tree.Focused);
        });
    }

    [Fact]
    public void SpacePlaysPausesAndResumesAndCtrlKeysSeekAndChangeVolume()
    {
        WithLoadedForm((form, tree) =>
        {
            // With no node selected, a key does nothing.
            tree.SelectedNode = null;
            Press(form, tree, Keys.Space);
            tree.SelectedNode = Node(tree, "Сказки на ночь", "Колобок");
            Press(form, tree, Keys.Space);
            int stream = Field<int>(form, "stream");
            Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(stream));
            Press(form, tree, Keys.Control | Keys.Right);
            Press(form, tree, Keys.Control | Keys.Right);
            Assert.InRange(Seconds(stream), 20, 21);
            Press(form, tree, Keys.Space);
            Assert.NotEqual(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(stream));
            Thread.Sleep(1100);
            Assert.InRange(Seconds(stream), 20, 21);
            Press(form, tree, Keys.Space);
            Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(stream));
            Assert.InRange(Seconds(stream), 20, 21);
            Press(form, tree, Keys.Control | Keys.Left);
            Assert.InRange(Seconds(stream), 10, 11);
            Press(form, tree, Keys.Control | Keys.End);
            Assert.InRange(Seconds(stream), 30, 31);
            Press(form, tree, Keys.Control | Keys.Home);
            Assert.InRange(Seconds(stream), 0, 1);

            float volume = 0;
            Press(form, tree, Keys.Control | Keys.Up);
            Bass.BASS_ChannelGetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, ref volume);
            Assert.Equal(1.01f, volume, 3);
            Press(form, tree, Keys.Control | Keys.Down);
            Press(form, tree, Keys.Control | Keys.Down);
            Bass.BASS_ChannelGetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, ref volume);
            Assert.Equal(0.99f, volume, 3);

            // Another episode gets a new stream, and the first one stops.
            tree.SelectedNode = Node(tree, "Весёлая азбука", "Буква А");
            Press(form, tree, Keys.Space);
            Assert.NotEqual(stream, Field<int>(form, "stream"));
            Assert.NotEqual(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(stream));
        });
    }

    [Fact]
    public void EnterSavesTheEpisodeAndBringsTheMainWindowBack()
    {
        WithLoadedForm((form, tree) =>
        {
            string path = Path.Combine(Application.StartupPath, "fmloader", "Сказки на ночь", "Репка: начало.mp3");
            File.Delete(path);
            tree.SelectedNode = Node(tree, "Сказки на ночь", "Репка: начало");
            Press(form, tree, Keys.Space);
            AcceptSaveDialog();
            Press(form, tree, Keys.Enter);
            Assert.False(form.Visible);
            WaitFor(() => form.Visible);
            Assert.Equal(new WebClient().DownloadData("http://cdn2.deti.fm/vardata/skazki/repka.mp3"), File.ReadAllBytes(path));

            // Space on the saved episode plays it again from a new stream.
            Press(form, tree, Keys.Space);
            Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(Field<int>(form, "stream")));

            // Another name typed in the dialog is where the episode goes.
            string chosen = Path.Combine(Application.StartupPath, "Репка (копия).mp3");
            File.Delete(chosen);
            AcceptSaveDialog("Репка: начало", "Репка (копия)");
            Press(form, tree, Keys.Enter);
            WaitFor(() => form.Visible);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(chosen));
        });
    }

    [Fact]
    public void AFailedDownloadLeavesNoFileAndIsLogged()
    {
        WithLoadedForm((form, tree) =>
        {
            File.Delete("error.log");
            string path = Path.Combine(Application.StartupPath, "fmloader", "Весёлая азбука", "Буква А.mp3");
            File.Delete(path);
            tree.SelectedNode = Node(tree, "Весёлая азбука", "Буква А");
            AcceptSaveDialog();
            form.SaveAs("http://cdn3.deti.fm/vardata/arhiv/1.mp3");
            WaitFor(() => form.Visible);
            Assert.False(File.Exists(path));
        });
        Assert.Contains("Буква А.mp3", File.ReadAllText("error.log"));
    }
}
