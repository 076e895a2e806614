/*
 * A reply carrying an int Code, a message and string Data.
 */
namespace Mode
{
    /// <summary>
    /// 服务器返回数据
    /// </summary>
    public class ReturnData
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public string Data { get; set; }
    }
}
