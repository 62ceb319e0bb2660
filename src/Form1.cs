/*
 * Drives a projector over a serial port from a line-based settings file. lokal_seting reads
 * 232.ini into System_set (port and startup-program settings) and into Rs232_str and tooltip_str
 * (hex command codes and button labels). setbut then turns every labeled command into a button,
 * and the window height and log box position follow the button count. Every send goes through
 * SendData, whether it comes from a button, a startup argument, the Shown event or the session-end
 * message. SendData opens the port with the configured baud rate, data bits and name, writes the
 * decoded bytes, logs them and closes the port again. Command slot 0 serves as the power-on code
 * and slot 1 as the power-off code.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics; //调用Process类必须包含的命名空间

namespace my_rs232
{
    /// <summary>
    ///投影机的串口控制工具....
    ///增加如下功能：
    ///1、配置文件增加组合成有系统帮助信息的功能。该功能，针对一些复杂的控制命令，可以生成直观的按钮。
    ///命令格式例子：其中开机、关机、增大、减小的命令变成了按钮的名称：true%0D 1E %[增大 数据位说明: 1 使能 ， 0 失能 , 具体串口控制命令大家参考串口通讯协议...
    ///2、增加了投影机电脑自动开机、关机功能。
    /// 调用软件完成快捷方式；在启动菜单中增加快捷方式，实现电脑自动控制投影机开关机功能、
    ///工具监控Windows程序关闭消息（WM_QUERYENDSESSION），实现电脑关机等，自动关闭投影机电源
    ///
    /// </summary>
    /// 
    public class Form1 : Form
    {
        public enum LogMsgType { Incoming, Outgoing, Normal, Warning, Error };

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Filled in file order from the settings lines: 0 baud rate, 1 data bits, 2 port name, 3
        /// and 5 program paths, 4 and 6 their launch delays in seconds.
        /// </summary>
        public string[] System_set = new string[10]; //申明配置文件的系统配置数组/////连接方式，///RH启动的位置
        /// <summary>
        /// Hex command code per slot; slot 0 is sent as power-on and slot 1 as power-off by
        /// Form1_Load, Form1_Shown and WndProc.
        /// </summary>
        public string[] Rs232_str = new string[100]; //控制十六进制数据位置，串口控制停车符
        /// <summary>
        /// Set only for slots that came from a true-flagged line; a null slot gets no button.
        /// </summary>
        public string[] tooltip_str = new string[100];//生成按钮的显示信息
        /// <summary>
        /// Toggled by the 监控 menu item, which grows the window by 160 pixels while it is true.
        /// </summary>
        public bool OnWatch = false;//是否显示监视窗口
        public const int WM_QUERYENDSESSION = 0x0011;//监控电脑关机消息
        /// <summary>
        /// One Process object is reused for every program launched by out_program.
        /// </summary>
        System.Diagnostics.Process pro = new System.Diagnostics.Process();//用于启动配置文件中指定的程序

        private System.Windows.Forms.TextBox rtfTerminal;
        private System.IO.Ports.SerialPort comport;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 监控ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 帮助ToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ToolStripMenuItem 播放视频ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        public string inifilename;//配置文件路径
        /// <summary>
        /// Counted in lokal_seting and read by setHeight and setrfttop to size the window.
        /// </summary>
        public int but_con;//生成按钮的数量
        private string[] myarges;//启动参数

        #region Form designer code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.rtfTerminal = new System.Windows.Forms.TextBox();
            this.comport = new System.IO.Ports.SerialPort(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.监控ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.播放视频ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.帮助ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtfTerminal
            // 
            this.rtfTerminal.Location = new System.Drawing.Point(12, 224);
            this.rtfTerminal.Multiline = true;
            this.rtfTerminal.Name = "rtfTerminal";
            this.rtfTerminal.Size = new System.Drawing.Size(300, 150);
            this.rtfTerminal.TabIndex = 4;
            // 
            // toolTip1
            // 
            this.toolTip1.Tag = "发送信号功能";
            this.toolTip1.ToolTipTitle = "发送十六位串号";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.监控ToolStripMenuItem,
            this.toolStripMenuItem1,
            this.播放视频ToolStripMenuItem,
            this.帮助ToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(324, 25);
            this.menuStrip1.TabIndex = 13;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // 监控ToolStripMenuItem
            // 
            this.监控ToolStripMenuItem.Name = "监控ToolStripMenuItem";
            this.监控ToolStripMenuItem.Size = new System.Drawing.Size(44, 21);
            this.监控ToolStripMenuItem.Text = "监控";
            this.监控ToolStripMenuItem.Click += new System.EventHandler(this.监控ToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(92, 21);
            this.toolStripMenuItem1.Text = "启动融合软件";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // 播放视频ToolStripMenuItem
            // 
            this.播放视频ToolStripMenuItem.Name = "播放视频ToolStripMenuItem";
            this.播放视频ToolStripMenuItem.Size = new System.Drawing.Size(80, 21);
            this.播放视频ToolStripMenuItem.Text = "启动播放器";
            this.播放视频ToolStripMenuItem.Click += new System.EventHandler(this.播放视频ToolStripMenuItem_Click);
            // 
            // 帮助ToolStripMenuItem
            // 
            this.帮助ToolStripMenuItem.Name = "帮助ToolStripMenuItem";
            this.帮助ToolStripMenuItem.Size = new System.Drawing.Size(44, 21);
            this.帮助ToolStripMenuItem.Text = "帮助";
            this.帮助ToolStripMenuItem.Click += new System.EventHandler(this.帮助ToolStripMenuItem_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "QQ12345678";
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 391);
            this.Controls.Add(this.rtfTerminal);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "投影机串口控制工具  加强版";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        ///继承的设计师视图初始化方法
        /// </summary>
        /// 
        public Form1(string[] arges)
        {
            // A relative path, so the file is looked up in the current working directory.
            inifilename = ".//232.ini";
            but_con = 0;
            myarges = arges;
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Must run before any send so that Rs232_str is filled.
            RS232_reset();
            // Only the first argument counts: "Down" sends slot 1 (power-off), "On" sends slot 0
            // (power-on), and any other value shows an error.
            if (myarges.Length != 0)
            {
                if (myarges[0] == "Down")
                {
                    SendData(Rs232_str[1]);
                }
                if (myarges[0] == "On")
                {
                    SendData(Rs232_str[0]);
                }
                if (myarges[0] != "Down" && myarges[0] != "On")
                {
                    MessageBox.Show("参数错误");
                }
            }

        }
        private void RS232_reset()
        {
            // The order matters: setbut needs tooltip_str, and setHeight and setrfttop need
            // but_con, all of which lokal_seting fills.
            lokal_seting();//配置串口通讯参数和控制代码
            setbut();//根据配置规则生成按钮
            setHeight();//设定隐藏或者显示监控框高度
            setrfttop();//设定监控框位置
        }

        #region 读取配置文件232.ini
        /// <summary>
        ///读取串口和控制码配置文件
        /// </summary>
        /// <returns>返回配置文档的数据</returns>
        private ArrayList Read_txt()
        {

            ArrayList txtstrs = new ArrayList();
            // Without the file the process exits at once, so no settings are ever half-loaded.
            if (!File.Exists(inifilename))
            {
                MessageBox.Show("请检查配置文件是否存在！");
                Environment.Exit(0);
            }
            StreamReader sr = new StreamReader(inifilename, System.Text.Encoding.Default);
            string oneline = "";
            while (oneline != null)
            {
                oneline = sr.ReadLine();
                // Only truly empty lines are dropped; a line holding just spaces is kept.
                if (oneline != null && !oneline.Equals(""))
                {
                    txtstrs.Add(oneline);
                }
            }
            sr.Close();
            return txtstrs;
        }

        private void lokal_seting()
        {
            // Lines start out as settings; every line beginning with '#' switches to command mode
            // and resets j, so commands are numbered from slot 0 and a later '#' makes later
            // commands overwrite earlier slots.
            bool sys_set_bol = true;
            int j = 0;
            ArrayList txtstrslist = Read_txt();
            foreach (string oneline in txtstrslist)
            {
                // Lines starting with "//" are comments and skipped; a port such as /dev/ttyS0 is
                // kept. Lines are never empty here because Read_txt drops blank lines, so
                // oneline[0] cannot go out of range.
                if (!oneline.StartsWith("//"))
                {
                    if (oneline[0] == '#')
                    {
                        sys_set_bol = false;
                        j = 0;
                    }

                    if (sys_set_bol)
                    {
                        if (oneline != null)
                        {
                            System_set[j] = oneline;
                            j++;
                        }

                    }
                    else
                    {
                        if (oneline[0] != '#')
                        {
                            // A line without '%' becomes a bare command with no button. Otherwise
                            // field 0 must parse as a bool, and a true line needs two '%' so that
                            // field 2 exists. For example "true%AA 01%Power" puts "AA 01" in slot
                            // j with the label "Power". A false line takes no slot, so the lines
                            // after it move up.
                            string[] titem = oneline.Split('%');
                            if (titem.Length == 1)
                            {
                                Rs232_str[j] = titem[0];
                                j++;
                            }
                            else
                            {
                                bool tem_true = bool.Parse(titem[0]);
                                if (tem_true)
                                {
                                    but_con++;
                                    Rs232_str[j] = titem[1];
                                    tooltip_str[j] = titem[2];
                                    j++;
                                }
                            }

                        }
                    }
                }
            }
        }
        #endregion
        #region 根据配置文件生成按钮
        private void setbut()
        {
            try
            {
                // Buttons are laid out three per row: i = 4 gives Left 10 + 1*102 = 112 and Top 40
                // + 1*27 = 67. Button i is made for the i-th slot j that holds a label: bare command
                // lines take slots too, and only a true-flagged line's slot has one in tooltip_str.
                for (int i = 0, j = 0; j < tooltip_str.Length; j++)
                {
                    if (tooltip_str[j] == null)
                        continue;//不生成按钮的控制代码
                    Button tem_but = new Button();//初始化控件
                    tem_but.Height = 25;
                    tem_but.Width = 100;
                    tem_but.Left = 10 + i % 3 * 102;
                    tem_but.Top = 40 + (i / 3) * 27;
                    tem_but.Name = "butgroup" + (i + 10);
                    tem_but.Text = tooltip_str[j];
                    // The slot number lets butgroup_click find the command code again.
                    tem_but.Tag = j;//记录控制代码的序号
                    tem_but.MouseClick += new MouseEventHandler(butgroup_click);
                    toolTip1.SetToolTip(tem_but, Rs232_str[j]);//按钮显示控制代码
                    this.Controls.Add(tem_but);//添加到窗口
                    i++;
                }
            }
            catch (Exception msg)
            {
                MessageBox.Show(msg.Message);
            }
        }
        #endregion

        #region 按钮点击发送控制代码

        private void butgroup_click(object sender, EventArgs e)
        {
            Button tem_but = sender as Button;
            if (tem_but == null)
                return;
            // Tag holds the boxed slot index that setbut stored.
            int index = (int)tem_but.Tag;

            SendData(Rs232_str[index]);
        }
        #endregion

        #region 根据生成的按钮数，设定高度

        private void setHeight()
        {
            // Integer division counts only full rows: 4 or 5 buttons give 110 + 1*27 = 137.
            this.Height = 110 + (but_con / 3) * 27;
        }
        #endregion
        #region 根据生成的按钮数，设定监控框距离顶部的距离
        private void setrfttop()
        {
            // The log box moves down one row height per full row of three buttons, e.g. 4 buttons
            // put it at 107.
            rtfTerminal.Top = 80 + ((but_con / 3) * 27);
        }
        #endregion
        #region======SerialPort========

        /// <summary>
        /// 打开串口
        /// </summary>
        private void InitSeriaPort()
        {
            // An already open port is closed and not opened again, so the caller's send writes
            // nothing and the user repeats it.
            if (comport.IsOpen)
            {
                comport.Close();                
                MessageBox.Show("可能因为其他软件开启了串口，已经由开启变为关闭状态，请重复干才的操作");
            }
            else
            {

                // Convert.ToInt32 throws FormatException on non-numeric text in the settings.
                comport.BaudRate = Convert.ToInt32(System_set[0]); //波特率取自配置文件
                comport.DataBits = Convert.ToInt32(System_set[1]); //数据位取自配置文件
                comport.PortName = System_set[2];          //通讯口取自配置文件
                // The name is checked against the system's port list first, so a missing port is
                // logged instead of being opened.
                if (CheckCom(System_set[2]))
                {
                    // A port that another program holds cannot be opened; the send then writes
                    // nothing.
                    try { comport.Open(); }
                    catch (Exception msg) { Log(LogMsgType.Error, msg.Message); }
                }
                else
                {
                    Log(LogMsgType.Outgoing, "端口设置错误，或者您的计算机就没有COM端口");
                }

                if (comport.IsOpen)
                {
                    Log(LogMsgType.Outgoing, "通信端口开启");
                }
            }

        }

        private void CloseSeriaPort()
        {
            if (comport.IsOpen)
                comport.Close();
            // Logged whether or not the port was open.
            Log(LogMsgType.Outgoing, "通信端口关闭");
        }
        #endregion

        #region 发送十六进制通讯字符串
        /// <summary>
        ///打开串口发送十六进制的通讯字符串，发送完成后自动关闭串口
        /// </summary>
        private void SendData(string sendstr)
        {
            // The code is converted before the port opens, so a code that throws leaves it closed.
            byte[] comandOut = HexStringToByteArray(sendstr);
            InitSeriaPort();
            // Only an open port is written: Open is skipped when the name is absent or the port was
            // found open, and fails when another program holds it; writing then would throw.
            if (comport.IsOpen)
            {
                comport.Write(comandOut, 0, comandOut.Length);
                Log(LogMsgType.Outgoing, ByteArrayToHexString(comandOut) + "发送完成");
            }
            else
            {
                Log(LogMsgType.Outgoing, "端口设置错误，或者您的计算机就没有COM端口");
            }
            // Closing after every send means the port is held only for the length of one write.
            CloseSeriaPort();
        }
        #endregion
        #region 十六进制字符串与字节流之间的转换

        //检测设定的端口是否存在
        private bool CheckCom(string ComName)
        {
            bool bol_ComName = false;
            // An exact, case-sensitive match against the names Windows reports.
            string[] ComPort = SerialPort.GetPortNames();
            foreach (string comname in ComPort)
            {
                if (comname == ComName) bol_ComName = true;
            }
            return bol_ComName;
        }

        //把十六进制字符串转换成字节数组，空格会被去掉
        private byte[] HexStringToByteArray(string s)
        {
            s = s.Replace(" ", "");
            // Odd lengths are caught by rounding up: a length of 5 gives ceil(2.5) = 3, and 3*2 -
            // 5 = 1, so an empty array is returned and SendData writes zero bytes yet still logs
            // the send.
            double calclen, templen = s.Length;
            calclen = Math.Ceiling(templen / 2);
            byte[] buffer;
            if ((calclen * 2 - templen) != 0)
            { Log(LogMsgType.Outgoing, "16进制需要是偶数位 控制码错误"); buffer = new byte[0]; return buffer; }
            else
            {
                buffer = new byte[s.Length / 2];
                for (int i = 0; i < s.Length; i += 2)
                {
                    // Each pair of characters is read as one byte: "AA01" gives 0xAA, 0x01. Only
                    // spaces were removed, so any other non-hex character makes Convert.ToByte
                    // throw FormatException.
                    buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
                }
                return buffer;
            }
        }
        //字节数组转换十六进制字符串
        private string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }

        #endregion

        #region 将接收到的字符添加到且窗口中
        private void Log(LogMsgType msgtype, string msg)
        {
            // Invoke runs the append on the thread that owns the text box.
            rtfTerminal.Invoke(new EventHandler(delegate
            {
                // Clearing the selection first removes any text the user has selected before the
                // new line is appended at the end.
                rtfTerminal.SelectedText = string.Empty;
                rtfTerminal.AppendText(msg + "\r\n");
                rtfTerminal.ScrollToCaret();
            }));
        }
        #endregion

        #region 监控显示
        private void 监控ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The same 160 is added and then taken away, so toggling twice restores the height.
            if (OnWatch)
            {
                OnWatch = false;
                this.Height = this.Height - 160;
                


            }
            else
            {
                OnWatch = true;
                this.Height = this.Height + 160;

            }
        }
        #endregion
        #region 监控关机消息，发送关机控制指令
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Windows sends this message when the session is about to end; the power-off code
                // is written before base.WndProc handles the message as usual.
                case WM_QUERYENDSESSION:
                    SendData(Rs232_str[1]);//如果收到关机消息，发送关机控制代码
                    break;
                default:
                    break;
            }
            base.WndProc(ref m);
        }
        #endregion


        private void 帮助ToolStripMenuItem_Click(object sender, EventArgs e)
        {

            MessageBox.Show("感谢家人对我的关爱和网友的支持。\n本次改版是投影机控制工具的第三版：\n 1.配置文件一定要严格按照配置文件的样板写，程序没有对配置文件的有效性做验证，如果配置文件格式不对，程序会出错，或者不能控制投影机。\n 2.工具根据配置文件动态增加按钮，最多支持100个按钮。\n 3.本工具打开时自动发送投影机开机串号，如果把软件快捷方式放在启动菜单中，就可以实现电脑开机投影机自己开机。\n 4.本工具捕获WM_QUERYENDSESSION消息后发送投影机关机串号。\n 5.开机信号一定要放在第一行，关机信号一定要放在第二行。\n 6.程序支持 参数“Doen”和“On”发送开机关机串号。\n 7.开发者QQ 12345678 ");
        }

        #region 程序隐藏到托盘的代码
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)//双击托盘显示主窗口
        {
            ShowInTaskbar = true;

            WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
        }
        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing hides the window from the taskbar and leaves only the tray icon.
            if (WindowState == FormWindowState.Minimized)
            {
                notifyIcon1.Visible = true;
                ShowInTaskbar = false;
            }
            else
            {
                notifyIcon1.Visible = false;
            }
        }
        #endregion
        private void Form1_Shown(object sender, EventArgs e)
        {
            // The window starts hidden in the tray. The power-on code is sent only on a launch
            // without an argument; "On" and "Down" were already sent in Form1_Load.
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;
            notifyIcon1.Visible = true;
            //自动发送开机信号
            if (myarges.Length == 0)
                SendData(Rs232_str[0]);
            // int.Parse throws on a non-numeric delay. Delay runs on the UI thread, so the second
            // launch waits for the first delay and then its own: delays of 5 and 10 start the
            // programs about 5 and 15 seconds after Shown.
            if (System_set[3] != null && System_set[4] != null)
            {
                //开机启动RH
                RHstart(System_set[3], int.Parse(System_set[4]));
            }
            if (System_set[5] != null && System_set[6] != null)
            {
                //开机启动视频
                RHstart(System_set[5], int.Parse(System_set[6]));
            }
        }

        //延时指定的秒数
        private void StartPlay(string video_dir, int d_time)
        {
            Delay(d_time);
        }
        #region 启动程序菜单0 ，RH菜单
        /// <summary>
        /// Launches at once with no delay; if no path is configured, out_program does nothing.
        /// </summary>
        private void 播放视频ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //菜单栏-》播放启动视频播放软件
            RHstart(System_set[5], 0);
        }
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            //菜单栏-》启动RH融合软件
            RHstart(System_set[3], 0);
        }
        #endregion
        #region RH启动
        private void RHstart(string RH_dir, int d_time)
        {
            // Waits here first, so the program starts only after d_time seconds.
            Delay(d_time);
            out_program(RH_dir);
        }

        #endregion
        #region 开启某个程序
        private void out_program(string RHappname)
        {
            if (RHappname != null)
            {
                // File.Exists needs a path to the file itself; a relative path is taken from the
                // working directory.
                if (File.Exists(RHappname))
                {
                    pro.StartInfo.FileName = RHappname;
                    pro.Start();
                }
                else
                {
                    MessageBox.Show("配置文件中指定启动的程序不存在，请检查配置文件");
                }
            }
        }
        #endregion
        #region // 此方法用于设置延时  

        public static bool Delay(int delayTime)
        {
            // Busy-waits while pumping messages with DoEvents, so other handlers, button clicks
            // included, can run during the wait. Seconds are truncated: a delay of 0 or less
            // returns after one pass, and a delay of 2 waits until at least 2 full seconds have
            // passed.
            DateTime now = DateTime.Now;
            int s;
            do
            {
                TimeSpan spand = DateTime.Now - now;
                s = (int)spand.TotalSeconds;
                Application.DoEvents();
            }
            while (s < delayTime);
            return true;
        }
        #endregion
    }
}
