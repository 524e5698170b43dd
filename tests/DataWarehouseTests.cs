/*
 * Runs IsDWDataBase and the <C>/<CT>/<CF> choice in ParseSQL against two SqlServer.exe processes.
 * The constructor starts both under mono for each test, and Dispose kills them. Each server reads
 * a temp XML file holding one TAdmin_SystemProfile row: FKey AnalysisServer for the warehouse
 * server and Version for the other. IsDWDataBase is expected to be true only where the
 * AnalysisServer row exists.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Kingdee.ERP.BI.Common;
using Xunit;

namespace Kingdee.ERP.BI.MC.SystemFramework.Tests
{
    /// <summary>
    /// 每个测试启动两个SQL Server替身：数仓和非数仓
    /// </summary>
    public class DataWarehouseTests : IDisposable
    {
        private Process[] _servers = new Process[2];
        private string _warehouse;
        private string _other;

        public DataWarehouseTests()
        {
            _warehouse = Start(0, "AnalysisServer");
            _other = Start(1, "Version");
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS choose a free port. The listener is stopped again so the server
            // process can bind that port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private string Start(int i, string key)
        {
            string data = Path.GetTempFileName();
            File.WriteAllText(data, "<DB><TAdmin_SystemProfile><FKey>" + key + "</FKey></TAdmin_SystemProfile></DB>");
            int port = FreePort();
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe") + " " + port + " " + data);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            _servers[i] = Process.Start(info);
            // The server prints this line only after its listener has started, so waiting for it
            // keeps the tests from connecting too early.
            _servers[i].StandardOutput.ReadLine();
            // The short Connect Timeout limits how long a failing connection attempt waits.
            return "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa;Connect Timeout=2";
        }

        public void Dispose()
        {
            _servers[0].Kill();
            _servers[1].Kill();
        }

        private static BIConnectionInfo Connect(string connectionString)
        {
            BIConnectionInfo connectionInfo = new BIConnectionInfo();
            connectionInfo.ConnectionString = connectionString;
            WinUICommon.SetConnectionInfo(connectionInfo);
            // Returns what WinUICommon gives back, so every test also goes through
            // SetConnectionInfo.
            return WinUICommon.ConnectionInfo;
        }

        [Fact]
        public void IsDWDataBaseLooksForAnalysisServer()
        {
            Assert.True(KDCommon.IsDWDataBase(Connect(_warehouse)));
            Assert.False(KDCommon.IsDWDataBase(Connect(_other)));
            // Nothing listens on a fresh FreePort port, so a failed connection is expected to give
            // false rather than throw.
            Assert.False(KDCommon.IsDWDataBase(Connect("Data Source=127.0.0.1," + FreePort() + ";Connect Timeout=1")));
        }

        [Fact]
        public void ParseSQLConditionalRunsCheck()
        {
            Hashtable filterValues = new Hashtable();
            filterValues["F"] = "KEY=AnalysisServer";
            string sql = "<C>select top 1 FKey from TAdmin_SystemProfile where FKey='{F.KEY}'</C><CT>select 1</CT><CF>select 0</CF>";
            // The warehouse data has a matching row, so <CT> is chosen; the other server finds no
            // row, so <CF> is chosen.
            Assert.Equal("select 1", KDCommon.ParseSQL(sql, filterValues, Connect(_warehouse)));
            Assert.Equal("select 0", KDCommon.ParseSQL(sql, filterValues, Connect(_other)));
            // Table T is not in the server's data, so the server returns an error. ParseSQL is
            // expected to throw a plain Exception with the message 数据查询错误, even with null filter
            // values.
            Assert.Equal("数据查询错误", Assert.Throws<Exception>(delegate { KDCommon.ParseSQL("<C>select * from T</C><CT>1</CT><CF>0</CF>", null, Connect(_warehouse)); }).Message);
        }
    }
}
