/*
 * Holds one connection string, which the example and tests pass to WinUICommon.SetConnectionInfo.
 */
namespace Kingdee.ERP.BI.Common
{
    /// <summary>
    /// BI连接信息
    /// </summary>
    public class BIConnectionInfo
    {
        private string _connectionString;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
    }
}
