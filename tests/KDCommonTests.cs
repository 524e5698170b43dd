/*
 * Tests KDCommon's message boxes, registry helpers, ParseString, ParseSQL substitution and program
 * launchers, plus WinUICommon.PrepareResources. Parallel runs are turned off for the assembly
 * because the tests share process state: the registry location, the PATH and KD_STUB_LOG
 * variables, and the open forms that Answer inspects. Answer closes a dialog from a WinForms timer
 * while the call under test blocks in it. StartStandIn runs a launcher twice: first with an empty
 * PATH to capture the error box, then with stubs on PATH to read the report.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.ERP.BI.MC.SystemFramework.Tests
{
    public class KDCommonTests
    {
        static KDCommonTests()
        {
            //HKLM放在本次运行的临时目录
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetTempPath() + Guid.NewGuid());
        }

        /// <summary>
        /// 提示框出现后记下标题和按钮，以指定的结果关闭；没有提示框时返回null
        /// </summary>
        private static string Answer(DialogResult answer, Action show)
        {
            // Stays null unless the timer ticks. The timer can only tick while show() runs a
            // message loop, such as a modal dialog.
            string seen = null;
            Timer timer = new Timer();
            timer.Tick += delegate
            {
                timer.Stop();
                // The first open form is taken as the dialog under test.
                Form box = Application.OpenForms[0];
                seen = box.Text;
                foreach (Control control in box.Controls)
                {
                    seen += "|" + control.Text;
                }
                // Setting DialogResult closes the modal form and becomes the value that show()
                // receives; in MessageReturnsAnswer that value is No.
                box.DialogResult = answer;
            };
            timer.Start();
            show();
            timer.Stop();
            return seen;
        }

        [Fact]
        public void MessageShowsNotice()
        {
            Assert.Equal("金蝶提示|OK", Answer(DialogResult.OK, delegate { KDCommon.Message("完成"); }));
        }

        [Fact]
        public void MessageReturnsAnswer()
        {
            DialogResult result = DialogResult.None;
            // A question icon is expected to give Yes and No buttons, and the chosen button is
            // expected as the return value.
            Assert.Equal("金蝶提示|Yes|No", Answer(DialogResult.No, delegate { result = KDCommon.Message("继续？", MessageBoxIcon.Question); }));
            Assert.Equal(DialogResult.No, result);
        }

        [Fact]
        public void UserSettingRoundTrip()
        {
            string value = Guid.NewGuid().ToString();
            KDCommon.WriteRegistry("KDTestSetting", value);
            Assert.Equal(value, KDCommon.ReadRegistry("KDTestSetting"));
            // A value that was never written reads as an empty string, not null.
            Assert.Equal("", KDCommon.ReadRegistry("KDTestNeverWritten"));
        }

        [Fact]
        public void RegistrationValues()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Kingdee\\KDWAREHOUSE");
            key.SetValue("PRODUCTVERSION", "5.1");
            key.SetValue("RegisteredOwner", "张三");
            key.SetValue("RegisteredOrganization", "金蝶");
            key.SetValue("SerialNO", "KD-001");
            Assert.Equal("5.1", KDCommon.GetVersion());
            Assert.Equal("张三", KDCommon.GetOwner());
            Assert.Equal("金蝶", KDCommon.GetOrganization());
            Assert.Equal("KD-001", KDCommon.GetSerialNO());
            // With a key path and a value name, a missing key is expected to read as an empty
            // string.
            Assert.Equal("", KDCommon.ReadRegistry("SOFTWARE\\Kingdee\\NoSuchKey", "Path"));
        }

        [Fact]
        public void InstallFolders()
        {
            // Runs with and without a trailing backslash, and both must give the same paths.
            // KDSystem is appended to the product path, and the server path comes back without the
            // backslash.
            foreach (string end in new string[] { "\\", "" })
            {
                Registry.LocalMachine.CreateSubKey("SOFTWARE\\KINGDEE\\KDPRODUCT").SetValue("Path", "C:\\Kingdee" + end);
                Registry.LocalMachine.CreateSubKey("SOFTWARE\\KINGDEE\\KDSERVER").SetValue("Path", "D:\\KDServer" + end);
                Assert.Equal("C:\\Kingdee\\KDSystem", KDCommon.GetKDSystemPath());
                Assert.Equal("D:\\KDServer", KDCommon.GetKDServerPath());
            }
            //没有键或没有Path值时取系统目录
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The product key is removed entirely, while the server key keeps existing with only
            // its Path value deleted, so each getter covers a different fallback case.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\KINGDEE\\KDPRODUCT");
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\KINGDEE\\KDSERVER").DeleteValue("Path");
            Assert.Equal(system, KDCommon.GetKDSystemPath());
            Assert.Equal(system, KDCommon.GetKDServerPath());
        }

        [Fact]
        public void ParseStringFindsValue()
        {
            // The space before PERIOD checks that a space after the separator still matches the
            // key.
            string parameters = "YEAR=2026, PERIOD=11,LEVEL=3";
            Assert.Equal("11", KDCommon.ParseString(parameters, ',', '=', "PERIOD"));
            // 3 comes back as 03 while 11 stays as it is: values are expected with two digits.
            Assert.Equal("03", KDCommon.ParseString(parameters, ',', '=', "LEVEL"));
            Assert.Equal("", KDCommon.ParseString(parameters, ',', '=', "ORG"));
            // A missing key and null input both give an empty string.
            Assert.Equal("", KDCommon.ParseString(null, ',', '=', "YEAR"));
        }

        [Fact]
        public void ParseSQLFillsFilterValues()
        {
            Hashtable filterValues = new Hashtable();
            filterValues["F"] = "YEAR=2026,PERIOD=11";
            filterValues["ORG"] = "KD";
            string sql = "FYear={F.YEAR}\tand FPeriod={F.PERIOD + 1} and FOrg='{ORG}' or '{ORG}'";
            // The tab becomes a space, {F.PERIOD + 1} with PERIOD=11 becomes 012, and every {ORG}
            // is replaced. Null connection info is enough when there is no <C> part.
            Assert.Equal("FYear=2026 and FPeriod=012 and FOrg='KD' or 'KD'", KDCommon.ParseSQL(sql, filterValues, null));
        }

        /// <summary>
        /// 找不到程序时出现提示框；stubs/在PATH上时返回替身的报告
        /// </summary>
        private static string StartStandIn(Action start)
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            string log = Path.GetTempFileName();
            // With nothing on PATH the launch fails, so the error box appears and Answer records
            // it.
            Environment.SetEnvironmentVariable("PATH", "/nonexistent");
            string seen = Answer(DialogResult.OK, start);
            Environment.SetEnvironmentVariable("KD_STUB_LOG", log);
            // Puts the stubs folder, four levels above the test output, first on PATH, and names
            // the log file the report is read from.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs:") + path);
            // Once the program is found, no dialog should appear, so Answer returns null.
            Assert.Null(Answer(DialogResult.OK, start));
            // The launched program runs on its own, so this waits up to 50 × 100 ms = 5 s for the
            // log to get content.
            for (int i = 0; i < 50 && new FileInfo(log).Length == 0; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal("金蝶提示|OK", seen);
            return File.ReadAllText(log);
        }

        [Fact]
        public void OpenUrlStartsBrowser()
        {
            Assert.Contains("open http://kd/bi", StartStandIn(delegate { KDCommon.OpenUrl("http://kd/bi"); }));
        }

        [Fact]
        public void StartSysInfoStartsSystemInformation()
        {
            Assert.Contains("MsInfo32.exe stand-in: " + Environment.MachineName, StartStandIn(KDCommon.StartSysInfo));
        }

        [Fact]
        public void PrepareResourcesInSimplifiedChinese()
        {
            // zh-CHS is the older .NET culture name for Simplified Chinese.
            Assert.Equal("zh-CHS", WinUICommon.PrepareResources(typeof(KDCommon)).Culture.Name);
        }
    }
}
