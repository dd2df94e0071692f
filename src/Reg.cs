/*
 * Implements a trial and registration check for a Windows Forms program. It derives a machine code
 * from the first IP-enabled network adapter's MAC address and the processor IDs. That code, a
 * start date and a registration code are kept both in the registry under HKLM and in a file in the
 * system directory. Constructing Reg runs the whole check: it reads both stores, reconciles them
 * against the current machine, sets Info.IsReg, rewrites the stores and starts a thread that
 * reports usage through Net and may deliver a code or offer a newer version. Check(string) accepts
 * a code equal to what Md5 derives from the machine code, GetReg submits a purchase request, and
 * several steps build Mail messages. The constructor's steps and the background thread both read
 * and write the shared Info struct.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;

using Microsoft.Win32;
using System.IO;
using System.Management;
using System.Windows.Forms;
using LibNet;
using LibMail;

namespace LibReg
{
    /// <summary>
    /// 系统注册类
    /// </summary>
    public class Reg
    {
        /// <summary>
        /// 注册信息
        /// </summary>
        public struct RegInfo
        {
            /// <summary>
            /// Id
            /// </summary>
            public int Id;
            /// <summary>
            /// 使用次数
            /// </summary>
            public int UseCount;
            /// <summary>
            /// 是否注册
            /// </summary>
            public int IsReg;
            /// <summary>
            /// 软件号
            /// </summary>
            public int Soft;
            /// <summary>
            /// 版本号
            /// </summary>
            public int Ver;
            /// <summary>
            /// 天数
            /// </summary>
            public int Days;
            /// <summary>
            /// 邮箱
            /// </summary>
            public string Email;
            /// <summary>
            /// 注册名称
            /// </summary>
            public string Name;
            /// <summary>
            /// 软件名
            /// </summary>
            public string SoftName;
            /// <summary>
            /// 机器名（内部序列号）
            /// </summary>
            public string Computer;
            /// <summary>
            /// 计算机序列号
            /// </summary>
            public string MacCode;
            /// <summary>
            /// 注册码
            /// </summary>
            public string RegCode;
            /// <summary>
            /// 开始时间
            /// </summary>
            public long StartDate;
            /// <summary>
            /// 上次使用时间
            /// </summary>
            public long LastDate;
            /// <summary>
            /// 当前时间
            /// </summary>
            public long CurDate;
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="id">Id</param>
            public RegInfo(int id)
            {
                // Dates are FILETIME values (100-nanosecond ticks, UTC), which is why Check
                // divides their difference by 864000000000, the ticks in one day; Ver 50 is shown
                // as 5.0 by the Ver property.
                Id = id;
                UseCount = 1;
                IsReg = 0;
                Soft = 0;
                Ver = 50;
                Days = 30;
                Email = "";
                Name = "";
                SoftName = "";
                Computer = "";
                MacCode = "";
                RegCode = "0000000000000000000000000";
                StartDate = DateTime.Now.ToFileTimeUtc();
                LastDate = DateTime.Now.ToFileTimeUtc();
                CurDate = DateTime.Now.ToFileTimeUtc();
            }
        }
        /// <summary>
        /// 系统注册信息
        /// </summary>
        public RegInfo Info = new RegInfo(1);
        /// <summary>
        /// 真正的Mac
        /// </summary>
        public string MacCode
        {
            get {
                string mac = ""; 
                // GetCode writes Info.MacCode as Soft followed by a two-digit length tag, so
                // characters 1 and 2 hold that tag only when Soft is a single digit. A tag from 1
                // to 21 returns a prefix of tag+3 characters, e.g. Soft 3 with tag 15 gives the
                // first 18 characters; any other tag returns the whole code. A non-numeric pair
                // throws FormatException.
                int code = Convert.ToInt16(Info.MacCode.Substring(1,2)); 
                if (code < 22 && code != 0)
                {
                    mac = Info.MacCode.Substring(0,code+3); 
                }
                else
                {
                    mac = Info.MacCode; 
                }
                return mac; 
            }
        }
        /// <summary>
        /// 注册信息
        /// </summary>
        public string RegMsg
        {
            get
            {
                // IsReg uses 0 or 1 for unregistered, 2 for an expired trial (set by Check or by
                // the server reply in CheckNet) and 3 for registered; any other value also reads
                // as unregistered.
                switch (Info.IsReg)
                {
                    case 0:
                    case 1:
                        return "未注册";
                    case 2:
                        return "试用期已过,如果您想继续使用本软件,请你购买正式版本,联系电话:10000000000 QQ:10000 E-Mail:sales@vendor.example";
                    case 3:
                        return "已注册";
                    default:
                        return "未注册";
                }
            }
        }
        /// <summary>
        /// 版本
        /// </summary>
        public string Ver{get{return Info.Ver.ToString().Insert(Info.Ver.ToString().Length - 1,".");}}
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="SoftName">软件名称</param>
        /// <param name="RegName">注册名称</param>
        /// <param name="Soft">软件号</param>
        /// <param name="Ver">版本</param>
        /// <param name="Days">试用期天数</param>
        /// <param name="email">邮箱</param>
        public Reg(string SoftName,string RegName,int Soft,int Ver,int Days,string email)
        {
            // Info must be filled before Check runs, because Check uses Name for the registry
            // subkey, Soft for the file path and encoding, and Days for the trial limit.
            // Constructing therefore writes the registry and the file, may send mail and starts a
            // thread.
            Info.SoftName = SoftName;
            Info.Name = RegName;
            Info.Soft = Soft;
            Info.Ver = Ver;
            Info.Days = Days;
            Info.Email = email;
            Check();
        }
        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="reg">注册码</param>
        /// <returns>是否注册成功</returns>
        public bool Check(string reg)
        {
            // A code is accepted only if it equals the value Md5 derives from the current machine
            // code. On success both stores are rewritten so the next Check finds the code and sets
            // IsReg to 3 again. The return value does not depend on whether the confirmation mail
            // is sent.
            if (reg == Md5())
            {
                Info.RegCode = reg; 
                Info.IsReg = 3;
                SetReg();
                SetFile();
                //发送邮件
                Mail m = new Mail(Info.Email);
                m.Info.Name = Info.SoftName+" "+Ver;
                m.Info.Subject = "软件注册成功!";
                m.Info.Body = "用户:"+Info.Computer+"<br>序列号:"+MacCode+"<br>版本:"+Ver+"<br>软件号:"+Info.Soft.ToString()+"<br>总使用次数:"+Info.UseCount.ToString();
                m.Send();
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取注册码
        /// </summary>
        /// <param name="username">用户</param>
        /// <param name="email">邮箱</param>
        public void GetReg(string username,string email,string paytype) 
        {
            try
            {
                // The mail body carries the full Info.MacCode rather than the shortened MacCode
                // property; any exception in this method is swallowed by the empty catch.
                Mail m = new Mail(Info.Email);
                m.Info.Name = Info.SoftName + Ver;
                m.Info.Subject = paytype;
                m.Info.Body = "用户:" + username + "<br>邮箱:" + email + "<br>序列号:" + Info.MacCode + "<br>日期:" + DateTime.Now.ToLongDateString();
                if(m.Send())
                {
                    MessageBox.Show("信息已提交,我们会在1到3个工作日内把注册码发送到你的邮箱,请注意查收!感谢你的支持!");
                }
                else
                {
                    MessageBox.Show("信息提交失败,请检查你的网络是连通,然后重试!");
                }
                Net net = new Net();
                string url = "updates.example";
                if(net.IsConnect(url))
                {
                    net.Parm("DoType", "reg");
                    net.Parm("UserName", username);
                    net.Parm("MacCode", Info.MacCode);
                    net.Parm("Email", email);
                    net.Parm("PayType", paytype);
                    // The loop ends only when the reply is OK in any letter case. Between attempts
                    // it pumps window messages with DoEvents and waits 5 seconds, so the caller
                    // stays in this method until then.
                    while (true)
                    {
                        if (net.SendData("http://" + url + "/softdown/"))
                        {
                            string strvalue = net.Value.ToUpper(); 
                            if (strvalue == "OK")
                            {
                                break; 
                            }
                        }
                        Application.DoEvents(); 
                        Thread.Sleep(5000); 
                    }            
                }
            }
            catch { }
        }
        /// <summary>
        /// 检查注册信息
        /// </summary>
        private void Check()
        {          
            // Both dictionaries are keyed 0, 1, 2… in storage order: 0 Computer, 1 machine code, 2
            // registration code, 3 start date, and in the file also 4 last-use date and 5 use
            // count. t1 is true only if all four registry values exist; t2 is true whenever the
            // file could be read.
            Dictionary<int, string> reg = new Dictionary<int, string>();
            Dictionary<int, string> file = new Dictionary<int, string>();
            bool t1 = CheckReg(ref reg);
            bool t2 = CheckFile(ref file);
            if(!t1 && !t2)
            {
                // With neither store present this is a first run: GetCode produces a fresh machine
                // code and also sets Info.Computer, and the dates keep their construction-time
                // values.
                Info.MacCode = GetCode();
                //发送邮件
                Mail m = new Mail(Info.Email);
                m.Info.Name = Info.SoftName+" "+Ver;
                m.Info.Subject = "第一次使用";
                m.Info.Body = "用户:"+Info.Computer+"<br>序列号:"+MacCode+"<br>版本:"+Ver+"<br>软件号:"+Info.Soft.ToString();
                m.Send();
            }
            else
            {
                if (t1 && t2) 
                {
                    // When both stores exist but differ in any of the first four entries, the
                    // current machine code decides. The file is kept if its code matches, else the
                    // registry if its code matches. Otherwise neither is kept, and Info holds the
                    // fresh code and Computer with default dates.
                    for(int i=0;i<4;i++)
                    {
                        if (reg[i] != file[i])
                        {
                            Info.MacCode = GetCode();
                            if(file[1] == Info.MacCode)
                            {
                                t1 = false;
                                break;
                            }
                            else if (reg[1] == Info.MacCode)
                            {
                                t2 = false;
                                break;
                            }
                            else
                            {
                                t1 = false;
                                t2 = false;
                                break;
                            }
                        }
                    }
                }
            }
            // If both stores survive, the file is applied second and wins. Only the file supplies
            // LastDate and UseCount, and the stored count is incremented for this run.
            if(t1) //从注册表读取
            {
                Info.Computer = reg[0];
                Info.MacCode = reg[1];
                Info.RegCode = reg[2];
                Info.StartDate = Convert.ToInt64(reg[3]);
            }
            if(t2) //从文件读取
            {
                Info.Computer = file[0];
                Info.MacCode = file[1];
                Info.RegCode = file[2];
                Info.StartDate = Convert.ToInt64(file[3]);
                Info.LastDate = Convert.ToInt64(file[4]);
                Info.UseCount = Convert.ToInt32(file[5])+1;
            }
            // A stored code equal to Md5 marks the copy registered and skips both trial checks.
            if (Info.RegCode == Md5())
            {
                Info.IsReg = 3; 
            }
            else
            {
                // LastDate comes from the fifth file line, which is the CurDate written on the
                // previous run. A value later than now means the clock is behind the last run, and
                // that also counts as expiry.
                if (Info.LastDate > Info.CurDate)
                {
                    Info.IsReg = 2;
                }
                // Integer division gives whole days: a start 31 days and 5 hours ago gives 31,
                // which exceeds Days 30 and expires the trial. A negative count, meaning a start
                // date in the future, expires it as well and sends a mail with the count.
                long t = (Info.CurDate - Info.StartDate)/864000000000;
                int TryDays = Convert.ToInt32(t); 
                if (TryDays > Info.Days || TryDays < 0)
                {
                    Info.IsReg = 2;
                    //发送邮件
                    Mail m = new Mail(Info.Email);
                    m.Info.Name = Info.SoftName + " " + Ver;
                    m.Info.Subject = "此用户已使用了"+ t +"天";
                    m.Info.Body = "用户:" + Info.Computer + "<br>序列号:" + MacCode + "<br>版本:" + Ver + "<br>软件号:" + Info.Soft.ToString() +"<br>已使用天数:"+ t+"<br>总使用次数:"+Info.UseCount.ToString();
                    m.Send();
                }
            }
            // The registry is rewritten only when it was not the chosen source. The file is always
            // rewritten, so it records this run's CurDate and UseCount.
            if (!t1)
            {
                SetReg();
            }
            SetFile();
            //调用网络
            Thread th = new Thread(CheckNet);
            th.Start();
        }
        /// <summary>
        /// 检查网络
        /// </summary>
        private void CheckNet()
        {
            try
            {
                //检查网络
                Net net = new Net();
                String url = "updates.example";
                if (net.IsConnect(url))
                {
                    net.Parm("DoType", "UserInfo");
                    net.Parm("Computer", Info.Computer);
                    net.Parm("MacCode", Info.MacCode);
                    net.Parm("Soft", Info.Soft.ToString());
                    net.Parm("Ver", Info.Ver.ToString());
                    net.Parm("UseCount", Info.UseCount.ToString());
                    // Up to ten attempts, with waits growing by 5 seconds each time (5, 10, … 50
                    // s). A reply counts only if it splits into at least three comma-separated
                    // fields; otherwise the loop waits and retries.
                    for (int i = 0; i < 10; i++)
                    {
                        if (net.SendData("http://" + url + "/softdown/"))
                        {
                            string[] strdata = net.Value.Split(',');
                            if (strdata.Length >= 3)
                            {
                                // Field 0 equal to 2 forces expired status. A field 1 of exactly
                                // 25 characters is stored as the registration code and persisted
                                // without comparison to Md5, so it changes IsReg only when a later
                                // Check compares it. A non-numeric field 0 or 2 throws, and the
                                // outer catch ends the method without retrying.
                                if (Convert.ToInt16(strdata[0]) == 2)
                                {
                                    Info.IsReg = 2;
                                }
                                if (strdata[1].Length == 25)
                                {
                                    Info.RegCode = strdata[1];
                                    SetFile();
                                    SetReg();
                                }
                                if(strdata.Length >= 4)
                                {
                                    // An optional fourth field, when not empty, is shown to the
                                    // user as a message box.
                                    if(strdata[3].Length > 0) MessageBox.Show(strdata[3]);
                                }
                                int newVer = Convert.ToInt32(strdata[2]);
                                if (newVer > Info.Ver)
                                {
                                    // Versions are integers with one implied decimal place, so 51
                                    // displays as 5.1; choosing OK opens the download page for
                                    // this Soft number.
                                    string newVerText = newVer.ToString().Insert(newVer.ToString().Length - 1, ".");
                                    DialogResult dr = MessageBox.Show(Info.SoftName + "已有新版本  Ver" + newVerText + ",你是否要更新到最新版本?", "新版本提示", MessageBoxButtons.OKCancel);
                                    if (dr == DialogResult.OK)
                                    {
                                        Process.Start("http://updates.example/softdown/?DoType=SoftDown&Soft=" + Info.Soft.ToString());
                                    }
                                }
                                break;
                            }
                        }
                        Thread.Sleep(5000*(i+1));
                    }            
                }
            }
            catch { }
        }
        /// <summary>
        /// 注册
        /// </summary>
        /// <returns>是否成功</returns>
        private bool SetReg()
        {
            try
            {
                // CreateSubKey opens or creates each level, so this also works on a first run.
                // Computer goes on the parent key, shared by every Name, and the other three
                // values go under the subkey named after Info.Name. StartDate is stored as decimal
                // text to match Convert.ToInt64 in Check. Any exception returns false, and every
                // caller ignores the result.
                RegistryKey reg = Registry.LocalMachine.CreateSubKey("SOFTWARE");
                RegistryKey reg1 = reg.CreateSubKey("RalnoRa");
                RegistryKey reg2 = reg1.CreateSubKey(Info.Name);
                reg1.SetValue("Computer", Info.Computer, RegistryValueKind.String);
                reg2.SetValue("MacCode", Info.MacCode, RegistryValueKind.String);
                reg2.SetValue("RegCode", Info.RegCode, RegistryValueKind.String);
                reg2.SetValue("StartDate", Info.StartDate.ToString(), RegistryValueKind.String);
                return true; 
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 写入文件
        /// </summary>
        /// <returns></returns>
        private bool SetFile()
        {
            // The line order must match the indexes Check reads: Computer, machine code,
            // registration code, start date, current date (read back next run as LastDate) and use
            // count. StreamWriter errors are not caught here and reach the caller.
            string FilePath = Environment.SystemDirectory + @"\regedit" + Info.Soft.ToString() + ".sys";
            using (StreamWriter sw = new StreamWriter(FilePath))
            {
                sw.WriteLine(Info.Computer);
                sw.WriteLine(Info.MacCode);
                sw.WriteLine(Info.RegCode);
                sw.WriteLine(Info.StartDate.ToString());
                sw.WriteLine(Info.CurDate.ToString());
                sw.WriteLine(Info.UseCount.ToString());
                sw.Close();
            }
            return File.Exists(FilePath);
        }
        /// <summary>
        /// 获取机器序列号
        /// </summary>
        /// <returns>机器序列号</returns>
        private string GetCode()
        {
            // Hard is never assigned. The raw string is therefore the first IP-enabled adapter's
            // MAC without colons followed by every processor's ProcessorId, and a failed WMI query
            // contributes nothing.
            string Mac = ""; //Mac地址
            string Cpu = ""; //CPU
            string Hard = ""; //硬盘
            try
            {
                ManagementClass MC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection collectionO = MC.GetInstances(); 
                foreach (ManagementObject a in collectionO)
                {
                    if ((bool)a["IPEnabled"])
                    {
                        Mac += a["MacAddress"].ToString().Replace(":", "");
                        break;
                    }
                }
            }
            catch { }
            try
            {
                ManagementClass cimobject = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = cimobject.GetInstances();
                ManagementObject a;
                foreach (ManagementObject b in moc)
                {
                    a = b;
                    Cpu += a.Properties["ProcessorId"].Value.ToString();
                }
            }
            catch { }
            // The raw string is forced to 22 characters, and its original length is appended after
            // Soft as a two-digit tag capped at 99. E.g. Soft 3 with a 12-character MAC and a
            // 16-character processor ID gives length 28: it is truncated to 22 and the prefix is
            // "328".
            string reg = Mac + Cpu + Hard;
            string md5 = Info.Soft.ToString();
            int code = reg.Length;
            if (code > 99)
            {
                reg = reg.Substring(0, 22);
                md5 += "99";
            }
            else if (code > 22)
            {
                reg = reg.Substring(0, 22);
                md5 += code.ToString();
            }
            else if (code == 22)
            {
                md5 += code.ToString();
            }
            else if (code > 9)
            {
                // Shorter strings are padded from the millisecond and two FILETIME values, at
                // least 36 digits in all, so padded codes differ from run to run.
                string id = DateTime.Now.Millisecond.ToString() + DateTime.Now.ToFileTimeUtc() + DateTime.Now.ToFileTimeUtc();
                reg += id.Substring(0, 22 - code);
                md5 += code.ToString();
            }
            else if (code > 0)
            {
                string id = DateTime.Now.Millisecond.ToString() + DateTime.Now.ToFileTimeUtc() + DateTime.Now.ToFileTimeUtc();
                reg += id.Substring(0, 22 - code);
                md5 += "0" + code.ToString();
            }
            else
            {
                string id = DateTime.Now.Millisecond.ToString() + DateTime.Now.ToFileTimeUtc() + DateTime.Now.ToFileTimeUtc();
                reg += id.Substring(0, 22);
                md5 += "00";
            }
            // Info.Computer keeps the 22-character raw string. The returned machine code is the
            // prefix followed by JiaMi of that string, one digit per character.
            Info.Computer = reg;
            md5 += JiaMi(reg);
            return md5;
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <returns></returns>
        private string Md5()
        {
            // The expected registration code is JiaMi of the possibly shortened MacCode property.
            // If that is shorter than 25, it is extended with the tail of the full Info.MacCode
            // starting at the same position.
            string md5 = JiaMi(MacCode);
            int code = md5.Length;
            if (code < 25)
            {
                md5 += Info.MacCode.Substring(code);
            }
            return md5;
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str">需要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        private string JiaMi(string str)
        {
            // Each character becomes a digit drawn from a pool that depends only on Soft and the
            // input. D1 collects printable ASCII codes (32 to 126) read from digits of the sine
            // and cosine of a running angle d. D2 records, for each input character in order, the
            // D1 position where its code was found.
            int i = 0;
            double d = Math.Sin(Info.Soft + Math.PI);
            Dictionary<int, int> D1 = new Dictionary<int, int>();
            Dictionary<int, int> D2 = new Dictionary<int, int>();
            Dictionary<int, int> T = new Dictionary<int, int>();
            // Each pass adds more codes to D1 and matches as many input characters as it can. d
            // then advances by e so the next pass yields different digits.
            while (i < str.Length)
            {
                int s0 = str[i];
                if (!T.ContainsKey(s0)) T.Add(s0, 0);
                // The absolute sine and cosine are scaled by 10^17 and cut to long, and their
                // decimal texts are joined into s1.
                string s1 = Convert.ToString((long)(Math.Abs(Math.Sin(d) * 100000000000000000)));
                s1 += Convert.ToString((long)(Math.Abs(Math.Cos(d) * 100000000000000000)));
                // Stopping three digits before the end keeps the three-digit read in range. Two
                // digits are read first, and values under 32 are widened to three: digits 45 give
                // 45 directly, while 12 followed by 3 gives 123. Only results from 32 to 126 join
                // D1.
                for (int j = 0; j < s1.Length - 3; j++)
                {
                    string s2 = s1.Substring(j, 2);
                    int ss = Convert.ToInt16(s2);
                    if (ss < 32)
                    {
                        s2 = s1.Substring(j, 3);
                        ss = Convert.ToInt16(s2);
                    }
                    if (ss > 31 && ss < 127) D1.Add(D1.Count, ss);
                }
                // T holds the next D1 position to test for each character code, so a character's
                // search resumes where it stopped. On a match the position is recorded and the
                // next character is taken; the pass ends when the pool is used up or the string
                // ends.
                while (T[s0] < D1.Count)
                {
                    if (s0 == D1[T[s0]])
                    {
                        D2.Add(D2.Count, T[s0]);
                        if (++i == str.Length) break;
                        s0 = str[i];
                        if (!T.ContainsKey(s0)) T.Add(s0, 0);
                    }
                    T[s0]++;
                }
                d += Math.E;
            }
            // s3 is the pool written as decimal text, two or three digits per code. Each recorded
            // position k picks the digit at index k of s3, which always exists because s3 has at
            // least two digits per D1 entry. An empty input gives an empty string.
            string s3 = "", s4 = "";
            foreach (int k in D1.Values)
            {
                s3 += k.ToString();
            }
            foreach (int k in D2.Values)
            {
                s4 += s3.Substring(k, 1);
            }
            return s4;
        }
        /// <summary>
        /// 检查注册表数据
        /// </summary>
        /// <param name="data">注册表数据</param>
        /// <returns>是否正确</returns>
        private bool CheckReg(ref Dictionary<int,string> data)
        {
            // CreateSubKey opens or creates the keys, so even this read creates empty keys on a
            // first run. Found values go under fixed indexes matching the file layout, and only a
            // full set of four counts as valid.
            RegistryKey reg = Registry.LocalMachine.CreateSubKey("SOFTWARE");
            RegistryKey reg1 = reg.CreateSubKey("RalnoRa");
            RegistryKey reg2 = reg1.CreateSubKey(Info.Name);
            if (CheckRegValue(reg1,"Computer"))
            {
                data.Add(0, reg1.GetValue("Computer").ToString());
            }
            if (CheckRegValue(reg2, "MacCode"))
            {
                data.Add(1, reg2.GetValue("MacCode").ToString());
            }
            if (CheckRegValue(reg2, "RegCode"))
            {
                data.Add(2, reg2.GetValue("RegCode").ToString());
            }
            if (CheckRegValue(reg2, "StartDate"))
            {
                data.Add(3, reg2.GetValue("StartDate").ToString());
            }
            if (data.Count == 4)
            {
                return true; 
            }
            else
            {
                return false; 
            }
        }
        /// <summary>
        /// 检查注册表
        /// </summary>
        /// <param name="Key">父对象</param>
        /// <param name="name">名称</param>
        /// <returns>是否存在</returns>
        private bool CheckRegKey(RegistryKey Key,string name)
        {
            bool b = false; 
            // A linear search of the subkey names using ordinal, case-sensitive string equality; a
            // key with no subkeys gives false.
            string[] strs = Key.GetSubKeyNames(); 
            for (int i = 0; i < strs.Length; i++)
            {
                 
                string str = strs[i]; 
                if (str == name)
                {
                    b = true; 
                    break; 
                }
            }
            return b; 
        }
        /// <summary>
        /// 检查注册值
        /// </summary>
        /// <param name="Key">父对象</param>
        /// <param name="name">名称</param>
        /// <returns>是否存在</returns>
        private bool CheckRegValue(RegistryKey Key, string name)
        {
            bool b = false;
            // The same search over value names, so CheckReg calls GetValue only for names that
            // exist.
            string[] strs = Key.GetValueNames();
            for (int i = 0; i < strs.Length; i++)
            {
                string str = strs[i];
                if (str == name)
                {
                    b = true;
                    break;
                }
            }
            return b;
        }
        /// <summary>
        /// 检查文件数据
        /// </summary>
        /// <param name="data">文件数据</param>
        /// <returns>是否正确</returns>
        private bool CheckFile(ref Dictionary<int,string> data)
        {
            // This is the same path SetFile writes: one file per Soft number in the system
            // directory.
            string FilePath = Environment.SystemDirectory + @"\regedit" + Info.Soft.ToString() + ".sys";
            return ReadFile(FilePath,ref data);
        }
        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="FilePath">文件路径</param>
        /// <param name="data">数据</param>
        /// <returns>是否成功</returns>
        private bool ReadFile(string FilePath,ref Dictionary<int,string> data)
        {
            if (File.Exists(FilePath))
            {
                try
                {
                    // Lines are added under consecutive indexes starting at the current count, so
                    // a fresh dictionary gets keys 0 to n-1 in file order. An existing empty file
                    // still returns true, and a read error returns false, keeping any lines
                    // already added.
                    using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("GB2312")))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            data.Add(data.Count, line);
                        }
                        sr.Close();
                        return true;
                    }
                }
                catch { }  
            }
            return false;
        }
    }
}
