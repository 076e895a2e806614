namespace Mode
{
    /// <summary>
    /// 检查结果
    /// </summary>
    public class CheckResult
    {
        public enum CheckType { Bangumi, Movie }
    }
}
