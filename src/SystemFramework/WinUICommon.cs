/*
 * Keeps one connection shared by the whole process: SetConnectionInfo stores it in a static field,
 * and ConnectionInfo returns it, which is null until set. The private constructor leaves only
 * static use.
 */
using System;
using Kingdee.ERP.BI.Common;
using Kingdee.BOS.SystemFramework;
using System.Globalization;



namespace Kingdee.ERP.BI.MC.SystemFramework
{
    public class WinUICommon
    {
        private WinUICommon()
        {
        }
        private static BIConnectionInfo _connectionInfo;

        public static void SetConnectionInfo(BIConnectionInfo biConnectionInfo)
        {
            _connectionInfo = biConnectionInfo;
        }

        public static BIConnectionInfo ConnectionInfo
        {
            get { return _connectionInfo; }
        }

        public static ResourcesCollection PrepareResources(Type typeinfo)
        {
            ResourcesCollection c = new ResourcesCollection(typeinfo);
            // Resources always resolve in the Simplified Chinese culture.
            c.Culture = new CultureInfo("zh-chs");
            return c;
        }
    }
}
