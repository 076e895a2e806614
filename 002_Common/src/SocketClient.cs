/*
 * Talks to the helper over plain TCP with a fresh connection on each call. IsConnect only tests
 * that a connection opens, while NeedHelp sends one request line and returns the whole reply,
 * turning any failure into its fallback value.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Common
{
    /// <summary>
    /// 助手客户端: 请把 url 交给 PubliConfig.SocketAddress:SocketPort 上的助手, 由它按地区取回内容.
    /// 协议: 一行 "needBigVip\tprovinces\turl\n", 回答读到连接关闭为止.
    /// </summary>
    public static class SocketClient
    {
        /// <summary>助手是否可以连接</summary>
        public static bool IsConnect
        {
            get
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        // Wait(3000) gives false on timeout, so the probe lasts about three
                        // seconds at most; a refused connection throws from Wait and is reported
                        // as false.
                        return client.ConnectAsync(PubliConfig.SocketAddress, PubliConfig.SocketPort).Wait(3000) && client.Connected;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>请助手取回 url 的内容, 失败时为 ""</summary>
        public static string NeedHelp(string url, bool needBigVip, string provinces)
        {
            try
            {
                using (TcpClient client = new TcpClient(PubliConfig.SocketAddress, PubliConfig.SocketPort))
                using (NetworkStream stream = client.GetStream())
                {
                    // A read that stalls for 30 seconds throws, and "" is then returned, just as
                    // for an empty reply, so callers cannot tell the two apart.
                    client.ReceiveTimeout = 30000;
                    // A bool formats as True or False, so NeedHelp("u", true, "x") sends True, a
                    // tab, x, a tab, u and a newline.
                    byte[] request = Encoding.UTF8.GetBytes(string.Format("{0}\t{1}\t{2}\n", needBigVip, provinces, url));
                    stream.Write(request, 0, request.Length);
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
