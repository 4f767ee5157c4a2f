namespace Zalvorio.Common
{
    /// <summary>
    /// 排序方向。Ascending 与 Forward 同值（按名称升序），Descending 为逆序。
    /// </summary>
    public enum Direction
    {
        Forward = 0,
        Ascending = Forward,
        Descending = 1
    }
}
