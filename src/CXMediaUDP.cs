/*
 * Exchanges discovery messages over UDP. XMUDPListen binds the listening port on all IPv4
 * interfaces and answers each matching datagram over TCP, while XMUDPSend broadcasts a string,
 * usually the one GetUDPGeneralMsg builds, to a port. Requests and announcements share one
 * pipe-separated layout of marker, port, text and device fields. Replies embed the requester's
 * text followed by this device's name, screen size and OS version. The listener socket is the only
 * shared state, and closing it through StopXMSocket is what ends the otherwise endless receive
 * loop.
 */
#region Using directives

using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;

#endregion

namespace NorneRo
{
    /// <summary>
    /// UDP通讯机
    /// </summary>
    class CXMediaUDP
    {
        /// <summary>
        /// Port the listener binds. Changing NPORT after XMUDPListen has bound does not affect the
        /// open socket.
        /// </summary>
        private int nPort;
        private int nOutPort;
        /// <summary>
        /// Created by XMUDPListen and closed by StopXMSocket. It stays null until listening starts,
        /// so stopping before that does nothing.
        /// </summary>
        private Socket xmSocket;
        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="iInPort">监听端口</param>
        /// <param name="iOutPort">对外端口</param>
        public CXMediaUDP(int iInPort,int iOutPort)
        {
            nPort=iInPort;
            nOutPort=iOutPort;
        
        }

        #region   属性 访问器(访问  修改)

        public int NPORT
        {
            get
            {
                return nPort;
            }
            set 
            {
                nPort=value; 
            }
        }

        public int NOUTPORT
        {
            get 
            {
                return nOutPort;
            }
            set 
            {
                nOutPort=value;
            }
        }
        #endregion 

