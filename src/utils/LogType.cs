namespace Zalvorio.utils
{
    /// <summary>
    /// 日志类型，每种类型写入各自的日志文件
    /// </summary>
    public enum LogType
    {
        Print
    }
}
