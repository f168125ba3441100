/*
 * TCP client that stands in for a serial port behind ISerialPort. The constructor parses the
 * endpoint. Open connects and starts a background reader, Write sends on the caller's thread, and
 * Close stops the reader and releases the socket. The socket s, the thread th and the volatile Run
 * flag are shared between the caller and the reader.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Microsoft.Win32.SafeHandles;

using APISerialPort;

namespace AppMonitor3
{
    public class SerialTCP : ISerialPort
    {
        public event SerialReceivedEventHandler ReceivedEvent;

        private volatile bool Run = false;
        private IPEndPoint ep;
        private Socket s;
        private Thread th;

        /// <summary>
        /// Stays true while a reader thread object exists, even after that thread has ended because
        /// the peer closed. Only Close clears it.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return ((th != null) | Run);
            }
        }

        /// <summary>
        /// With no reader this does nothing and returns false, so a second call returns false.
        /// </summary>
        public bool Close()
        {
            bool rc = false;
            if (th != null)
            {
                Run = false;
                // Closing the socket wakes a reader blocked in Receive. It is given 250 ms to
                // leave; otherwise it is aborted so Close does not block.
                if (s != null) s.Close();
                if (!th.Join(250))
                {
                    th.Abort();
                    th.Join();
                }
                th = null;
                if (s != null)
                {
                    try
                    {
                        s.Close();
                        s.Dispose();
                    }
                    catch { };
                    s = null;
                }
                rc = true;
            }
            return rc;
        }
        public bool Open()
        {
            bool rc = false;
            if (th != null) { Close(); };
            s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Connection errors reach the caller as exceptions.
                s.Connect(ep);
            }
            catch
            {
                // A refused or unreachable address leaves no open socket behind.
                s.Close();
                s = null;
                throw;
            }

            if (s.Connected)
            {
                th = new Thread(ReadThread);
                // Run is set before Start; otherwise the loop condition could be false on its
                // first check and the reader would exit at once.
                Run = true;
                th.Start();
                rc = true;
            }
            return rc;

            
        }

        public int Write(String Str)
        {
            int nb = -1;
            if( (s!=null)&&(s.Connected) )
            {
                // A broken link sends nothing and gives -1, as a closed one does.
                try
                {
                    // The count is in UTF-8 bytes, not characters: "é" sends 2 bytes.
                    nb = s.Send(Encoding.UTF8.GetBytes(Str));
                }
                catch
                { };
            }
            return nb;
        }
        public int Write(Byte[] buffer)
        {
            int nb = -1;
            if ((s != null) && (s.Connected))
            {
                try
                {
                    nb = s.Send(buffer);
                }
                catch
                { };
            }
            return nb;
        }


        /// <summary>
        /// Each Receive returns up to 2048 bytes, which are copied into an array of exactly that
        /// length. The event is raised on this background thread, so handlers that touch controls
        /// must marshal to the UI thread. With no subscriber, the call throws
        /// NullReferenceException; the general catch swallows it and the data is lost.
        /// </summary>
        private void ReadThread()
        {
            Byte[] buffer = new Byte[2048];
            while (Run)
            {
                try
                {
                    int nb = s.Receive(buffer);
                    // Zero bytes means the other side has closed the connection.
                    if (nb == 0) break;
                    Byte[] rxdata = new Byte[nb];
                    Array.Copy(buffer, rxdata, nb);
                    // Handler exceptions are swallowed so the loop keeps running until Run is
                    // cleared; a socket error ends it.
                    ReceivedEvent(this, rxdata, new SerialReceivedEventArgs(SerialReceived.ReceivedChars));
                }
                catch (SocketException)
                {
                    break;
                }
                catch
                { };
            }
            if(s!=null)s.Close();
        }
        /// <summary>
        /// Conf is an IPv4 address for the InterNetwork socket, optionally followed by a colon and
        /// a port: ":8000" gives port 8000, and no colon gives port 23. A malformed address or port
        /// makes Parse throw.
        /// </summary>
        public SerialTCP(string Conf)
        {
            string[] SS = Conf.Split(new char[] { ':' });
            IPAddress ip = IPAddress.Parse(SS[0]);
            if (SS.Length > 1)
            {
                ep = new IPEndPoint(ip, int.Parse(SS[1]));
            }
            else
            {
                ep = new IPEndPoint(ip, 23);
            }
        }

    }
}
