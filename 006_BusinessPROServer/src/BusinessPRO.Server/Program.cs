/*
 * Reads appcode and siteurl from the app settings and uses a named mutex to let only one instance
 * run. The owning instance starts MyServer on the business folder under the current directory and
 * then handles console commands in a loop. A second instance prints a hint to use the already open
 * window and waits for Enter.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;

namespace BusinessPRO.Server
{
    class Program
    {
        /// <summary>
        /// 特定程序标识,使程序只启动一个实例
        /// </summary>
        private static Mutex mutex = new Mutex(true, "{8F0AC990-172F-4557-BE92-DECAD5FB1856}");
        /// <summary>
        /// Copied from MyServer.LocalUrl on each login command.
        /// </summary>
        private static string localUrl = string.Empty;
        static void Main(string[] args)
        {
            var appCode = ConfigurationManager.AppSettings["appcode"];
            var siteUrl = ConfigurationManager.AppSettings["siteurl"];

            if (string.IsNullOrEmpty(appCode))
            {
                Console.WriteLine("未定义应用标识");
                return;
            }
            else
            {
                // Lowercasing makes MyServer's 'oktodo' check and its data folder names see a
                // lowercase code.
                appCode = appCode.ToLower();

                if (string.IsNullOrEmpty(siteUrl))
                {
                    // The fallback is used only in the about text.
                    siteUrl = "https://vendor.example";
                }

                // WaitOne with a zero timeout returns at once: true when this process holds the
                // mutex, false when another instance already owns it.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    try
                    {
                        Console.Title = appCode.ToUpper();

                        // The constructor returns immediately while Init runs on its own thread,
                        // so commands are accepted during startup.
                        MyServer myServer = new MyServer(appCode, @"/", System.IO.Path.Combine(Environment.CurrentDirectory, "business"));

                        while (true)
                        {
                            switch (Console.ReadLine())
                            {
                                case "login":
                                    // The URL is read at each login, so it reflects the bound port
                                    // once Init has set it.
                                    localUrl = myServer.LocalUrl;
                                    try { Process.Start(localUrl); } catch { Console.WriteLine("自动打开系统失败！请复制链接到浏览器手动打开~~ " + localUrl); }
                                    break;
                                case "clear":
                                    Console.Clear();
                                    break;
                                case "about":
                                    Console.WriteLine("此软件是" + appCode.ToUpper() + "的PRO版。开发者：李明   官网："+siteUrl + "  联系邮箱：contact@vendor.example");
                                    break;
                                case null: //标准输入已关闭，不再读取命令，服务继续运行
                                    // Sleeping forever keeps Main and the mutex held while the
                                    // server threads keep serving.
                                    Thread.Sleep(Timeout.Infinite);
                                    break;
                                default: break;
                            }

                            Console.Write(">>");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("运行出现问题...\r\n" + ex.ToString());
                        Console.ReadLine();
                    }
                    finally
                    {
                        // Releasing the mutex lets a later process become the running instance.
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    // A second instance does not start a server; it points the user to the
                    // existing window and exits after Enter.
                    Console.WriteLine("请在已经打开的控制台窗口【" + appCode + "】中输入login打开网页，谢谢！");
                    Console.ReadLine();
                }
            }
        }
    }
}
