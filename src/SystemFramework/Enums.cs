namespace Kingdee.ERP.BI.MC.SystemFramework
{
    public enum ControlType
    {
        /// <summary>
        /// 透视表
        /// </summary>
        PivotTable = 1,
        /// <summary>
        /// 图表
        /// </summary>
        Chart = 2,
        /// <summary>
        /// 表格
        /// </summary>
        Grid = 3
    }

    /// <summary>
    /// Numbering starts at 1, so a zero or default ErrorType matches no named member.
    /// </summary>
    public enum ErrorType
    {
        error = 1,/* 错误的*/
        warn = 2,/* 警告的*/
        notice = 3,/* 正常的*/
        question = 4
    }
}
