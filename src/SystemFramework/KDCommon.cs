/*
 * Static helpers for a Windows Forms client: fixed-caption message boxes, string reads and writes
 * in the registry, install-path lookups that fall back to the system folder, launching external
 * programs, and filling SQL templates. ParseSQL is the most involved. It replaces each distinct
 * {...} placeholder with a value from the filterValues table, using ParseString to pick one
 * key=value pair out of a comma-separated entry. It can then run an embedded check query to choose
 * between two alternative SQL texts. The class holds no state, so its methods can be called in any
 * order.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using Kingdee.ERP.BI.Data;
using Kingdee.ERP.BI.Common;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Kingdee.BOS.SystemFramework;

namespace Kingdee.ERP.BI.MC.SystemFramework
{
	/// <summary>
	/// 公共类
	/// </summary>
	public class KDCommon
	{
		public KDCommon()
		{
		}        
        public static void Message(string info)
        {
            // Information icon with an OK button only; every message box from this class shows the
            // same caption.
            MessageBox.Show(info,"金蝶提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
        }
        /// <summary>
        /// Yes/No variant whose result the caller checks; the caller chooses the icon.
        /// </summary>
        public static DialogResult Message(string info,MessageBoxIcon messageboxicon)
        {
            return MessageBox.Show(info,"金蝶提示",MessageBoxButtons.YesNo,messageboxicon);
        }

        /// <summary>
        /// Stores the string under the current user's per-application registry key and closes the
        /// key at once, so each call opens it afresh.
        /// </summary>
        public static void WriteRegistry(string keyname,string  keyvalue) 
        {
            RegistryKey appKey = Application.UserAppDataRegistry;
            appKey.SetValue(keyname, keyvalue);
            appKey.Close();
            
        }

        public static string ReadRegistry(string keyname) 
        {
            //通过Application类中的UserAppDataRegistry读取指定键值
            string Ret = "";
            // Returns the empty string when the key or value is absent, because "" is passed as
            // the GetValue default; the using block disposes the key.
            using(RegistryKey appKey = Application.UserAppDataRegistry)
            {
                if (appKey != null)
                {
                    Ret = appKey.GetValue(keyname, "").ToString();
                }
            }
            return Ret;
         }
        
        public static string ReadRegistry(string keypath,string keyname)
        {
            string Ret = "";
            // Reads from a machine-wide subkey; OpenSubKey returns null when the path does not
            // exist, which also leaves the result as "".
            using(RegistryKey appKey = Registry.LocalMachine.OpenSubKey(keypath))
            {
                if (appKey != null)
                {
                    Ret = appKey.GetValue(keyname, "").ToString();
                }
            }
            return Ret;
        }
        public static string GetVersion()
        {
            // These four getters read different values from the same machine key and return "" for
            // any value that is missing.
            return ReadRegistry("SOFTWARE\\Kingdee\\KDWAREHOUSE", "PRODUCTVERSION");
        }
        public static string GetOwner()
        {
            return ReadRegistry("SOFTWARE\\Kingdee\\KDWAREHOUSE","RegisteredOwner");
        }

        public static string GetOrganization()
        {
            return ReadRegistry("SOFTWARE\\Kingdee\\KDWAREHOUSE", "RegisteredOrganization");
        }

        public static string GetSerialNO()
        {
            return ReadRegistry("SOFTWARE\\Kingdee\\KDWAREHOUSE", "SerialNO");
        }

        public static string GetKDSystemPath()
        {
            // Builds the install folder plus a KDSystem subfolder, adding a separator only when
            // the stored path lacks one: "C:\App\" and "C:\App" both give "C:\App\KDSystem".
            string sPath = "";
            try
            {
                string Key = "SOFTWARE\\KINGDEE\\KDPRODUCT";
                RegistryKey RK = Registry.LocalMachine;

                // If the key is missing, OpenSubKey returns null and the next call throws; the
                // catch turns that into the same system-folder fallback as a null value.
                RK = RK.OpenSubKey(Key);
                object buff = RK.GetValue("Path");
                if (buff != null)
                {
                    if (buff.ToString().EndsWith("\\"))
                        sPath = buff.ToString() + "KDSystem";                        
                    else
                        sPath = buff.ToString() + "\\KDSystem";                                                
                }
                else
                {                    
                    sPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                }
            }
            catch
            {                
                sPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            return sPath;
        }
        public static string GetKDServerPath()
        {
            // Returns the stored server path without one trailing backslash, so "D:\Srv\" becomes
            // "D:\Srv"; a missing key or value falls back to the system folder, as in
            // GetKDSystemPath.
            string sPath = "";
            string Path = "";
            try
            {
                string Key = "SOFTWARE\\KINGDEE\\KDSERVER";
                RegistryKey RK = Registry.LocalMachine;

                RK = RK.OpenSubKey(Key);
                object buff = RK.GetValue("Path");
                if (buff != null)
                {
                    if (buff.ToString().EndsWith("\\"))
                    {
                        Path = buff.ToString();
                        sPath = Path.Remove(Path.Length - 1, 1);
                    }
                    else
                    {
                        sPath = buff.ToString();
                    }
                }
                else
                {
                    sPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                }
            }
            catch
            {
                sPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            return sPath;
        }
        
        public static void OpenUrl(string sUrl)
        {

            try
            {
                // Starts the browser with the URL as its argument; a launch failure is shown in a
                // message box instead of reaching the caller.
                Process.Start("IExplore.exe", sUrl);
            }
            catch (Exception e)
            {
                Message(e.Message);
            }
        }
        /// <summary>
        /// 判断是否为数仓数据库
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <returns></returns>
        public static bool IsDWDataBase(BIConnectionInfo connectionInfo)
        {
            DataTable dt = null;
            try
            {
                // The connection counts as a warehouse database only when the profile table holds
                // an AnalysisServer row; zero rows or any failure, including a bad connection or a
                // missing table, yields false.
                string sql = "select top 1 * from TAdmin_SystemProfile where FKey='AnalysisServer'";
                DbUtils.RunSelectCommand(connectionInfo.ConnectionString, sql, ref dt);
                if (dt.Rows.Count == 0)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void StartSysInfo()
        {
            try
            {
                // Same launch-and-report pattern as OpenUrl, here for the system information tool.
                Process.Start("MsInfo32.exe");
            }
            catch (Exception e)
            {
                Message(e.Message);
            }
        }

        /// <summary>
        /// 解析参数字符串
        /// </summary>
        /// <param name="parseString">传入参数串</param>
        /// <param name="splitchar1">分割字符1</param>
        /// <param name="splitchar2">分割字符2</param>
        /// <param name="key">检索字段</param>
        /// <returns></returns>
        public static string ParseString(string parseString, char splitchar1, char splitchar2, string key)
        {
            // Splits the input on splitchar1 into pairs and each pair on splitchar2, then returns
            // the right side of the first pair whose trimmed left side equals key exactly,
            // case-sensitively; a null input or no match gives "". Example: ("YEAR=2008,LEVEL=3",
            // ',', '=', "LEVEL") returns "03".
            string strOut = "";
            if (parseString != null)
            {
                foreach (string parameter in parseString.Split(splitchar1))
                {
                    string[] sList = parameter.Split(splitchar2);
                    if (sList[0].Trim() == key)
                    {
                        strOut = sList[1];
                        //若是先查询年登记的会计期间，xxxx需要补全
                        if (key.ToUpper() == "LEVEL")
                        {
                            // For a LEVEL key, compared case-insensitively, the value gets a
                            // leading zero, so "3" becomes "03"; the value itself is not trimmed.
                            strOut = "0" + strOut;
                        }
                        break;
                    }
                }
            }
            else
            {
                strOut = "";
            }
            return strOut;
        }

        /// <summary>
        /// 解析SQL
        /// </summary>
        /// <param name="oldSQL">传入SQL</param>
        /// <param name="filterValues">过滤条件值</param>
        /// <param name="connnectionInfo">连接信息</param>
        /// <returns></returns>
        
        public static string ParseSQL(string oldSQL, Hashtable filterValues, BIConnectionInfo connnectionInfo)
        {
            string newSQL = oldSQL;
            MatchCollection matches;
            string[] resultMatch, filterName, filterAlias;
            int tmpInt;
            string filterKey;
            string errSql = "";
            ArrayList matchArray = new ArrayList();
            Regex r;

            // Collects each distinct {...} placeholder once, in order of first appearance; the
            // later Replace still swaps every occurrence of it.
            r = new Regex("{[^}]+}");//选出来所有的{*}
            matches = r.Matches(oldSQL);
            for (int i = 0; i < matches.Count; i++)
            {
                if (matchArray.IndexOf(matches[i].Value) < 0)
                {
                    matchArray.Add(matches[i].Value);
                }
            }

            resultMatch = new string[matchArray.Count];//{*}
            filterName = new string[matchArray.Count];//{*}对应的值
            for (int i = 0; i < matchArray.Count; i++)
            {
                resultMatch[i] = matchArray[i].ToString();
                filterAlias = resultMatch[i].Split('.');
                if (filterAlias.Length > 0)
                {
                    // The text before the first dot, without the brace, names the filterValues
                    // entry: for {Period.YEAR} the key is Period, and the entry is expected to be
                    // a list like "YEAR=2008,LEVEL=3".
                    filterKey = filterAlias[0].Replace("{", "");
                    filterName[i] = (string)filterValues[filterKey];
                    // Form {Alias.Field + n}: the field is picked from the list and n is added as
                    // an integer, with a leading zero. Example: {Period.LEVEL + 1} picks "03",
                    // then 3+1=4 gives "04". Both the value and n must parse as integers, or
                    // Int32.Parse throws.
                    if (resultMatch[i].IndexOf(" + ") > 0)
                    {
                        string[] tempArrayString = resultMatch[i].Split('+');
                        if (tempArrayString.Length == 2)
                        {
                            filterName[i] = ParseString(filterName[i], ',', '=',
                                tempArrayString[0].Substring(tempArrayString[0].IndexOf(".") + 1).Trim()
                                );
                            tmpInt = Int32.Parse(tempArrayString[1].Replace("}", "").Trim());
                            filterName[i] = "0" + Convert.ToString(Int32.Parse(filterName[i].Trim()) + tmpInt);
                        }
                    }
                    else if (filterAlias.Length == 1)
                    {
                        // Form {Alias} with no dot: the first lookup used a key still ending in
                        // "}", so the lookup is repeated with the brace removed and the whole
                        // entry is substituted.
                        filterName[i] = (string)filterValues[filterKey.Replace("}", "")];
                    }
                    else
                    {
                        // Form {Alias.Field}: the text after the first dot, without the brace, is
                        // the field; {Period.YEAR} with the list above gives "2008".
                        filterName[i] = ParseString(filterName[i], ',', '=',
                            resultMatch[i].Substring(resultMatch[i].IndexOf(".") + 1).Replace("}", "").Trim()
                            );
                    }
                }
            }

            for (int i = 0; i < resultMatch.Length; i++)
            {
                // A placeholder whose value resolved to null is simply removed, because
                // String.Replace treats a null replacement as empty.
                newSQL = newSQL.Replace(resultMatch[i], filterName[i]);
            }
            if (newSQL.IndexOf("<C>") >= 0)
            {
                //<C>loginInfo是否为帐套数据源<CT>3=3<CT7>
                //<C>loginInfo是否为非帐套数据源<CF>5=3<CF7>
                try
                {
                    // The first <C>...</C> block holds a check query, cut out by dropping 3
                    // leading and 4 trailing characters. None of these blocks may contain a
                    // closing brace, because the patterns exclude it.
                    r = new Regex("<C>[^}]+</C>");
                    matches = r.Matches(newSQL);
                    errSql = matches[0].ToString().Substring(3, matches[0].ToString().Length - 7);
                    DataTable dt = null;
                    DbUtils.RunSelectCommand(connnectionInfo.ConnectionString, errSql, ref dt);
                    // If the check query returns rows, the whole SQL becomes the inner text of the
                    // <CT>...</CT> block, otherwise of the <CF>...</CF> block. Here 4 leading and
                    // 5 trailing characters are dropped, and everything outside that block is
                    // discarded.
                    if (dt.Rows.Count > 0)
                    {
                        r = new Regex("<CT>[^}]+</CT>");
                    }
                    else
                    {
                        r = new Regex("<CF>[^}]+</CF>");
                    }
                    matches = r.Matches(newSQL);
                    newSQL = matches[0].ToString().Substring(4, matches[0].ToString().Length - 9);
                }
                catch (Exception e)
                {
                    // A missing block, a failed query or any other error is rethrown with a fixed
                    // message, keeping the cause as the inner exception.
                    throw (new Exception("数据查询错误",e));
                }
            }
            // Tabs become spaces in the final SQL, whichever path was taken.
            return newSQL.Replace('\t', ' ');
        }
    }
}
