/*
 * Wraps a Windows COM port in a SerialPort class that does its I/O through CommAPI calls and a
 * background reader thread. Line settings live in a DCB. Open starts CommThread, which opens or
 * reuses the handle, applies the DCB, queue sizes and timeouts, then signals OpenedEvent so Open
 * can return or rethrow a setup failure. The thread then polls: each short ReadFile that yields
 * bytes raises ReceivedEvent, and each ClearCommError failure or error result raises ErrorEvent.
 * Writes and setters run on the caller's thread and take the m_CommAPI lock. Close clears m_IsOpen
 * to end the loop, and the thread closes the handle as it leaves.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;

namespace APISerialPort
{
    /// <summary>
    /// Raised for port-level failures in this class: a failed setup in the reader thread, a failed
    /// ClearCommError, and renaming an open port.
    /// </summary>
    public class CommPortException : Exception
    {
        public CommPortException(String desc) : base(desc)
		{
		}
    }

    /// <summary>
    /// Carries one of two kinds of error report: UART error flags from ClearCommError, or an
    /// exception when ClearCommError itself fails. The unused half is left as 0 or null.
    /// </summary>
    public class SerialErrorEventArgs : EventArgs
    {
        private CommErrorFlags _EventType;
        private System.Exception innerException;

        public CommErrorFlags EventType { 
            get { return _EventType; }
        }

        public System.Exception InnerException {
            get { return innerException; }
        }

		public SerialErrorEventArgs(CommErrorFlags eventType)
		{
			_EventType = eventType;
            innerException = null;
		}

        /// <summary>
        /// Used when the error is a call failure rather than line flags, so EventType stays 0 and
        /// handlers should check InnerException first.
        /// </summary>
        public SerialErrorEventArgs(System.Exception InnerException)
        {
            _EventType = 0;
            innerException = InnerException;
        }

		public override String ToString()
		{
			// Formats only the flags with the general "G" format, so for an exception-based report
			// the text reflects EventType 0 and omits the exception message.
			return "UART Error: " + Enum.Format(typeof(CommErrorFlags), EventType, "G");
		}

    }

    public class SerialPinChangedEventArgs : EventArgs
    {
        private SerialPinChanges _EventType;
        public SerialPinChanges EventType { 
            get { return _EventType; }
        }

        public SerialPinChangedEventArgs(SerialPinChanges eventType)
        {
            _EventType = eventType;
        }

        public override string ToString()
        {
            return "Serial Pin Changed: " + Enum.Format(typeof(SerialPinChanges), EventType, "G");
        }
    }

    /// <summary>
    /// Passed with each ReceivedEvent; the reader thread always uses SerialReceived.ReceivedChars.
    /// </summary>
    public class SerialReceivedEventArgs : EventArgs
    {
        private SerialReceived _EventType;

        public SerialReceived EventType { 
            get { return _EventType; }
        }

        public SerialReceivedEventArgs(SerialReceived eventType)
        {
            _EventType = eventType;
        }

        public override string ToString()
        {
            return "Serial Received Event: " + Enum.Format(typeof(SerialReceived), EventType, "G");
        }
    }

    public class SerialPort : ISerialPort, IDisposable, ICloneable
    {
        /// <summary>
        /// Backs Clone. It copies the port name, the DTR/RTS flags and the DCB settings field by
        /// field. It starts with no handle, thread or event subscribers, resets NewLine to
        /// Environment.NewLine, and leaves Encoding unset so it reads as ASCII.
        /// </summary>
        private SerialPort(SerialPort org)
        {
            m_CommAPI = new CommAPI();
            hPort = (IntPtr)(-1);
            dcb = new DCB();
            m_IsOpen = false;

            _dtrEnable = org._dtrEnable;
            _rtsEnable = org._rtsEnable;

            OpenedEvent = new AutoResetEvent(false);
            ThreadException = null;

            m_RdTh = null;
            _newLine = System.Environment.NewLine;

            _portName = org._portName;
            dcb.BaudRate = org.dcb.BaudRate;
            dcb.ByteSize = org.dcb.ByteSize;
            dcb.EofChar = org.dcb.EofChar;
            dcb.ErrorChar = org.dcb.ErrorChar;
            dcb.EvtChar = org.dcb.EvtChar;
            dcb.fAbortOnError = org.dcb.fAbortOnError;
            dcb.fBinary = org.dcb.fBinary;
            dcb.fDsrSensitivity = org.dcb.fDsrSensitivity;
            dcb.fDtrControl = org.dcb.fDtrControl;
            dcb.fErrorChar = org.dcb.fErrorChar;
            dcb.fInX = org.dcb.fInX;
            dcb.fNull = org.dcb.fNull;
            dcb.fOutX = org.dcb.fOutX;
            dcb.fOutxCtsFlow = org.dcb.fOutxCtsFlow;
            dcb.fOutxDsrFlow = org.dcb.fOutxDsrFlow;
            dcb.fParity = org.dcb.fParity;
            dcb.fRtsControl = org.dcb.fRtsControl;
            dcb.fTXContinueOnXoff = org.dcb.fTXContinueOnXoff;
            dcb.Parity = org.dcb.Parity;
            dcb.StopBits = org.dcb.StopBits;
            dcb.XoffChar = org.dcb.XoffChar;
            dcb.XonChar = org.dcb.XonChar;
            dcb.XonLim = org.dcb.XonLim;
            dcb.XoffLim = org.dcb.XoffLim;

        }

        /// <summary>
        /// SerialPort Constructor
        /// </summary>
        public SerialPort()
            : this(GetPortNames()[0], Consts.InitBaudRate, Consts.InitParity, Consts.InitDataBits, Consts.InitStopBits)
        {
        }

        public SerialPort(String portName)
            : this(portName, Consts.InitBaudRate, Consts.InitParity, Consts.InitDataBits, Consts.InitStopBits)
        {
        }

        public SerialPort(String portName, int baudRate)
            : this(portName, baudRate, Consts.InitParity, Consts.InitDataBits, Consts.InitStopBits)
        {
        }

        public SerialPort(String portName, int baudRate, Parity parity)
            : this(portName, baudRate, parity, Consts.InitDataBits, Consts.InitStopBits)
        {
        }

        public SerialPort(String portName, int baudRate, Parity parity, int dataBits)
            : this(portName, baudRate, parity, dataBits, Consts.InitStopBits)
        {
        }

        /// <summary>
        /// Builds the DCB that CommThread later applies: binary mode, no CTS/DSR or XON/XOFF flow
        /// control, no parity checking, and DTR and RTS held off to match the Consts defaults.
        /// Parity and StopBits are stored as their enum numbers, which the matching getters cast
        /// back.
        /// </summary>
        public SerialPort(String portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            m_CommAPI = new CommAPI();
            hPort = (IntPtr)(-1);
            dcb = new DCB();
            m_IsOpen = false;

            _dtrEnable = Consts.InitDtrEnable;
            _rtsEnable = Consts.InitRtsEnable;

            OpenedEvent = new AutoResetEvent(false);
            ThreadException = null;

            m_RdTh = null;
            _newLine = System.Environment.NewLine;

            _portName = portName;
            dcb.BaudRate = (uint)baudRate;
            dcb.ByteSize = (byte)dataBits;
            dcb.EofChar = 0x04;
            dcb.ErrorChar = 0x15;
            dcb.EvtChar = 0;
            dcb.fAbortOnError = false;
            dcb.fBinary = true;
            dcb.fDsrSensitivity = false;
            dcb.fDtrControl = DCB.DtrControlFlags.Disable;
            dcb.fErrorChar = false;
            dcb.fInX = false;
            dcb.fNull = false;
            dcb.fOutX = false;
            dcb.fOutxCtsFlow = false;
            dcb.fOutxDsrFlow = false;
            dcb.fParity = false;
            dcb.fRtsControl = DCB.RtsControlFlags.Disable;
            dcb.fTXContinueOnXoff = true;
            dcb.Parity = (byte)parity;
            dcb.StopBits = (byte)stopBits;
            dcb.XoffChar = 0x13;
            dcb.XonChar = 0x11;
            dcb.XoffLim = dcb.XonLim = 255;
        }

        /// <summary>
        /// SerialPort Destructor
        /// </summary>
        ~SerialPort()
        {
            // Only stops the reader thread; the thread closes the handle as it leaves its loop.
            Close(); 
        }

		/// <summary>
		/// Defaults for the shorter constructors: 9600 baud, 8 data bits, no parity, one stop bit,
		/// DTR and RTS off.
		/// </summary>
		public class Consts
		{
			public const int InitBaudRate = 9600;
			public const Parity InitParity = Parity.none;
			public const int InitDataBits = 8;
			public const StopBits InitStopBits = StopBits.one;
			public const bool InitDtrEnable = false;
			public const bool InitRtsEnable = false;
		}

        /// <summary>
        /// Raised on the reader thread for each failed ClearCommError call and for each poll that
        /// returns nonzero error flags.
        /// </summary>
        public event SerialErrorEventHandler ErrorEvent;
        /// <summary>
        /// Raised on the reader thread with a fresh copy of each chunk read. This is the only path
        /// by which received bytes reach callers, and a slow handler delays the next read.
        /// </summary>
        public event SerialReceivedEventHandler ReceivedEvent;
        public event SerialPinChangedEventHandler PinChangedEvent;

        /// <summary>
        /// Close Serial Port
        /// </summary>
        public bool Close()
        {
            // Does work only when a reader thread exists; m_IsOpen is only set true by that
            // thread.
            if (m_RdTh != null) {
                // Clearing the flag ends the reader loop at its next check, and the thread then
                // closes the handle itself.
                m_IsOpen = false;

                // Reads time out after a few milliseconds, so the loop normally exits well within
                // this one-second wait. Otherwise the thread is aborted and then awaited.
                if (!m_RdTh.Join(1000)) {
                    m_RdTh.Abort();
                    m_RdTh.Join();
                }

                // Clearing the reference lets a later Open start a new thread.
                m_RdTh = null;
            }

            return m_IsOpen != true;
        }

        /// <summary>
        /// Dispose Serial Port
        /// </summary>
        /// <param name="disposing">whether dispose or not</param>
        protected void Dispose(bool disposing)
        {
            // Close runs first so the reader thread stops and closes its own handle before hPort
            // is examined here.
            Close();            
            // A handle kept open after a failed setup is released here.
            lock (m_CommAPI)
            {
                if ((hPort != (IntPtr)(-1)) && (m_CommAPI.CloseHandle(hPort)))
                {
                    hPort = (IntPtr)(-1);
                }
            }
        }

        /// <summary>
        /// Dispose Serial Port
        /// </summary>
        public void Dispose()
        {
            Dispose(true /*disposing*/);            
        }

        /// <summary>
        /// Open Serial Port
        /// </summary>
        public bool Open()
        {
            Exception tE = null;

            // A live thread reference means Open already ran; then this only reports the current
            // state or a stored failure.
            if (m_RdTh == null) {
                m_RdTh = new Thread(CommThread);
                m_RdTh.Start();

                // Blocks until CommThread finishes setup, whether it succeeds or fails, so
                // m_IsOpen and ThreadException are settled on return. The auto-reset event is then
                // ready to block the next Open.
                OpenedEvent.WaitOne();
            }

            // Setup failures are captured on the reader thread and rethrown here on the caller's
            // thread, after Close has joined the finished thread and cleared m_RdTh.
            if (ThreadException != null) {
                // OpenedEvent Thread Fail
                Close();

                tE = ThreadException;
                // Cleared before throwing so a retried Open does not see the old failure.
                ThreadException = null;
                throw tE;

            }

            return m_IsOpen;
        }

        /// <summary>
        /// Get Array of Port Name (COM1, COM2, ...)
        /// </summary>
        /// <returns>Array of Port Name</returns>
        public static String[] GetPortNames()
        {
            List<String> TL = new List<String>();

            RegistryKey RK = Registry.LocalMachine;

            // Each value under this registry key holds a port name; the value names themselves are
            // ignored.
            RK = RK.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
            if (RK == null)
                return TL.ToArray();

            String[] SerialPorts = RK.GetValueNames();
            for (int i = 0; i <= SerialPorts.GetUpperBound(0); i++) {
                TL.Add(RK.GetValue(SerialPorts[i]).ToString());
            }

            RK.Close();

            // Uses default string ordering, so COM10 sorts before COM2. The parameterless
            // constructor takes element 0, so with no ports listed it throws on the index.
            TL.Sort();

            return TL.ToArray();
        }

        /// <summary>
        /// Not Supported...
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not Supported...
        /// </summary>
        public int ReadByte()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Write String
        /// </summary>
        public int Write(String str)
        {
            int C = 0;
            // Encodes with the Encoding property, ASCII unless set. ASCIIEncoding turns each
            // non-ASCII character into '?', so "é" is sent as one '?' byte.
            byte[] tbuffer = Encoding.GetBytes(str);

            lock (m_CommAPI) {
                m_CommAPI.WriteFile(hPort, tbuffer, tbuffer.Length, ref C, IntPtr.Zero);
            }

            // Returns the byte count WriteFile reports, which can fall short if the 500 ms write
            // timeout set in CommThread elapses.
            return C;
        }

        /// <summary>
        /// Write Buffer
        /// </summary>
        public int Write(byte[] buffer)
        {
            int C = 0;

            lock (m_CommAPI) {
                m_CommAPI.WriteFile(hPort, buffer, buffer.Length, ref C, IntPtr.Zero);
            }

            return C;
        }

        /// <summary>
        /// Write Bytes
        /// </summary>
        public int Write(byte[] buffer, int offset, int count)
        {
            int C = 0;
            byte[] tbuffer;

            // With offset 0, count is passed straight to WriteFile, which sends from the start of
            // buffer.
            if (offset == 0) {
                lock (m_CommAPI) {
                    m_CommAPI.WriteFile(hPort, buffer, count, ref C, IntPtr.Zero);
                }
            }
            else {
                // Otherwise the slice is clipped to the end of the array. For example, length 10,
                // offset 4 and count 8 give 4 + 8 = 12 > 10, so 10 - 4 = 6 bytes are copied and
                // sent.
                if (buffer.Length >= offset + count)
                    tbuffer = new byte[count];
                else
                    tbuffer = new byte[buffer.Length - offset];

                Array.Copy(buffer, offset, tbuffer, 0, tbuffer.Length);

                lock (m_CommAPI) {
                    m_CommAPI.WriteFile(hPort, tbuffer, tbuffer.Length, ref C, IntPtr.Zero);
                }
            }
            return C;
        }

        /// <summary>
        /// Write Line
        /// </summary>
        public int WriteLine(String str)
        {
            // Appends NewLine before encoding, so with \r\n "AT" goes out as four bytes.
            return Write(str + NewLine);
        }

        /// <summary>
        /// Thread Comm Function
        /// Thread에서 실행됨.
        /// </summary>
        private void CommThread()
        {
            // rdBuf is reused for every read, so each delivered chunk is copied out of it and
            // handlers can keep their array.
            byte[] rdBuf = new byte[1024];
            int rdLen = 0;

            CommTimeouts tctmo = new CommTimeouts();
            // With a 5 ms interval, a 5 ms total and no multiplier, each ReadFile returns after
            // about 5 ms even when no data arrives. The loop therefore keeps rechecking m_IsOpen
            // and the error state.
            tctmo.ReadIntervalTimeout = 5;
            tctmo.ReadTotalTimeoutConstant = 5;
            tctmo.ReadTotalTimeoutMultiplier = 0;
            tctmo.WriteTotalTimeoutConstant = 500;
            tctmo.WriteTotalTimeoutMultiplier = 0;

            m_IsOpen = false;
            
            // A handle can still be open here after an earlier setup failed, because a failed
            // thread returns without closing it. In that case the handle is reused and only the
            // setup is retried.
            if (hPort != (IntPtr)(-1)) {
                lock (m_CommAPI) {
                    // Sets input and output queues of 32768 bytes each, then the stored DCB, then
                    // the timeouts. The chain stops at the first call that fails, and m_IsOpen
                    // stays false.
                    if ((m_CommAPI.SetupComm(hPort, 32768, 32768)) &&
                            (m_CommAPI.SetCommState(hPort, dcb)) &&
                            (m_CommAPI.SetCommTimeouts(hPort, tctmo))) {
                        m_IsOpen = true;
                    }
                }

                if (m_IsOpen != true) {
                    ThreadException = new CommPortException("Failed to initialize COM port");
                }

            }
            else {
                // The device-namespace prefix gives a path such as \\.\COM1, which also reaches
                // ports numbered above COM9.
                String portStr = "\\\\.\\" + _portName;

                lock (m_CommAPI) {
                    hPort = m_CommAPI.CreateFile(portStr);
                }

                try
                {
                    // Turns the last Win32 error into an exception only so it can be stored in
                    // ThreadException. An exception left to escape on this thread would not reach
                    // Open's caller.
                    if (hPort == (IntPtr)(-1))
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
                catch (Exception e)
                {
                    ThreadException = e;
                }

                if (ThreadException == null)
                {
                    if ((m_CommAPI.SetupComm(hPort, 32768, 32768)) &&
                            (m_CommAPI.SetCommState(hPort, dcb)) &&
                            (m_CommAPI.SetCommTimeouts(hPort, tctmo)))
                    {
                        m_IsOpen = true;
                    }

                    if (m_IsOpen != true)
                    {
                        ThreadException = new CommPortException("Failed to initialize COM port");
                    }
                }
            }

            // Wakes Open once per thread, after setup has either succeeded or failed.
            OpenedEvent.Set();


            // On failure the thread ends here and leaves hPort as it is, for Dispose or the next
            // Open to handle.
            if (ThreadException != null)
                return;

            lock (m_CommAPI)
            {
                m_CommAPI.SetCommMask(hPort, CommEventFlags.ALLPC);
            }

            while (m_IsOpen)
            {
                rdLen = 0;

                lock (m_CommAPI)
                {
                    m_CommAPI.SetCommMask(hPort, CommEventFlags.ALLPC);
                }

                // ReadFile runs outside the lock, so writers and setters are not blocked for the
                // length of a read.
                if (m_CommAPI.ReadFile(hPort, rdBuf, 1024, ref rdLen, IntPtr.Zero))
                {
                    if (rdLen > 0)
                    {
                        // Only the bytes actually read are copied, so a 3-byte read yields a
                        // 3-element array even though rdBuf holds 1024.
                        byte[] cbuf = new byte[rdLen];
                        Array.Copy(rdBuf, cbuf, rdLen);

                        // ReceivedEvent
                        if (ReceivedEvent != null)
                        {
                            ReceivedEvent(this, cbuf, new SerialReceivedEventArgs(SerialReceived.ReceivedChars));
                        }
                    }
                }

                // The error check runs on every pass, whether or not data arrived.
                CommErrorFlags tlerror = 0;
                CommStat tstat = new CommStat();
                bool lerrb = true;


                // UART Error
                lock (m_CommAPI)
                {
                    lerrb = m_CommAPI.ClearCommError(hPort, ref tlerror, tstat);
                }

                if (!lerrb)
                {
                    // The Win32 error code is read right after the failed call and wrapped so
                    // ErrorEvent can carry it as InnerException.
                    String tmsg = String.Format("ClearCommError Failed: {0}", Marshal.GetLastWin32Error());

                    if (ErrorEvent != null)
                        ErrorEvent(this, new SerialErrorEventArgs(new CommPortException(tmsg)));
                }

                // Any nonzero flags are passed through unchanged as EventType.
                if (tlerror != 0)
                {
                    if (ErrorEvent != null)
                    {
                        ErrorEvent(this, new SerialErrorEventArgs(tlerror));
                    }
                }

            }

            // Reached only after Close. hPort returns to -1 only if CloseHandle succeeds, which is
            // the condition Dispose checks.
            lock (m_CommAPI)
            {
                if (m_CommAPI.CloseHandle(hPort))
                {
                    hPort = (IntPtr)(-1);
                }
            }


        }

        /// <summary>
        /// Get Baud Rate
        /// </summary>
        public int BaudRate
        {
            get
            {
                return (int)dcb.BaudRate;
            }
            set
            {
                // Changes go into the stored DCB, which CommThread applies at Open. They are also
                // pushed to the current handle so they take effect at once on an open port.
                dcb.BaudRate = (uint)value;
                lock (m_CommAPI) {
                    m_CommAPI.SetCommState(hPort, dcb);
                }
            }
        }

        /// <summary>
        /// Not Supported...
        /// </summary>
        public int BytesToRead
        {
            get { return 0; }
        }

        /// <summary>
        /// Get Data Bits
        /// </summary>
        public int DataBits
        {
            get
            {
                return dcb.ByteSize;
            }
            set
            {
                // Follows the same update-and-apply pattern as BaudRate, with the value truncated
                // to a byte.
                dcb.ByteSize = (byte)value;
                lock (m_CommAPI) {
                    m_CommAPI.SetCommState(hPort, dcb);
                }
            }
        }

        /// <summary>
        /// Port Name
        /// </summary>
        private String _portName;

        /// <summary>
        /// Whether Dtr Enable or not
        /// </summary>
        private bool _dtrEnable;

        /// <summary>
        /// Get DTR Enable status
        /// </summary>
        public bool DtrEnable
        {
            get
            {
                return _dtrEnable;
            }

            set
            {
                _dtrEnable = value;

                lock (m_CommAPI) {
                    // Maps the flag onto DCB DTR control Enable or Disable. The DCB change and
                    // SetCommState happen under the same lock.
                    if (_dtrEnable == true)
                        dcb.fDtrControl = DCB.DtrControlFlags.Enable;
                    else
                        dcb.fDtrControl = DCB.DtrControlFlags.Disable;

                    m_CommAPI.SetCommState(hPort, dcb);
                }
            }
        }

        /// <summary>
        /// Whether RTS Enable or not
        /// </summary>
        private bool _rtsEnable;

        /// <summary>
        /// Get RTS Enable status
        /// </summary>
        public bool RtsEnable
        {
            get
            {
                return _rtsEnable;
            }

            set
            {
                _rtsEnable = value;

                lock (m_CommAPI) {
                    // Applies the same mapping to RTS control.
                    if (_rtsEnable == true)
                        dcb.fRtsControl = DCB.RtsControlFlags.Enable;
                    else
                        dcb.fRtsControl = DCB.RtsControlFlags.Disable;

                    m_CommAPI.SetCommState(hPort, dcb);
                }
            }
        }

        /// <summary>
        /// Character Encoding, Default is ASCII
        /// </summary>
        private System.Text.Encoding _encoding = null;

        /// <summary>
        /// Get Character Encoding on Serial Port.
        /// Default is ASCII.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get
            {
                // Created lazily, so setting null reverts to ASCII on the next read of the
                // property.
                if (_encoding == null)
                    _encoding = new System.Text.ASCIIEncoding();

                return _encoding;
            }
            set
            {
                _encoding = value;
            }
        }

        /// <summary>
        /// Get Serial Port Open status
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // True only between a successful setup in CommThread and the next Close.
                return m_IsOpen;
            }
        }

        /// <summary>
        /// New line Sequence, Default is \r\n (CR LF)
        /// </summary>
        private String _newLine;

        /// <summary>
        /// Set New line Character Sequence
        /// </summary>
        public String NewLine
        {
            set
            {
                _newLine = value;
            }
            get
            {
                return _newLine;
            }
        }

        /// <summary>
        /// Get Parity
        /// </summary>
        public Parity Parity
        {
            set
            {
                // Stores the enum's number as the DCB parity byte; the getter casts it back.
                dcb.Parity = (byte)value;

                lock (m_CommAPI)
                {
                    m_CommAPI.SetCommState(hPort, dcb);
                }
            }
            get
            {
                return (Parity)dcb.Parity;
            }
        }

        /// <summary>
        /// Get Port Name - e.g. COM1
        /// </summary>
        public String PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                // Renaming is refused while open because the name is used only when CommThread
                // creates the handle.
                if (m_IsOpen == true)
                    throw new CommPortException("SerialPort is Open");
                _portName = value;
            }
        }

        /// <summary>
        /// Get Stop Bits
        /// </summary>
        public StopBits StopBits
        {
            set
            {
                // Stored as the DCB stop-bits byte and applied like the other settings.
                dcb.StopBits = (byte)value;

                lock (m_CommAPI)
                {
                    m_CommAPI.SetCommState(hPort, dcb);
                }
            }
            get
            {
                return (StopBits)dcb.StopBits;
            }
        }

        /// <summary>
        /// Also serves as the lock object for handle calls shared by the caller's thread and the
        /// reader thread.
        /// </summary>
        CommAPI m_CommAPI;
        /// <summary>
        /// -1 means no handle; CommThread tests it to choose between creating a handle and reusing
        /// one.
        /// </summary>
        IntPtr hPort; // handle to COM port
        DCB dcb; // DCB

        bool m_IsOpen;

        /// <summary>
        /// Handshake between Open and CommThread, set once per thread after setup.
        /// </summary>
        AutoResetEvent OpenedEvent;
        /// <summary>
        /// Holds a setup failure from the reader thread until Open rethrows and clears it.
        /// </summary>
        Exception ThreadException;
        /// <summary>
        /// Null when no reader thread has been started, or after Close has joined it.
        /// </summary>
        Thread m_RdTh;

        public Object Clone()
        {
            // Returns an unopened port with the same line settings.
            return new SerialPort(this);
        }
    }
}
