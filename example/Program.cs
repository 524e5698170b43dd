/*
 * Builds a BIConnectionInfo from the first command-line argument, or from a built-in local
 * connection string, and registers it with WinUICommon.SetConnectionInfo. It then calls KDCommon's
 * helpers one after another and prints each result to the console: the data warehouse check,
 * ParseString, ParseSQL, a registry write and read-back, registration values and install folders.
 * Last, it starts a browser and system information, prepares resources and shows two message
 * boxes. SetConnectionInfo comes first because the later calls pass WinUICommon.ConnectionInfo.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Kingdee.ERP.BI.Common;

namespace Kingdee.ERP.BI.MC.SystemFramework.Example
{
    /// <summary>
    /// 示例：BI客户端调用每项功能
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            BIConnectionInfo connectionInfo = new BIConnectionInfo();
            connectionInfo.ConnectionString = args.Length > 0 ? args[0] : "Data Source=127.0.0.1,14330;Initial Catalog=KDWarehouse;User ID=sa;Password=sa";
            WinUICommon.SetConnectionInfo(connectionInfo);
            Console.WriteLine("IsDWDataBase: " + KDCommon.IsDWDataBase(WinUICommon.ConnectionInfo));
            // KDCommonTests expects single-digit values to come back zero-padded, so this prints
            // 03.
            Console.WriteLine("ParseString LEVEL: " + KDCommon.ParseString("YEAR=2026,LEVEL=3", ',', '=', "LEVEL"));
            Hashtable filterValues = new Hashtable();
            filterValues["F"] = "YEAR=2026,PERIOD=11";
            // The <C> query is run on the connection: if it finds a row, the <CT> text is chosen,
            // otherwise the <CF> text. With PERIOD=11 the tests expect {F.PERIOD + 1} to become
            // 012 and the tab to become a space.
            Console.WriteLine("ParseSQL: " + KDCommon.ParseSQL("<C>select FValue from TAdmin_SystemProfile where FKey='AnalysisServer'</C><CT>select * from TCube where FYear={F.YEAR}\tand FPeriod={F.PERIOD + 1}</CT><CF>select * from TFact</CF>", filterValues, WinUICommon.ConnectionInfo));
            KDCommon.WriteRegistry("LastYear", "2026");
            Console.WriteLine("ReadRegistry LastYear: " + KDCommon.ReadRegistry("LastYear"));
            Console.WriteLine("Registration: " + KDCommon.GetVersion() + ", " + KDCommon.GetOwner() + ", " + KDCommon.GetOrganization() + ", " + KDCommon.GetSerialNO());
            Console.WriteLine("KDSystem: " + KDCommon.GetKDSystemPath() + "; KDServer: " + KDCommon.GetKDServerPath());
            KDCommon.OpenUrl("http://www.kingdee.com");
            KDCommon.StartSysInfo();
            // The tests expect zh-CHS here.
            Console.WriteLine("PrepareResources: " + WinUICommon.PrepareResources(typeof(Program)).Culture.Name);
            KDCommon.Message("示例已运行完毕");
            Console.WriteLine("Message: " + KDCommon.Message("是否继续？", MessageBoxIcon.Question));
        }
    }
}
