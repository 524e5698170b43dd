using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Kingdee.ERP.BI.MC.SystemFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.ERP.BI.MC.SystemFramework.Tests
{
    public class KDCommonTests
    {
        static KDCommonTests()
        {
            //HKLM放在本次运行的临时目录
            string hive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", hive);
        }

        /// <summary>
        /// 提示框出现后记下标题和按钮，按下指定按钮
        /// </summary>
        public static string Answer(string button, Action show)
        {
            string seen = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                timer.Stop();
                Form box = Application.OpenForms[0];
                seen = box.Text;
                Button pressed = null;
                foreach (Control control in box.Controls)
                {
                    seen += "|" + control.Text;
                    if (control.Text == button)
                    {
                        pressed = (Button)control;
                    }
                }
                if (pressed != null)
                {
                    pressed.PerformClick();
                }
                else
                {
                    box.Close();
                }
            };
            timer.Start();
            show();
            return seen;
        }

        [Fact]
        public void MessageShowsNotice()
        {
            Assert.Equal("金蝶提示|OK", Answer("OK", delegate { KDCommon.Message("完成"); }));
        }

        [Fact]
        public void MessageReturnsAnswer()
        {
            DialogResult result = DialogResult.None;
            string seen = Answer("No", delegate { result = KDCommon.Message("继续？", MessageBoxIcon.Question); });
            Assert.Equal("金蝶提示|Yes|No", seen);
            Assert.Equal(DialogResult.No, result);
        }

        [Fact]
        public void UserSettingRoundTrip()
        {
            string value = Guid.NewGuid().ToString();
            KDCommon.WriteRegistry("KDTestSetting", value);
            Assert.Equal(value, KDCommon.ReadRegistry("KDTestSetting"));
            Assert.Equal("", KDCommon.ReadRegistry("KDTestNeverWritten"));
        }

        [Fact]
        public void RegistrationValues()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Kingdee\\KDWAREHOUSE"))
            {
                key.SetValue("PRODUCTVERSION", "5.1");
                key.SetValue("RegisteredOwner", "张三");
                key.SetValue("RegisteredOrganization", "金蝶");
                key.SetValue("SerialNO", "KD-001");
            }
            Assert.Equal("5.1", KDCommon.GetVersion());
            Assert.Equal("张三", KDCommon.GetOwner());
            Assert.Equal("金蝶", KDCommon.GetOrganization());
            Assert.Equal("KD-001", KDCommon.GetSerialNO());
            Assert.Equal("", KDCommon.ReadRegistry("SOFTWARE\\Kingdee\\KDWAREHOUSE", "NoSuchValue"));
            Assert.Equal("", KDCommon.ReadRegistry("SOFTWARE\\Kingdee\\NoSuchKey", "Path"));
        }

        private static void SetPath(string key, string path)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                rk.SetValue("Path", path);
            }
        }

        [Fact]
        public void InstallFolders()
        {
            SetPath("SOFTWARE\\KINGDEE\\KDPRODUCT", "C:\\Kingdee\\");
            SetPath("SOFTWARE\\KINGDEE\\KDSERVER", "D:\\KDServer\\");
            Assert.Equal("C:\\Kingdee\\KDSystem", KDCommon.GetKDSystemPath());
            Assert.Equal("D:\\KDServer", KDCommon.GetKDServerPath());
            SetPath("SOFTWARE\\KINGDEE\\KDPRODUCT", "C:\\Kingdee");
            SetPath("SOFTWARE\\KINGDEE\\KDSERVER", "D:\\KDServer");
            Assert.Equal("C:\\Kingdee\\KDSystem", KDCommon.GetKDSystemPath());
            Assert.Equal("D:\\KDServer", KDCommon.GetKDServerPath());
        }

        [Fact]
        public void InstallFoldersFallBackToSystem()
        {
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\KINGDEE\\KDPRODUCT", false);
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\KINGDEE\\KDSERVER").DeleteValue("Path", false);
            Assert.Equal(system, KDCommon.GetKDSystemPath());
            Assert.Equal(system, KDCommon.GetKDServerPath());
        }

        [Fact]
        public void ParseStringFindsValue()
        {
            string parameters = "YEAR=2026, PERIOD=11,LEVEL=3";
            Assert.Equal("11", KDCommon.ParseString(parameters, ',', '=', "PERIOD"));
            Assert.Equal("03", KDCommon.ParseString(parameters, ',', '=', "LEVEL"));
            Assert.Equal("", KDCommon.ParseString(parameters, ',', '=', "ORG"));
            Assert.Equal("", KDCommon.ParseString(null, ',', '=', "YEAR"));
        }

        [Fact]
        public void ParseSQLFillsFilterValues()
        {
            Hashtable filterValues = new Hashtable();
            filterValues["F"] = "YEAR=2026,PERIOD=11,LEVEL=3";
            filterValues["ORG"] = "KD";
            string sql = "select * from T where FYear={F.YEAR}\tand FPeriod={F.PERIOD + 1} and FLevel={F.LEVEL} and FOrg='{ORG}' or FOrg='{ORG}'";
            Assert.Equal("select * from T where FYear=2026 and FPeriod=012 and FLevel=03 and FOrg='KD' or FOrg='KD'",
                KDCommon.ParseSQL(sql, filterValues, null));
        }

        [Fact]
        public void PrepareResourcesInSimplifiedChinese()
        {
            Assert.Equal("zh-CHS", WinUICommon.PrepareResources(typeof(KDCommon)).Culture.Name);
        }
    }
}
