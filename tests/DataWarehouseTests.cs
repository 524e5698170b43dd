using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Kingdee.ERP.BI.Common;
using Xunit;

namespace Kingdee.ERP.BI.MC.SystemFramework.Tests
{
    /// <summary>
    /// 两个SQL Server替身：数仓数据库和非数仓数据库
    /// </summary>
    public class Databases : IDisposable
    {
        public string Warehouse;
        public string Other;
        private List<Process> _servers = new List<Process>();

        public Databases()
        {
            Warehouse = Start("<DW><TAdmin_SystemProfile><FKey>AnalysisServer</FKey><FValue>olap</FValue></TAdmin_SystemProfile></DW>");
            Other = Start("<DB><TAdmin_SystemProfile><FKey>Version</FKey><FValue>5.1</FValue></TAdmin_SystemProfile></DB>");
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private string Start(string xml)
        {
            string data = Path.GetTempFileName();
            File.WriteAllText(data, xml);
            int port = FreePort();
            ProcessStartInfo info = new ProcessStartInfo("mono", "SqlServer.exe " + port + " " + data);
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process server = Process.Start(info);
            _servers.Add(server);
            server.StandardOutput.ReadLine();
            return "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa;Connect Timeout=5";
        }

        public void Dispose()
        {
            foreach (Process server in _servers)
            {
                server.Kill();
            }
        }
    }

    public class DataWarehouseTests : IClassFixture<Databases>
    {
        private Databases _databases;

        public DataWarehouseTests(Databases databases)
        {
            _databases = databases;
        }

        private static BIConnectionInfo Connect(string connectionString)
        {
            BIConnectionInfo connectionInfo = new BIConnectionInfo();
            connectionInfo.ConnectionString = connectionString;
            WinUICommon.SetConnectionInfo(connectionInfo);
            return WinUICommon.ConnectionInfo;
        }

        [Fact]
        public void IsDWDataBaseLooksForAnalysisServer()
        {
            Assert.True(KDCommon.IsDWDataBase(Connect(_databases.Warehouse)));
            Assert.False(KDCommon.IsDWDataBase(Connect(_databases.Other)));
            Assert.False(KDCommon.IsDWDataBase(Connect("Data Source=127.0.0.1," + Databases.FreePort() + ";Connect Timeout=1")));
        }

        [Fact]
        public void ParseSQLConditionalRunsCheck()
        {
            Hashtable filterValues = new Hashtable();
            filterValues["F"] = "KEY=AnalysisServer";
            string sql = "<C>select top 1 FKey from TAdmin_SystemProfile where FKey='{F.KEY}'</C><CT>select 1</CT><CF>select 0</CF>";
            Assert.Equal("select 1", KDCommon.ParseSQL(sql, filterValues, Connect(_databases.Warehouse)));
            Assert.Equal("select 0", KDCommon.ParseSQL(sql, filterValues, Connect(_databases.Other)));
            Exception error = Assert.Throws<Exception>(delegate { KDCommon.ParseSQL("<C>select * from TNoSuchTable</C><CT>1</CT><CF>0</CF>", filterValues, Connect(_databases.Warehouse)); });
            Assert.Equal("数据查询错误", error.Message);
        }
    }
}
