/*
 * Three observer base classes whose OnSubmit does nothing until overridden: one receives a message
 * packet, one a request, and one a request together with its ack and an MxToken.
 */
namespace MxNetwork
{
    public class MxMsgObserver
    {
        public MxMsgObserver()
        {

        }

        public virtual void OnSubmit(MxNwkPacket pMsg)
        {

        }
    }

    public class MxRequestObserver
    {
        public MxRequestObserver()
        {

        }

        public virtual void OnSubmit(MxNwkPacket pRequest)
        {

        }
    }

    public class MxAckObserver
    {
        public MxAckObserver()
        {

        }

        public virtual void OnSubmit(MxNwkPacket pRequest, MxNwkPacket pAck, MxToken pAct)
        {

        }
    }
}
