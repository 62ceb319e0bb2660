/*
 * Starts the projector form with the command-line arguments, unless RunningInstance finds another
 * process with the same name, in which case it only shows a message.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace my_rs232
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (RunningInstance() == null)
            {

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1(args));
            }
            else
            {
                //程序在运行
                MessageBox.Show("不能重复运行程序");
                
            }


        }
        /// <summary>
        /// 查找正在运行的同名程序实例
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcesses();
            
            foreach (Process process in processes)
            {
                // The current process is skipped by Id; any other process with the same process
                // name counts as a running instance, whatever its path.
                if (process.Id != current.Id)
                {
                    if (process.ProcessName == current.ProcessName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }
    }
    }
