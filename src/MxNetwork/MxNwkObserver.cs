/*
 * Base observer classes that the networking layer calls back into. The listener and connecter
 * observers hold a handle to their owner and report start-up failures, returning true unless
 * overridden. The channel observer writes connects and disconnects to the console. It routes every
 * received packet through the network manager's job dispatcher, where a static method sorts the
 * packet by its header type into the message, request or ack submit path.
 */
using System;

namespace MxNetwork
{
    public class MxNwkObsListener
    {
        protected MxNwkListener m_hListener;
        public MxNwkObsListener()
        {
            m_hListener = null;
        }

        /// <summary>
        /// Called by MxNwkListener.Create when binding or listening fails; Create does not use the
        /// return value.
        /// </summary>
        public virtual Boolean OnListenFailed()
        {
            return true;
        }

        public MxNwkListener Handle
        {
            get { return m_hListener; }
            set { m_hListener = value; }
        }
    }

    public class MxNwkObsConnecter
    {
        protected MxNwkConnecter m_hConnecter;
        public MxNwkObsConnecter()
        {
            m_hConnecter = null;
        }

        /// <summary>
        /// Called by the connecter after its tenth failed attempt in a row.
        /// </summary>
        public virtual Boolean OnConnectFailed()
        {
            return true;
        }

        /// <summary>
        /// Read by the connecter to fill ConnectorID on the channel description.
        /// </summary>
        public MxNwkConnecter Handle
        {
            get { return m_hConnecter; }
            set { m_hConnecter = value; }
        }
    }

    public class MxNwkObsChannel
    {
        public MxNwkObsChannel()
        {

        }

        public virtual Boolean OnConnected(Int32 hChannel,
                                            UInt32 LocalType, UInt32 LocalID,
                                            UInt32 RemoteType, UInt32 RemoteID, String IP)
        {
            Console.WriteLine("On connected, ChannelID:{0}, LocalType:{1}, LocalID:{2}, RemoteType:{3}, RemoteID:{4}, RemoteIP:{5}",
                            hChannel,
                            LocalType,
                            LocalID,
                            RemoteType,
                            RemoteID,
                            IP);
            return true;
        }

        public virtual Boolean OnDisConnected(Int32 hChannel, int ErrorCode,
                                            UInt32 LocalType, UInt32 LocalID,
                                            UInt32 RemoteType, UInt32 RemoteID, String IP)
        {
            Console.WriteLine("On disConnected, ChannelID:{0}, LocalType:{1}, LocalID:{2}, RemoteType:{3}, RemoteID:{4}, RemoteIP:{5}",
                            hChannel,
                            LocalType,
                            LocalID,
                            RemoteType,
                            RemoteID,
                            IP);
            return true;
        }

        /// <summary>
        /// The default does nothing with sent packets.
        /// </summary>
        public virtual Boolean OnSendPacket(Int32 hChl, MxNwkPacket pPkt)
        {

            return true;
        }

        /// <summary>
        /// Runs as a job rather than in the receive callback. The type it switches on is byte 7 of
        /// the packet header.
        /// </summary>
        static void MxAsynDispatchPacket(Object o)
        {
            MxNwkPacket pPkt = (MxNwkPacket)o;

            // NPT_DEFAULT and any unknown type match no case, so such packets are dropped.
            switch ((MxNwkPacket.MxNwkPacketType)pPkt.GetPacketType())
            {
                case MxNwkPacket.MxNwkPacketType.NPT_MESSAGE:
                    {
                        MxNetworkManager.GetInstance().SubmitMsg(pPkt);
                    }
                    break;
                case MxNwkPacket.MxNwkPacketType.NPT_REQUEST:
                    {
                        MxNetworkManager.GetInstance().SubmitRequest(pPkt);
                    }
                    break;
                case MxNwkPacket.MxNwkPacketType.NPT_ACK:
                    {
                        MxNetworkManager.GetInstance().SubmitAck(pPkt);
                    }
                    break;
            }

        }

        /// <summary>
        /// Returns as soon as the packet is queued, so the receive path never waits for submit
        /// handlers.
        /// </summary>
        public virtual Boolean OnRecvPacket(Int32 hChl, MxNwkPacket pPkt)
        {
            MxNetworkManager.GetInstance().DispatchJob(MxAsynDispatchPacket, pPkt);
            return true;
        }

    };
}
