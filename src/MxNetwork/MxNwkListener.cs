/*
 * Accepts incoming TCP connections and turns each one into a server-side MxNwkChannel.
 * MxNwkListenerDesc holds the address, port, encryption switch and local identity. Create binds
 * and listens, then posts 50 asynchronous accepts. Each completion in AcceptEnd posts a
 * replacement before finishing its own accept, which keeps 50 accepts pending. It then builds a
 * channel description from the accepted socket and passes it to CreateChannel, which starts
 * receiving and registers the channel with the network manager. Dispose closes the listening
 * socket, which ends every pending accept.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace MxNetwork
{
    /// <summary>
    /// Plain settings holder whose encryption switch and local identity are copied into every
    /// accepted channel's description.
    /// </summary>
    public class MxNwkListenerDesc
    {
        public String m_IP;
        public Int32 m_Port;
        public Boolean m_IsEncrypt;
        public UInt32 m_LocalType;
        public UInt32 m_LocalID;
        public MxNwkListenerDesc(String IP, Int32 Port, Boolean IsEncrypt, UInt32 LocalType, UInt32 LocalID)
        {
            m_IP = IP;
            m_Port = Port;
            m_IsEncrypt = IsEncrypt;
            m_LocalType = LocalType;
            m_LocalID = LocalID;
        }
    }

    public class MxNwkListener : IDisposable
    {
        /// <summary>
        /// One delegate shared by every BeginAccept.
        /// </summary>
        readonly AsyncCallback m_onAccepted;

        // 监听者定义
        protected MxNwkListenerDesc m_Desc;
        protected MxNwkObsListener m_ObsListener;
        protected MxNwkObsChannel m_ObsChannel;

        protected Socket m_sockListener;
        public MxNwkListener()
        {
            m_onAccepted = AcceptEnd;
        }

        /// <summary>
        /// If Bind or Listen fails with SocketException, for example because the port is in use,
        /// OnListenFailed is called and Create returns false. IPAddress.Parse sits outside the try,
        /// so a malformed IP throws instead.
        /// </summary>
        public virtual Boolean Create(MxNwkListenerDesc Desc, MxNwkObsListener ObsListener, MxNwkObsChannel ObsChannel)
        {
            m_Desc = Desc;
            m_ObsListener = ObsListener;
            m_ObsChannel = ObsChannel;

            IPAddress ip = IPAddress.Parse(m_Desc.m_IP);
            IPEndPoint ep = new IPEndPoint(ip, m_Desc.m_Port);
            // Binds to the endpoint, then listens with a backlog of 50 connections waiting to be
            // accepted.
            try
            {
                //打开一个Socket，并指定地址族类型 为：IP协议，套接字类型 ：是字节流，传输协议：TCP
                m_sockListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                //绑定local节点
                m_sockListener.Bind(ep);
                //设置监听
                m_sockListener.Listen(50);
            }
            catch (SocketException)
            {
                Console.WriteLine("Can't open {0}!", ep.ToString());
                m_ObsListener.OnListenFailed();
                return false;
            }

            // 成功 
            Console.WriteLine("Start listen {0}!", ep.ToString());

            // 开始执行异步绑定监听（异步接收）
            for (Int32 i = 0; i < 50; i++)
            {
                // With 50 accepts posted up front, several connections can complete at once, each
                // in its own callback.
                PostAccept();
            }

            return true;
        }

        void AcceptEnd(IAsyncResult asyncResult)
        {
            Socket sockConnecter;
            try
            {
                // The replacement accept is posted before EndAccept. After Dispose, this call
                // throws ObjectDisposedException, which the catch turns into a quiet return.
                PostAccept();
                sockConnecter = m_sockListener.EndAccept(asyncResult);
            }
            catch (ObjectDisposedException)
            {
                // Dispose closed the listening socket; its pending accepts end here.
                return;
            }
            MxNwkChannelDesc pDesc = new MxNwkChannelDesc();
            pDesc.hChannel = MxNetworkManager.GetInstance().AssignChannelHandle();
            pDesc.Sock = sockConnecter;
            // The remote address is taken from the accepted socket's endpoint, as a string.
            pDesc.Remote = new MxNwkAddressIP(((sockConnecter.RemoteEndPoint as IPEndPoint).Address.ToString()));
            CreateChannel(pDesc);
        }

        /// <summary>
        /// No state object is passed because every accept completes back into the same listener.
        /// </summary>
        void PostAccept()
        {
            m_sockListener.BeginAccept(m_onAccepted, null);
        }

        /// <summary>
        /// The field is not cleared, so PostAccept in a late AcceptEnd still reaches the closed
        /// socket and throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (m_sockListener != null)
            {
                m_sockListener.Close();
            }
        }

        /// <summary>
        /// Server-side counterpart of the connecter's CreateChannel. RemoteType and RemoteID are
        /// left unset and this side sends no handshake packet. A failed Create disposes the
        /// channel; on success the channel joins the manager's temporary list.
        /// </summary>
        private Boolean CreateChannel(MxNwkChannelDesc pDesc)
        {
            MxNwkChannel pChl = new MxNwkChannel();
            pDesc.IsEncrypt = m_Desc.m_IsEncrypt;
            pDesc.LocalType = m_Desc.m_LocalType;
            pDesc.LocalID = m_Desc.m_LocalID;
            pDesc.IsClient = false;

            // 时间
            TimeSpan curTime = new TimeSpan(DateTime.Now.Ticks);
            // Seconds from DateTime's zero point in local time, computed the same way as on the
            // connecting side.
            pDesc.CreateTimeSec = (long)curTime.TotalSeconds;

            if (!pChl.Create(pDesc, m_ObsChannel))
            {
                pChl.Dispose();
                return false;
            }
            if (!pChl.FirstRecv())
            {
                return false;
            }

            // 临时管理
            MxNetworkManager.GetInstance().AddTmpChannel(pChl);

            return true;
        }
    }
}
