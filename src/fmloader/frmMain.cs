/*
 * Builds the programme and episode tree from the station's pages and drives playback and saving
 * from keyboard events. On load the programme list is fetched and parsed on the UI thread, then
 * one BackgroundWorker per programme fetches that programme's page. Each worker hands all its work
 * back to the UI thread, where it adds a programme node with its episode children and records each
 * node's link and description in senders. The counter fields track how many programmes remain and
 * when the next progress sound is due. The key handlers then read senders to play a node's MP3
 * through a single BASS stream, show a description, or pass the link to the downloader form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Un4seen.Bass;

namespace fmloader
{
    public partial class frmMain : Form
    {
        private SoundPlayer pl = new SoundPlayer();
        private string url = "http://www.deti.fm";
        private string mainURL = "/programs";
        /// <summary>
        /// Maps each tree node to two strings: for a programme node its title and the description,
        /// for an episode node its MP3 URL and the description; the key handlers index it with the
        /// selected node.
        /// </summary>
        private Dictionary<TreeNode, string[]> senders = new Dictionary<TreeNode, string[]>();
        /// <summary>
        /// Group 1 is a programme's relative page path and group 2 its title; tree_ausfuellen reads
        /// the groups in this order.
        /// </summary>
        string pattern = "<a\\shref=\"(/program_child/uid/\\d+/kw\\d+/\\d+)\"\\sclass=\"latest__link\">(.*?)</a>";
        /// <summary>
        /// Group 1 is an absolute MP3 URL and group 2 the episode title, in the same order as
        /// pattern so tree_ausfuellen can read both.
        /// </summary>
        string pattern2 = "src=\"(http://cdn\\d+\\.deti\\.fm/vardata/.*?\\.mp3).*?class=\"podcasts__track-name-paragraph\">(.*?)</";

        /// <summary>
        /// Handle of the one BASS stream in use; it stays 0 until the first episode plays and is
        /// replaced whenever a different episode starts.
        /// </summary>
        private int stream = 0;
        private TreeNode tn = null;
        /// <summary>
        /// Progress state set in frmMain_Load and advanced in bgw_DoWork: counter is the number of
        /// programmes not yet handled, count the number handled, wav the count at which the next
        /// sound plays, num the step between sounds, and proz the factor that turns wav/num into a
        /// percentage.
        /// </summary>
        private int counter = 0;
        private int count = 0;
        /// <summary>
        /// Playback position in whole seconds, saved on pause and used to resume.
        /// </summary>
        private int pos = 0;
        private double wav = 0;
        private int proz = 0;
        private double num = 0;

        /// <summary>
        /// Text of the node whose stream is loaded; Space compares it with the selected node to
        /// choose between pause/resume and loading a new stream.
        /// </summary>
        private string link = "";

        public frmMain()
        {
            InitializeComponent();
            lstTree.Sort();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            Text = Application.ProductName + ' ' + Application.ProductVersion;
            // Device -1 is BASS's default output device, and initialisation has to come before the
            // StreamCreateURL calls in lstTree_KeyDown.
            Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, new IntPtr());
            // If the download fails or pattern does not match, quelle returns an empty page, m
            // stays empty and no workers start.
            SortedDictionary<string, string[]> m = tree_ausfuellen(pattern, quelle(pattern, mainURL), "Детское радио");
            counter = m.Count;
            // Spaces the progress sounds so about ten play during the load. With 25 programmes
            // wav=2.5 and proz=1, then wav=num=3, so a sound plays after every third programme
            // (10, 20, ...). With 5 programmes wav=0.5 and proz=2, then wav=num=1, so each
            // programme adds 20 percent.
            wav = Math.Round((double)m.Count / 10, 1);
            proz = wav < 1 ? (int)(1 / wav) : 1;
            wav = wav < 1 ? 1 : Math.Ceiling(wav);
            num = wav;
            // A local player, so the field pl used by the workers is left alone; PlaySync blocks
            // until the sound ends.
            var pl = new SoundPlayer();
            pl.Stream = Properties.Resources.ResourceManager.GetStream("bearbeiten");
            pl.PlaySync();
            foreach (var sd in m)
            {
                var bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
                // Each worker receives {programme title, relative page path}.
                bgw.RunWorkerAsync(new string[] { sd.Key, sd.Value[0] });
            }
        }

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs through Invoke, so the downloads, the tree, senders and the
            // counters are all handled on the UI thread, one worker at a time.
            this.Invoke(new MethodInvoker(() =>
            {
                string[] arg = (string[])e.Argument;
                string q = quelle(pattern2, arg[1]);
                counter--;
                pl = new SoundPlayer();
                // This parses as (counter > 1 && percent < 100) ? wav == ++count : false, so count
                // advances only while the test holds. With num 3, count reaches 3, wav/num*proz*10
                // = 10 picks resource "10", and wav becomes 6 for the next sound at 20.
                if (counter > 1 && wav / num * proz * 10 < 100 ? wav == ++count : false)
                {
                    pl.Stream = Properties.Resources.ResourceManager.GetStream((wav / num * proz * 10).ToString());
                    pl.PlaySync();
                    wav += num;
                }
                else if (counter == 0)
                {
                    // After the last programme, the tree gets focus and its first node is
                    // selected, and the "100" sound plays. This runs before the empty-page check,
                    // so it also happens when the last page returned nothing.
                    lstTree.Focus();
                    if (lstTree.Nodes.Count != 0) lstTree.SelectedNode = lstTree.Nodes[0];
                    pl.Stream = Properties.Resources.ResourceManager.GetStream("100");
                    pl.PlaySync();
                }
                // A programme whose page failed or held no episodes gets no node.
                if (q.Trim().Length == 0) return;
                SortedDictionary<string, string[]> m = tree_ausfuellen(pattern2, q, arg[0]);
                // Episode children are added in the SortedDictionary's key order.
                tn = lstTree.Nodes.Add(arg[0]);
                foreach (var x in m)
                {
                    // The programme node's entry is written only once, from its first episode, and
                    // keeps the programme title plus the shared description.
                    if (!senders.ContainsKey(tn))
                        senders.Add(tn, new string[] { arg[0], x.Value[1] });
                    senders.Add(tn.Nodes.Add(x.Key), new string[] { x.Value[0], x.Value[1] });
                }
            }));
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Downloads url+path as UTF-8 and returns the page. It returns an empty string when the
        /// download fails or the page lacks pattern. Failures are appended to error.log and
        /// signalled by the err sound.
        /// </summary>
        private string quelle(string pattern, string path)
        {
            WebClient w = new WebClient();
            w.Encoding = System.Text.Encoding.UTF8;
            string quelle = "";
            try
            {
                quelle = w.DownloadString(url + path);
            }
            catch (Exception e)
            {
                StreamWriter sw = new StreamWriter("error.log", true);
                sw.WriteLine("Дата: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                sw.WriteLine("Ошибка:");
                sw.WriteLine(e.Message);
                sw.WriteLine("Путь:");
                sw.WriteLine(path);
                sw.Close();
                pl.Stream = Properties.Resources.ResourceManager.GetStream("err");
                pl.PlaySync();
            }
            if (!Regex.IsMatch(quelle, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline)) quelle = "";
            return quelle;
        }

        /// <summary>
        /// Turns a page into a map, sorted by title, from display title to {link, description}. The
        /// description is taken from the page's programs-archive__description block with its tags
        /// removed, and every entry shares it.
        /// </summary>
        private SortedDictionary<string, string[]> tree_ausfuellen(string pattern, string source, string _name)
        {
            SortedDictionary<string, string[]> m = new SortedDictionary<string, string[]>();
            MatchCollection mc = Regex.Matches(source, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var mm = Regex.Match(source, "(?<=programs-archive__description\">).*?(?=</)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var d = Regex.Replace(mm.Value, "<.*?>", "").Trim();
            int nr = 1;
            foreach (Match f in mc)
            {
                // Removes guillemets, <em> and stray angle brackets from titles; a title left
                // empty falls back to _name.
                var x = Regex.Replace(f.Groups[2].Value.Trim(), "(«|»|<em>|<|>)", "").Trim();
                var l = f.Groups[1].Value.Trim();
                if (x.Trim().Length == 0) x = _name;
                try
                {
                    // A repeated title gets a numbered suffix: the first repeat uses nr 2, so
                    // "Title" becomes "Title_0002", and the next becomes "Title_0003". An
                    // exception thrown by Add goes to the catch, which logs it and moves on to the
                    // next match. An entry whose link and description are already in the map is
                    // skipped.
                    if (m.ContainsKey(x) && !m.Values.Any(v => v.SequenceEqual(new string[] { l, d })))
                    {
                        m.Add(string.Format("{0}_0{1}", x, IntToString(++nr)), new string[] { l, d });
                    }
                    else if (!m.ContainsKey(x) && !m.Values.Any(v => v.SequenceEqual(new string[] { l, d })))
                        m.Add(x, new string[] { l, d });
                }
                catch (Exception e)
                {
                    StreamWriter sw = new StreamWriter("error.log", true);
                    sw.WriteLine("Дата: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                    sw.WriteLine("Ошибка:");
                    sw.WriteLine(e.Message);
                    sw.WriteLine("Назнвание:");
                    sw.WriteLine(x);
                    sw.WriteLine("Ссылка:");
                    sw.WriteLine(l);
                    sw.Close();
                    pl.Stream = Properties.Resources.ResourceManager.GetStream("err");
                    pl.PlaySync();
                }
            }
            return m;
        }

        private void tree_ausfuellen()
        {
            Dictionary<TreeNode, string[]> trees = new Dictionary<TreeNode, string[]>();
            string pattern = senders.ElementAt(0).Value.Length <= 2 ? "<h2.*?href=\"(.*?/program_.*?)\">(.*?)</.*?</h2>" : "(?<=data-description=\")(.*?)\".*src=\"(.*?mp3)";
            WebClient w = new WebClient ();
            w.Encoding = System.Text.Encoding.UTF8;
            foreach (var v in senders)
            {
                TreeNode tn = v.Key;
                string g = v.Value[v.Value.Length - 1];
                var quelle = w.DownloadString(url + g);
                MatchCollection mc = Regex.Matches(quelle, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                string[] vals = new string[v.Value.Length];
                for (int i = 0; i < v.Value.Length; i++) vals[i] = v.Value[i]; // если предыдущие значения пригодятся
                foreach (Match m in mc)
                {
                    var x = senders.ElementAt(0).Value.Length == 1 ? m.Groups[2].Value.Trim() : m.Groups[1].Value.Trim();
                    var l = senders.ElementAt(0).Value.Length == 1 ? m.Groups[1].Value.Trim() : m.Groups[2].Value.Trim();
                    StreamWriter sw = new StreamWriter(@"dtfm\test.txt", true); 
                    sw.WriteLine(pattern);
                    sw.WriteLine(l);
                    sw.WriteLine(x);
                    sw.Close();
                    vals[vals.Length - 1] = l;
                    trees.Add(tn.Nodes.Add(x), vals);
                }
            }
            senders = trees;
        }

        /// <summary>
        /// Every key acts on lstTree.SelectedNode. Space shows a programme's description or toggles
        /// an episode's playback. Ctrl+Left/Right seek, Ctrl+Up/Down change the volume,
        /// Ctrl+Home/End jump to the start or near the end, and Enter saves an episode.
        /// No key acts while no node is selected.
        /// </summary>
        private void lstTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (lstTree.SelectedNode == null) return;
            // Space on a programme node swaps the tree for the description box and gives it focus,
            // taking the text from its first episode's entry.
            if (e.KeyCode == Keys.Space && lstTree.SelectedNode.Nodes.Count > 0)
            {
                e.SuppressKeyPress = true;
                txtDescription.Clear();
                txtDescription.Text = senders[lstTree.SelectedNode.FirstNode][1];
                txtDescription.AccessibleName = txtDescription.Text;
                txtDescription.SelectionStart = 0;
                txtDescription.Visible = true;
                lstTree.Visible = false;
                txtDescription.Focus();
            }
            else if (e.KeyCode == Keys.Space && lstTree.SelectedNode.Nodes.Count == 0)
            {
                e.SuppressKeyPress = true;
                BASSActive active = Bass.BASS_ChannelIsActive(stream);
                // If the same episode is playing, the position is saved in seconds and the stream
                // stopped, which works as a pause.
                if (active == BASSActive.BASS_ACTIVE_PLAYING && link == lstTree.SelectedNode.Text)
                {
                    pos = (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetPosition(stream));
                    Bass.BASS_ChannelStop(stream);
                }
                else
                {
                    // Stopping first means no stream is left playing when a different episode
                    // starts. BASS_ChannelPlay with restart false then resumes from the current
                    // position.
                    Bass.BASS_ChannelStop(stream);
                    if (link == lstTree.SelectedNode.Text)
                    {
                        int posinsec = (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetPosition(stream));
                        // If playback had run to the end, pos goes back to 0 so that Space
                        // restarts the episode.
                        pos = posinsec == (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream)) ? 0 : pos;
                        Bass.BASS_ChannelSetPosition(stream, (double)pos);
                    }
                    else
                    {
                        pos = 0;
                        Bass.BASS_StreamFree(stream);
                        link = lstTree.SelectedNode.Text;
                        // Streams the MP3 URL stored for the episode node. The previous stream is
                        // freed first, so only one handle is open.
                        stream = Bass.BASS_StreamCreateURL(senders[lstTree.SelectedNode][0], 0, BASSFlag.BASS_DEFAULT, null, new IntPtr ());
                    }
                    Bass.BASS_ChannelPlay(stream, false);
                }
            }
            else if (e.Control && e.KeyCode == Keys.Left)
            {
                e.SuppressKeyPress = true;
                position(-1);
            }
            else if (e.Control && e.KeyCode == Keys.Right)
            {
                e.SuppressKeyPress = true;
                position(1);
            }
            else if (e.KeyCode == Keys.Return && lstTree.SelectedNode.Parent != null)
            {
                e.SuppressKeyPress = true;
                // Playback is stopped and its stream freed before the save begins, and link is
                // cleared so that Space loads the episode again instead of resuming the freed stream.
                Bass.BASS_ChannelStop(stream);
                Bass.BASS_StreamFree(stream);
                link = "";
                SaveAs(senders[lstTree.SelectedNode][0]);
            }
            else if (e.Control && e.KeyCode == Keys.Up)
                volume(1);
            else if (e.Control && e.KeyCode == Keys.Down)
                volume(0);
            else if (e.Control && e.KeyCode == Keys.Home && lstTree.SelectedNode.Nodes.Count == 0)
            {
                pos = 0;
                Bass.BASS_ChannelSetPosition(stream, 0);
            }
            else if (e.Control && e.KeyCode == Keys.End && lstTree.SelectedNode.Nodes.Count == 0)
            {
                // Seeks to 10 seconds before the stream's length.
                pos = (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream)) - 10;
                Bass.BASS_ChannelSetPosition(stream, (double)pos);
            }
        }

        private void txtDescription_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape or Alt+F4 leaves the description view, shows the tree again and gives it
            // focus.
            if (e.KeyCode == Keys.Escape || (e.Alt && e.KeyCode == Keys.F4))
            {
                e.SuppressKeyPress = true;
                txtDescription.Clear();
                txtDescription.Visible = false;
                lstTree.Visible = true;
                lstTree.Focus();
            }
        }

        /// <summary>
        /// Opens a save dialog named after the episode, then hides this form and shows
        /// frmFileDownloader for lnk. This form reappears when the downloader closes.
        /// </summary>
        public void SaveAs (string lnk)
        {
            string n = lstTree.SelectedNode.Text;
            char[] io = Path.GetInvalidFileNameChars();
            // Each invalid file-name character becomes a space, so "Part 1: Start" becomes "Part 1
            // Start".
            foreach (char c in io) n = n.Replace(c, ' ').Trim();
            string programme = lstTree.SelectedNode.Parent.Text;
            foreach (char c in io) programme = programme.Replace(c, ' ').Trim();
            saveFile.InitialDirectory = string.Format("{0}\\", Application.StartupPath);
            saveFile.FileName = n;
            // Built from the startup folder, the parent programme's title cleaned the same way and
            // the cleaned name: <startup>\fmloader\<programme>\<episode>.mp3.
            var savePath = string.Format("{0}fmloader\\{1}\\{2}.mp3", saveFile.InitialDirectory, programme, n);
            saveFile.DefaultExt = "*.mp3";
            saveFile.SupportMultiDottedExtensions = true;
            saveFile.AddExtension = true;
            saveFile.Filter = "mp3|*.mp3";
            saveFile.FilterIndex = 0;
            if (DialogResult.OK == saveFile.ShowDialog(this))
            {
                // Keeping the offered folder and name saves to savePath; any other choice is used
                // as it is.
                if (Path.GetDirectoryName(saveFile.FileName) != Application.StartupPath || Path.GetFileNameWithoutExtension(saveFile.FileName) != n) savePath = saveFile.FileName;
                // Catches only failures while creating or showing the downloader. They are logged
                // to error.log and signalled by a sound and a message, and this form is shown
                // again.
                try
                {
                this.Hide();
                frmFileDownloader f = new frmFileDownloader(lnk, savePath);
                f.FormClosing += new FormClosingEventHandler(Filedownloader_Closing);
                f.Show(this);
                }
                catch (Exception e)
                {
                    StreamWriter sw = new StreamWriter("error.log", true);
                    sw.WriteLine("Дата: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                    sw.WriteLine("Ошибка:");
                    sw.WriteLine(e.Message);
                    sw.WriteLine("Название:");
                    sw.WriteLine(saveFile.FileName);
                    sw.WriteLine("Сылка:");
                    sw.WriteLine(lnk);
                    sw.Close();
                    pl.Stream = Properties.Resources.ResourceManager.GetStream("err");
                    pl.PlaySync();
                    MessageBox.Show("Внимание! Скачивание невозможно. Сведения об ошибке занесены в файл 'error.log'.");
                    this.Show();
                }
            }
        }

        /// <summary>
        /// Restores the form that SaveAs hid.
        /// </summary>
        private void Filedownloader_Closing(object sender, FormClosingEventArgs e)
        {
            Show();
        }

        /// <summary>
        /// Reads the stream's volume and shifts it by 0.01: v 0 lowers it and any other value
        /// raises it. Nothing changes if the attribute cannot be read.
        /// </summary>
        private void volume(int v)
        {
            float volume = 0;
            if (Bass.BASS_ChannelGetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, ref volume))
            {
                if (v == 0)
                    volume -= 0.01f;
                else
                    volume += 0.01f;
                Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, volume);
            }
        }

        /// <summary>
        /// Seeks 10 seconds back for -1 and forward for any other value, starting from the current
        /// position cut to whole seconds.
        /// </summary>
        private void position(int p)
        {
            var posinsec = (int)Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetPosition(stream));
            if (p == -1)
                posinsec -= 10;
            else
                posinsec += 10;
            Bass.BASS_ChannelSetPosition(stream, (double)posinsec);
        }

        /// <summary>
        /// Left-pads to three digits: 7 gives "007", 42 gives "042", and 123 stays "123".
        /// </summary>
        private string IntToString(int num)
        {
            string n = "";
            if (num < 10)
                n = "00" + num.ToString();
            else if (num < 100)
                n = "0" + num.ToString();
            else
                n = num.ToString();

            return n;
        }
    }
}
