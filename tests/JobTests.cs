// The jobs of my_rs232, run through Form1 as Program.Main makes it, inside stubs/projector.sh:
// what reaches the projector is read on its side of the serial line, /dev/ttyS91.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace my_rs232.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose wrap every test
    /// with its own directory, projector port and form.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// A minimal configuration with no button lines. Job2 and Job9 show that the first code
        /// after the # line is sent on start and on "On", and the second is sent on "Down" and on
        /// shutdown.
        /// </summary>
        const string Ini = "9600\n8\n/dev/ttyS90\n#\n0D 0A\nAA BB\n";
        /// <summary>
        /// Reaches private and protected instance members, both WinForms internals and Form1's own
        /// fields.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        readonly SerialPort projector = new SerialPort("/dev/ttyS91");
        /// <summary>
        /// A fresh random directory per test. It becomes the current directory, so the relative
        /// 232.ini that Start writes lands here.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Form1 form;

        public JobTests()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            projector.Open();
            // Drops bytes left over from earlier tests, so Received only reports what this test
            // caused.
            projector.DiscardInBuffer();
        }

        public void Dispose()
        {
            // form stays null in tests that never call Start, such as those that launch separate
            // processes.
            form?.Dispose();
            projector.Close();
            // Leaves dir before it is deleted recursively, so the current directory does not point
            // at a removed folder.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(dir, true);
        }

        void Start(string ini, params string[] args)
        {
            // Disposes any earlier form, so a test such as Job2 can call Start several times and
            // only one Form1 is alive.
            form?.Dispose();
            // Written before the form is built, because the codes sent and messages shown during
            // Start already depend on it.
            File.WriteAllText("232.ini", ini);
            form = new Form1(args);
            form.Show();
            // Pumps pending window messages, so handlers queued by Show run before the test
            // continues.
            Application.DoEvents();
        }

        // The codes the projector received since the last call, as "0D 0A".
        string Received(int waitMs = 300)
        {
            // Polls in 50 ms steps for the first byte: waitMs 300 gives at most 6 sleeps, and
            // 20000 gives at most 400.
            for (int t = 0; t < waitMs && projector.BytesToRead == 0; t += 50)
                Thread.Sleep(50);
            // The extra 200 ms lets the rest of a multi-byte code arrive after its first byte.
            Thread.Sleep(200);
            byte[] bytes = new byte[projector.BytesToRead];
            if (bytes.Length > 0)
                projector.Read(bytes, 0, bytes.Length);
            // For {0x0D, 0x0A}, BitConverter gives "0D-0A" and this returns "0D 0A". An empty
            // array gives "", which the tests use to mean that nothing was sent.
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        /// <summary>
        /// Single throws unless the form holds exactly one TextBox.
        /// </summary>
        string Monitor => form.Controls.OfType<TextBox>().Single().Text;

        /// <summary>
        /// Ordered by row and then by column, so indexes follow the on-screen layout.
        /// </summary>
        Button[] Buttons => form.Controls.OfType<Button>().OrderBy(b => b.Top).ThenBy(b => b.Left).ToArray();

        /// <summary>
        /// Searches only the top-level menu items; Single throws on a missing or duplicated text.
        /// </summary>
        void Menu(string text) => form.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();

        /// <summary>
        /// Raises MouseClick through the protected OnMouseClick at (5,5). Button.PerformClick would
        /// raise only Click.
        /// </summary>
        static void Click(Button button) =>
            typeof(Control).GetMethod("OnMouseClick", Hidden).Invoke(button, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });

        // Runs action, closes the message box it shows and returns its text; null when none shows.
        static string MessageOf(Action action)
        {
            string text = null;
            // A Forms timer ticks on this thread. It still fires while action blocks because the
            // modal message box pumps messages.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Finds the message box windows by type name. If several are open, the last one
                // read supplies the text.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    text = (string)box.GetType().GetField("msgbox_text", Hidden).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return text;
        }

        // A program for 232.ini lines 4-7 that leaves NAME.ran behind when it runs.
        string Program(string name)
        {
            string path = Path.Combine(dir, name);
            // $0 is the script's own path, so running the program at dir/name creates
            // dir/name.ran.
            File.WriteAllText(path, "#!/bin/sh\ntouch \"$0.ran\"\n");
            // The script must be executable so the form can start it directly.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        // Double-clicks the tray icon, as a user brings the window back from the tray.
        NotifyIcon FromTray()
        {
            var icon = (NotifyIcon)typeof(Form1).GetField("notifyIcon1", Hidden).GetValue(form);
            // Calls the protected OnMouseDoubleClick with a click count of 2 to raise the icon's
            // MouseDoubleClick event.
            typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", Hidden).Invoke(icon, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
            return icon;
        }

        static bool Ran(string program)
        {
            // Started programs run asynchronously, so this waits up to 5 s in 100 ms steps for the
            // marker file.
            for (int t = 0; t < 5000 && !File.Exists(program + ".ran"); t += 100)
                Thread.Sleep(100);
            return File.Exists(program + ".ran");
        }

        // Starts a copy of the program as the README does: through Mono's binary under the program's
        // name, which is the name that Mono gives every other Mono process.
        Process Launch()
        {
            string mono = Path.Combine(dir, "my_rs232");
            // Copies the resolved binary once into the test directory; each test has its own
            // directory.
            if (!File.Exists(mono))
                Process.Start("sh", "-c 'cp \"$(readlink -f \"$(command -v mono)\")\" " + mono + "'").WaitForExit();
            // The working directory is dir, so the copy reads 232.ini there, or finds none.
            // UseShellExecute false runs the binary directly with the exe path as its argument.
            return Process.Start(new ProcessStartInfo(mono, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "my_rs232.exe")) { WorkingDirectory = dir, UseShellExecute = false });
        }

        // Clicks OK on the message box of another copy, as a user does, until that copy ends.
        static void ClickOk(Process copy)
        {
            // Waits up to 20 rounds of 1 s. Each round uses xdotool to click inside any window
            // titled exactly OK.
            for (int t = 0; t < 20 && !copy.WaitForExit(1000); t++)
                Process.Start("xdotool", "search --name ^OK$ mousemove --window %1 10 10 click 1").WaitForExit();
        }

        [Fact]
        public void Job1_StartBuildsButtonsGoesToTraySendsPowerOnAndStartsPrograms()
        {
            string rh = Program("rh.sh"), player = Program("player.sh");
            // A program path followed by a 0 or 1 line, a "//" line, and a false button line. The
            // assertions show the false line yields no button.
            Start("9600\n8\n/dev/ttyS90\n" + rh + "\n0\n" + player + "\n1\n#\n// comment\n0D 0A\nAA BB\n" +
                  "true%0D 1E%增大\nfalse%0D 1F%减小\ntrue%0D 20%静音\ntrue%0D 21%A\ntrue%0D 22%B\n");

            Assert.Equal("0D 0A", Received());
            Assert.Equal(new[] { "增大", "静音", "A", "B" }, Buttons.Select(b => b.Text));
            var toolTip = (ToolTip)typeof(Form1).GetField("toolTip1", Hidden).GetValue(form);
            Assert.Equal("0D 21", toolTip.GetToolTip(Buttons[2]));
            // Exact pixel positions and sizes; any change to Form1's layout must update these
            // numbers.
            Assert.Equal(new[] { 112, 67 }, new[] { Buttons[1].Left, Buttons[3].Top });
            Assert.Equal(137, form.Height);
            Assert.Equal(107, form.Controls.OfType<TextBox>().Single().Top);
            // The window starts hidden from the taskbar, that is, in the tray.
            Assert.False(form.ShowInTaskbar);
            Assert.True(Ran(rh) && Ran(player));
        }

        [Fact]
        public void Job1_NoIniShowsTheMessageAndExits()
        {
            // No 232.ini is written into dir, so the copy shows its message and must exit with
            // code 0 once OK is clicked.
            Process copy = Launch();
            ClickOk(copy);
            Assert.True(copy.HasExited);
            Assert.Equal(0, copy.ExitCode);
        }

        [Fact]
        public void Job2_OnAndDownSendTheirCodeOnceAndOtherArgumentsAreRefused()
        {
            // With an argument, only that argument's code arrives; the start code is not sent in
            // addition.
            Start(Ini, "Down");
            Assert.Equal("AA BB", Received());
            Start(Ini, "On");
            Assert.Equal("0D 0A", Received());
            Assert.Equal("参数错误", MessageOf(() => Start(Ini, "Up")));
            // A refused argument sends nothing at all.
            Assert.Equal("", Received());
        }

        [Fact]
        public void Job3_EachButtonSendsItsOwnLinesCode()
        {
            Start(Ini + "true%0D 1E%Up\ntrue%0D 1F%Down\ntrue%0D 20%Mute\n");
            // Discards the start code, so the next read holds only the click's code.
            Received();
            Assert.Equal(new[] { "Up", "Down", "Mute" }, Buttons.Select(b => b.Text));
            Click(Buttons[1]);
            Assert.Equal("0D 1F", Received());
            // Each send opens the port, writes, logs and closes it again.
            Assert.Contains("通信端口开启\r\n0D 1F 发送完成\r\n通信端口关闭", Monitor);
        }

        [Fact]
        public void Job4_OddDigitCountWritesNothing()
        {
            // "0D 1" has three hex digits.
            Start(Ini + "true%0D 1%Bad\n");
            Received();
            Click(Buttons[0]);
            Assert.Equal("", Received());
            Assert.Contains("16进制需要是偶数位 控制码错误", Monitor);
        }

        [Fact]
        public void Job4_PortMissingFromGetPortNamesOrNotOpenedIsReportedAndNothingSent()
        {
            Start(Ini.Replace("ttyS90", "ttyS89"));
            Assert.Equal("", Received());
            Assert.Contains("端口设置错误，或者您的计算机就没有COM端口", Monitor);

            // Listed by GetPortNames, but Open fails, as for a port that another program holds.
            File.WriteAllText("/dev/ttyS88", "");
            try
            {
                Start(Ini.Replace("ttyS90", "ttyS88"));
                Assert.Contains("端口设置错误，或者您的计算机就没有COM端口", Monitor);
            }
            finally { File.Delete("/dev/ttyS88"); }
        }

        [Fact]
        public void Job5_MonitorMenuShowsAndHidesTheBox()
        {
            Start(Ini);
            // Restores the window first, so the height is measured in the normal state.
            FromTray();
            int height = form.Height;
            Menu("监控");
            Assert.Equal(height + 160, form.Height);
            Menu("监控");
            Assert.Equal(height, form.Height);
        }

        [Fact]
        public void Job6_MenusStartTheConfiguredPrograms()
        {
            string rh = Program("rh.sh");
            Start("9600\n8\n/dev/ttyS90\n" + rh + "\n#\n0D 0A\n");
            Assert.False(File.Exists(rh + ".ran"));
            Menu("启动融合软件");
            Assert.True(Ran(rh));
            // The configuration has no second program line, and that menu shows no message.
            Assert.Null(MessageOf(() => Menu("启动播放器")));

            Start("9600\n8\n/dev/ttyS90\n" + rh + "\n0\n" + dir + "/missing\n#\n0D 0A\n");
            Assert.Equal("配置文件中指定启动的程序不存在，请检查配置文件", MessageOf(() => Menu("启动播放器")));
        }

        [Fact]
        public void Job7_HelpMenuShowsTheHelp()
        {
            Start(Ini);
            // Only the start of the help text is pinned.
            Assert.StartsWith("感谢家人对我的关爱", MessageOf(() => Menu("帮助")));
        }

        [Fact]
        public void Job8_TrayIconBringsTheWindowBackAndMinimizingHidesItAgain()
        {
            Start(Ini);
            NotifyIcon icon = FromTray();
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            Assert.True(form.ShowInTaskbar && !icon.Visible);
            form.WindowState = FormWindowState.Minimized;
            // The minimize handling runs through the message loop, so messages are pumped for up
            // to 3 s until the icon reappears.
            for (int t = 0; t < 3000 && !icon.Visible; t += 50)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(!form.ShowInTaskbar && icon.Visible);
        }

        [Fact]
        public void Job9_ShutdownMessageSendsPowerOff()
        {
            Start(Ini);
            Received();
            object[] message = { Message.Create(form.Handle, Form1.WM_QUERYENDSESSION, IntPtr.Zero, IntPtr.Zero) };
            // Calls the protected WndProc directly with the end-session query, as the system would
            // send it at shutdown.
            typeof(Form1).GetMethod("WndProc", Hidden).Invoke(form, message);
            Assert.Equal("AA BB", Received());
        }

        [Fact]
        public void Job10_SecondCopyShowsTheMessageAndEnds()
        {
            File.WriteAllText("232.ini", Ini);
            Process first = Launch();
            try
            {
                // 20 s allows for the first copy's start-up before its start code arrives.
                Assert.Equal("0D 0A", Received(20000));
                Process second = Launch();
                ClickOk(second);
                Assert.True(second.HasExited);
                Assert.Equal("", Received());
                // The first copy keeps running in the tray, so the finally block kills it.
                Assert.False(first.HasExited);
            }
            finally { first.Kill(); }
        }
    }
}
