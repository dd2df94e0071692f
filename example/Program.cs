/*
 * Console front end for Reg. "reg CODE" checks a registration code and "get NAME EMAIL PAYTYPE"
 * requests one. On every run it then prints the message, version, machine code and use count, even
 * when the arguments match neither command.
 */
using System;
using LibReg;

namespace Example
{
    /// <summary>
    /// 示例宿主程序
    /// </summary>
    class Program
    {
        /// <summary>
        /// 启动时创建 Reg;reg CODE 注册,get NAME EMAIL PAYTYPE 获取注册码
        /// </summary>
        /// <param name="args">参数</param>
        [STAThread]
        static void Main(string[] args)
        {
            Reg reg = new Reg("示例软件", "Demo", 7, 50, 30, "vendor@localhost");
            if (args.Length == 2 && args[0] == "reg")
            {
                Console.WriteLine(reg.Check(args[1]) ? "注册成功" : "注册码不正确");
            }
            else if (args.Length == 4 && args[0] == "get")
            {
                reg.GetReg(args[1], args[2], args[3]);
            }
            Console.WriteLine(reg.RegMsg);
            Console.WriteLine("Ver: " + reg.Ver);
            Console.WriteLine("MacCode: " + reg.MacCode);
            Console.WriteLine("UseCount: " + reg.Info.UseCount);
        }
    }
}
