/*
 * These xUnit tests drive Reg across simulated restarts by building new instances and editing its
 * registry values and file lines in between. A fixture SMTP server catches the mails Reg sends,
 * and LicenceServer answers Reg's HTTP posts by becoming the global default proxy. Parallel runs
 * are disabled because all of this state is machine-wide.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using netDumbster.smtp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LibReg.Tests
{
    /// <summary>
    /// 测试邮件服务器,端口取自 App.config
    /// </summary>
    public class SmtpFixture : IDisposable
    {
        /// <summary>
        /// new SmtpClient().Port reads the port from the config's smtp settings, so the server
        /// listens where the code under test sends.
        /// </summary>
        public SimpleSmtpServer Server = SimpleSmtpServer.Start(new SmtpClient().Port);
        public void Dispose() { Server.Stop(); }
    }

    /// <summary>
    /// 测试用的授权服务器:在 127.0.0.1 上作为 HTTP 代理收下对 updates.example 的请求
    /// </summary>
    class LicenceServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, which the constructor reads back from
        /// LocalEndpoint for the proxy.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Captured so Dispose can restore it; while this object lives, every WebRequest in the
        /// process goes through it.
        /// </summary>
        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        readonly string reply;
        /// <summary>
        /// 收到的表单
        /// </summary>
        public readonly List<NameValueCollection> Posts = new List<NameValueCollection>();

        public LicenceServer(string reply)
        {
            this.reply = reply;
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // Dispose stops the listener, which makes AcceptTcpClient throw, and the empty catch
            // ends the thread.
            new Thread(Serve) { IsBackground = true }.Start();
        }
        void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream);
                        // Only the method is looked at; the requested URL is ignored, so every
                        // request is handled alike.
                        bool post = reader.ReadLine().StartsWith("POST");
                        string line, body = "";
                        int length = 0;
                        while ((line = reader.ReadLine()) != "")
                        {
                            // Headers end at the first empty line. The 15 skips "Content-Length:",
                            // and int.Parse tolerates the leading space.
                            if (line.StartsWith("Content-Length:")) length = int.Parse(line.Substring(15));
                        }
                        if (post)
                        {
                            char[] data = new char[length];
                            reader.ReadBlock(data, 0, length);
                            NameValueCollection form = new NameValueCollection();
                            foreach (string[] pair in new string(data).Split('&').Select(p => p.Split('=')))
                            {
                                // Values are URL-decoded, so Chinese form fields compare equal to
                                // the original strings in assertions.
                                form.Add(pair[0], WebUtility.UrlDecode(pair[1]));
                            }
                            lock (Posts) Posts.Add(form);
                            // A post with DoType reg gets "OK"; any other post gets the reply
                            // passed to the constructor.
                            body = form["DoType"] == "reg" ? "OK" : reply;
                        }
                        // With HTTP/1.0, Connection: close and no Content-Length, the client reads
                        // the body until the socket closes at the end of the using block.
                        byte[] bytes = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nConnection: close\r\n\r\n" + body);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch { }
        }
        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            listener.Stop();
        }
    }

    public class RegTests : IClassFixture<SmtpFixture>
    {
        const string Vendor = "vendor@localhost";
        static readonly string FilePath = Environment.SystemDirectory + @"\regedit7.sys";
        readonly SimpleSmtpServer smtp;

        public RegTests(SmtpFixture fixture)
        {
            smtp = fixture.Server;
            // xUnit creates a new instance per test, so each test begins with no registry key, no
            // file and an empty mailbox.
            Clean();
        }
        /// <summary>
        /// 清除注册表与文件,如同一台新机器
        /// </summary>
        void Clean()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\RalnoRa", false);
            File.Delete(FilePath);
            smtp.ClearReceivedEmail();
        }
        static Reg Start() { return new Reg("测试软件", "Test", 7, 50, 30, Vendor); }
        static RegistryKey Key() { return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RalnoRa\Test", true); }
        static string[] Lines() { return File.ReadAllLines(FilePath); }
        static void SetLine(int i, string value)
        {
            string[] lines = Lines();
            lines[i] = value;
            File.WriteAllLines(FilePath, lines);
        }
        static void WaitFor(Func<bool> done)
        {
            // Polls every 50 ms for up to 200 tries (about 10 seconds), then asserts once more so
            // that a timeout fails the test.
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void FirstStartSavesTheTrialAndMailsTheVendor()
        {
            Reg reg = Start();
            Assert.Equal("未注册", reg.RegMsg);
            Assert.Equal(reg.Info.MacCode, Key().GetValue("MacCode"));
            Assert.Equal(reg.Info.MacCode, Lines()[1]);
            SmtpMessage mail = Assert.Single(smtp.ReceivedEmail);
            Assert.Equal("第一次使用", mail.Subject);
            Assert.Equal(Vendor, mail.ToAddresses.Single().Address);
        }

        [Fact]
        public void SecondStartReadsTheStateBack()
        {
            string mac = Start().MacCode;
            Reg reg = Start();
            Assert.Equal(2, reg.Info.UseCount);
            Assert.Equal(mac, reg.MacCode);
        }

        [Fact]
        public void TrialIsOverAfterItsDaysOrWhenTheClockTurnsBack()
        {
            Start();
            string old = DateTime.Now.AddDays(-40).ToFileTimeUtc().ToString();
            // Both copies get the same old date so they still agree; the disagreement test shows
            // that a mismatch would discard both.
            Key().SetValue("StartDate", old);
            SetLine(3, old);
            smtp.ClearReceivedEmail();
            Reg reg = Start();
            Assert.Equal(2, reg.Info.IsReg);
            Assert.StartsWith("试用期已过", reg.RegMsg);
            Assert.StartsWith("此用户已使用了40天", Assert.Single(smtp.ReceivedEmail).Subject);

            Clean();
            Start();
            // A stored date one day ahead makes the current clock look turned back.
            SetLine(4, DateTime.Now.AddDays(1).ToFileTimeUtc().ToString());
            Assert.Equal(2, Start().Info.IsReg);
        }

        [Fact]
        public void RegistryAndFileThatDisagreeAreBothDropped()
        {
            string mac = Start().MacCode;
            Key().SetValue("RegCode", "1111111111111111111111111");
            // 没有 WMI 时机器码由时间生成,与两边都不同
            Reg reg = Start();
            Assert.NotEqual(mac, reg.MacCode);
            Assert.Equal(1, reg.Info.UseCount);
            Assert.Equal(reg.Info.MacCode, Key().GetValue("MacCode"));
            Assert.Equal(reg.Info.RegCode, Lines()[2]);
        }

        [Fact]
        public void RegistryAloneKeepsTheTrial()
        {
            string mac = Start().MacCode;
            File.Delete(FilePath);
            Assert.Equal(mac, Start().MacCode);
            Assert.Equal(mac, Lines()[1]);
        }

        [Fact]
        public void WrongCodeIsRefused()
        {
            Reg reg = Start();
            Assert.False(reg.Check("1111111111111111111111111"));
            Assert.Equal("未注册", reg.RegMsg);
            Assert.Equal("0000000000000000000000000", Key().GetValue("RegCode"));
            Assert.Equal("0000000000000000000000000", Lines()[2]);
            // Only the first-start mail is present, so a refused code sends nothing.
            Assert.Single(smtp.ReceivedEmail);
        }

        /// <summary>
        /// 调用 GetReg,关闭它弹出的对话框,返回对话框的文字
        /// </summary>
        static string GetReg(Reg reg)
        {
            string shown = null;
            // Runs on its own thread because GetReg blocks until the dialog closes; it reads the
            // private msgbox_text field of the first open form.
            Thread closer = new Thread(() =>
            {
                WaitFor(() => Application.OpenForms.Count > 0);
                Form dialog = Application.OpenForms[0];
                shown = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                // Invoke runs Close on the dialog's own UI thread, since it cannot be closed
                // directly from this thread.
                dialog.Invoke(new MethodInvoker(dialog.Close));
            });
            closer.Start();
            reg.GetReg("张三", "zs@example.com", "支付宝");
            closer.Join();
            return shown;
        }

        [Fact]
        public void GetRegMailsTheVendorAndWaitsForTheServer()
        {
            using (LicenceServer server = new LicenceServer("1,,50"))
            {
                Reg reg = new Reg("测试软件", "Test", 7, 50, 30, "no-address");
                // Constructing Reg already posts once; waiting for that post keeps Last() pointing
                // at GetReg's own post.
                WaitFor(() => server.Posts.Count == 1);
                Assert.StartsWith("信息提交失败", GetReg(reg));
                Assert.Equal("reg", server.Posts.Last()["DoType"]);

                Clean();
                reg = Start();
                // That makes three posts: the first Reg's start, the first GetReg and this Reg's
                // start.
                WaitFor(() => server.Posts.Count == 3);
                smtp.ClearReceivedEmail();
                Assert.StartsWith("信息已提交", GetReg(reg));
                SmtpMessage mail = Assert.Single(smtp.ReceivedEmail);
                Assert.Equal("支付宝", mail.Subject);
                Assert.Contains("用户:张三<br>邮箱:zs@example.com<br>序列号:" + reg.Info.MacCode, mail.MessageParts[0].BodyData);
                NameValueCollection post = server.Posts.Last();
                Assert.Equal(new[] { "reg", "张三", reg.Info.MacCode, "zs@example.com", "支付宝" },
                    new[] { "DoType", "UserName", "MacCode", "Email", "PayType" }.Select(n => post[n]));
            }
        }

        [Fact]
        public void BackgroundCheckEndsTheTrialOrSavesTheServersCode()
        {
            using (new LicenceServer("2,,50"))
            {
                Reg reg = Start();
                // IsReg changes from the background post alone, with no further call from the
                // test.
                WaitFor(() => reg.Info.IsReg == 2);
            }
            Clean();
            string code = "1234567890123456789012345";
            using (new LicenceServer("1," + code + ",50"))
            {
                Start();
                WaitFor(() => code.Equals(Key().GetValue("RegCode")));
            }
            Assert.Equal(code, Lines()[2]);
            Reg next = Start();
            Assert.Equal(code, next.Info.RegCode);
            // The server's code is stored in both places, yet a fresh start still reports
            // unregistered.
            Assert.Equal("未注册", next.RegMsg);
        }
    }
}