        /// <summary>
        /// 停止对指定端口的UDP端口监听
        /// </summary>
        public void StopXMSocket()
        {
            if (xmSocket != null)
            {
                // Closing makes the blocking ReceiveFrom in XMUDPListen throw; the catch there
                // absorbs it, which ends the loop.
                xmSocket.Close();
            }
        }

        
        /// <summary>
        /// 监听指定端口的UDP请求
        /// </summary>
        public void XMUDPListen()
        {
            try
            {
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, nPort);
                xmSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                xmSocket.Bind(localEP);

                // Only a starting value: ReceiveFrom replaces ep with the sender's endpoint, and
                // the TCP reply goes to that address.
                IPEndPoint ipEnd = new IPEndPoint(IPAddress.Broadcast, nPort);
                EndPoint ep = ipEnd;
                // Nothing inside breaks out, so the method blocks its caller until the socket is
                // closed or fails.
                while (true)
                {
                    byte[] buffer = new byte[1024];
                    int nRecDataSize = xmSocket.ReceiveFrom(buffer, 1024, SocketFlags.None, ref ep);
                    if(nRecDataSize>0)
                    {
                        //收到数据对该数据包进行解析
                        string strRecMsg = Encoding.Default.GetString(buffer, 0, nRecDataSize);
                        
                        //该数据包符合本软件的要求
                        if(-1 !=strRecMsg.IndexOf("alnetia6618") )
                        {
                            //首先有6618字符串
                            //解析收到的客户端字符串
                            string[] strMsg=strRecMsg.Split('|');
                            // The marker may appear anywhere in the text, and field 0 itself is
                            // not checked. For example, "alnetia6618|5000|abc" splits into three
                            // parts, giving client port 5000 and text "abc".
                            if(strMsg.Length>2)
                            {
                                //取客户端的端口号
                                int nClientPort;
                                try
                                {
                                    nClientPort=int.Parse(strMsg[1]);
                                }
                                catch
                                {
                                    // A non-numeric port field drops only this datagram, and
                                    // listening continues.
                                    continue;
                                }
                                // Fields after index 2 are ignored.
                                string strClientMsg=strMsg[2];

                                //组合服务器的向外UDP头消息
                                strClientMsg=strClientMsg+"|";
                                string strLocalName=System.Net.Dns.GetHostName();
                                string strXMUserName="";
                                string strLogoPath="";
                                // When ReadUserInfo succeeds, the stored user name replaces the
                                // host name in the reply.
                                if(CXMUserInfo.ReadUserInfo(out strXMUserName, out strLogoPath))
                                {
                                    strLocalName=strXMUserName;
                                }
                                // In the example, the key grows to "abc|phonew|" followed by the
                                // OEM name, width, height and OS version, each separated by a
                                // pipe.
                                strClientMsg+="phonew";
                                strClientMsg+="|";
                                string strOSName=CXMDevice.XMGetDeviceOEMName();
                                strClientMsg+=strOSName;
                                strClientMsg+="|";
                                int nDeviceWidth=CXMDevice.XMGetDeviceWidth();
                                int nDeviceHeight=CXMDevice.XMGetDeviceHeight();
                                strClientMsg+=Convert.ToString(nDeviceWidth);
                                strClientMsg+="|";
                                strClientMsg+=Convert.ToString(nDeviceHeight);
                                strClientMsg+="|";
                                string strDeviceOSVersion=CXMDevice.XMGetDeviceOSVersion();
                                // The reply built next XML-escapes both the name and the key, so
                                // characters such as < or & in device strings cannot break its
                                // markup. It is sent over TCP to the sender's address on the
                                // requested port.
                                strClientMsg+=strDeviceOSVersion;
                                

                                //构造回应的消息头
                                string strRespondMsg = string.Format("0<id>1</id><body><username>{0}</username><key>{1}</key><softversion>{2}</softversion></body>",
                                        SecurityElement.Escape(strLocalName), SecurityElement.Escape(strClientMsg), CXMDefs.XMVersion);
                                
                                //将消息发送
                                CXMediaTCP.XMSendMsg(((IPEndPoint)ep).Address.ToString(), strRespondMsg, nClientPort);
                                
                            }
                        }
                    }
                    
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 向固定的端口发送UDP消息(消息在本类public static string GetUDPGeneralMsg() )
        /// </summary>
        /// <param name="nPort">发送目标的UDP端口</param>
        /// <param name="strMsg">发送的字符串信息</param>
        public static void XMUDPSend(int nPort,string strMsg)
        {
            Socket socket = null;
            try
            {
                // The limited broadcast address reaches every host on the local segment listening
                // on nPort. Sending there requires the Broadcast option set below.
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Broadcast, nPort);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                // The same code page the listener decodes with, so names keep their characters.
                byte[] msg = Encoding.Default.GetBytes(strMsg);
                socket.SendTo(msg, msg.Length, SocketFlags.None, remoteEP);
                socket.Shutdown(SocketShutdown.Both);
            }
            catch
            {
            
            }
            finally
            {
                // Failures in sending are swallowed, but the socket is still closed whenever it
                // was created.
                if (socket != null)
                {
                    socket.Close();
                }
            }
        }


        /// <summary>
        /// 设置发送的桌面信息消息的头
        /// </summary>
        public static string GetUDPGeneralMsg()
        {
            string strMsg="";
            // Uses the same layout the listener parses: field 1 holds -1 where a request carries
            // its reply port, and field 2 holds the name.
            strMsg = "alnetia6618|-1|";
            string strLocalName=System.Net.Dns.GetHostName();
            string strXMUserName="";
            string strLogoPath="";
            if(CXMUserInfo.ReadUserInfo(out strXMUserName, out strLogoPath))
            {
                strLocalName=strXMUserName;
            }
            strMsg+=strLocalName;
            strMsg+="|phonew|";
            //设备名称
            string strOSName=CXMDevice.XMGetDeviceOEMName();
            strMsg+=strOSName;
            strMsg+="|";
            int nDeviceWidth=CXMDevice.XMGetDeviceWidth();
            strMsg+=Convert.ToString(nDeviceWidth);
            strMsg+="|";
            int nDeviceHeight=CXMDevice.XMGetDeviceHeight();
            strMsg+=Convert.ToString(nDeviceHeight);
            
            strMsg+="|";
          
            string strDeviceOSVersion=CXMDevice.XMGetDeviceOSVersion();
            strMsg +=strDeviceOSVersion;
            // With a 240 by 320 screen, the result is "alnetia6618|-1|" followed by the name, then
            // "|phonew|", the OEM name, "|240|320|" and the OS version.
            return strMsg;
        }
        
    }
}
