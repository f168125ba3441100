/*
 * Wraps the kernel32 serial-port calls in instance methods, so SerialPort can open a port, size
 * its queues, apply line settings, timeouts and an event mask, move bytes, read the error state
 * and close the handle. Each public method passes its arguments unchanged to a private P/Invoke
 * declaration and returns that call's success flag. Because every import sets SetLastError,
 * callers can read the cause of a false result with Marshal.GetLastWin32Error. DCB, CommTimeouts
 * and CommStat are sequential-layout classes, so each is passed to the native call as a pointer to
 * its fields. DCB packs its one-bit and two-bit options into a single Flags word through
 * shift-and-mask accessors.
 */
using System;
using System.Runtime.InteropServices;

namespace APISerialPort
{
    /// <summary>
    /// Win32 communications calls used by SerialPort, imported from kernel32.
    /// </summary>
    public class CommAPI
    {
        /// <summary>
        /// These Win32 access rights are combined so CreateFile opens the device for both reading
        /// and writing. OPEN_EXISTING makes the open fail, instead of creating a file, when the
        /// name does not exist.
        /// </summary>
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Opens the port for reading and writing, not shared; returns -1 on failure.
        /// </summary>
        public IntPtr CreateFile(String FileName)
        {
            // Share mode 0 keeps any other handle from opening the port while this one is held. No
            // security attributes, flags or template handle are passed.
            return CreateFile(FileName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Asks the driver for receive and transmit queue sizes in bytes.
        /// </summary>
        public bool SetupComm(IntPtr hPort, int dwInQueue, int dwOutQueue)
        {
            return SetupCommNative(hPort, dwInQueue, dwOutQueue);
        }

        /// <summary>
        /// The native call reads the whole struct, so every field, including the packed bit flags,
        /// is applied at once. DCBlength must keep the size it was given when the object was
        /// created.
        /// </summary>
        public bool SetCommState(IntPtr hPort, DCB dcb)
        {
            return SetCommStateNative(hPort, dcb);
        }

        public bool SetCommTimeouts(IntPtr hPort, CommTimeouts timeouts)
        {
            return SetCommTimeoutsNative(hPort, timeouts);
        }

        public bool SetCommMask(IntPtr hPort, CommEventFlags dwEvtMask)
        {
            return SetCommMaskNative(hPort, dwEvtMask);
        }

        /// <summary>
        /// The native call sets cbRead to the bytes actually read. This can be fewer than cbToRead
        /// when a timeout set through SetCommTimeouts expires, and true with cbRead 0 means nothing
        /// arrived in that time.
        /// </summary>
        public bool ReadFile(IntPtr hPort, byte[] buffer, int cbToRead, ref int cbRead, IntPtr lpOverlapped)
        {
            return ReadFileNative(hPort, buffer, cbToRead, ref cbRead, lpOverlapped);
        }

        /// <summary>
        /// cbWritten reports how many bytes the driver accepted. It can be less than cbToWrite if a
        /// write timeout elapses.
        /// </summary>
        public bool WriteFile(IntPtr hPort, byte[] buffer, int cbToWrite, ref int cbWritten, IntPtr lpOverlapped)
        {
            return WriteFileNative(hPort, buffer, cbToWrite, ref cbWritten, lpOverlapped);
        }

        /// <summary>
        /// Clears the port's error state so I/O can go on. The cleared error bits come back in
        /// flags, and stat, being a class marked In and Out, is filled in place with the queue
        /// counts.
        /// </summary>
        public bool ClearCommError(IntPtr hPort, ref CommErrorFlags flags, CommStat stat)
        {
            return ClearCommErrorNative(hPort, ref flags, stat);
        }

        public bool CloseHandle(IntPtr hPort)
        {
            return CloseHandleNative(hPort);
        }

        #region kernel32
        /// <summary>
        /// With no EntryPoint, this overload binds to the native CreateFile, and CharSet.Auto picks
        /// the wide form, so the port name is passed as UTF-16.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr CreateFile(String lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", EntryPoint = "SetupComm", SetLastError = true)]
        static extern bool SetupCommNative(IntPtr hFile, int dwInQueue, int dwOutQueue);

        /// <summary>
        /// DCB is a class, so it is passed as a pointer to its marshalled fields, which is the DCB
        /// pointer the native call expects.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "SetCommState", SetLastError = true)]
        static extern bool SetCommStateNative(IntPtr hFile, [In] DCB lpDCB);

        [DllImport("kernel32", EntryPoint = "SetCommTimeouts", SetLastError = true)]
        static extern bool SetCommTimeoutsNative(IntPtr hFile, [In] CommTimeouts lpCommTimeouts);

        [DllImport("kernel32", EntryPoint = "SetCommMask", SetLastError = true)]
        static extern bool SetCommMaskNative(IntPtr hFile, CommEventFlags dwEvtMask);

        /// <summary>
        /// [Out] marks the buffer as filled by the native call, so the received bytes appear in
        /// buffer after it returns.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
        static extern bool ReadFileNative(IntPtr hFile, [Out] byte[] lpBuffer, int nNumberOfBytesToRead,
            ref int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32", EntryPoint = "WriteFile", SetLastError = true)]
        static extern bool WriteFileNative(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite,
            ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// lpErrors is passed by reference to receive the error bits that were cleared.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "ClearCommError", SetLastError = true)]
        static extern bool ClearCommErrorNative(IntPtr hFile, ref CommErrorFlags lpErrors, [In, Out] CommStat lpStat);

        [DllImport("kernel32", EntryPoint = "CloseHandle", SetLastError = true)]
        static extern bool CloseHandleNative(IntPtr hObject);
        #endregion
    }

    /// <summary>
    /// Win32 DCB: the port's line settings. The one-bit flags share the bit field Flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DCB
    {
        /// <summary>
        /// These are the values for the two-bit DTR and RTS fields of Flags. Toggle exists only for
        /// RTS.
        /// </summary>
        public enum DtrControlFlags : uint { Disable = 0, Enable = 1, Handshake = 2 }
        public enum RtsControlFlags : uint { Disable = 0, Enable = 1, Handshake = 2, Toggle = 3 }

        /// <summary>
        /// Win32 requires DCBlength to hold the struct's size. Computing it from the marshalled
        /// layout keeps it equal to what the native call reads.
        /// </summary>
        public uint DCBlength = (uint)Marshal.SizeOf(typeof(DCB));
        public uint BaudRate;
        /// <summary>
        /// Flags holds fBinary through fAbortOnError at the bit positions given in the properties
        /// below. It is private, so it changes only through SetBits.
        /// </summary>
        uint Flags;
        /// <summary>
        /// The reserved words keep the later fields at the native offsets. They are never assigned
        /// here.
        /// </summary>
        ushort wReserved;
        public ushort XonLim;
        public ushort XoffLim;
        public byte ByteSize;
        public byte Parity;
        public byte StopBits;
        public byte XonChar;
        public byte XoffChar;
        public byte ErrorChar;
        public byte EofChar;
        public byte EvtChar;
        ushort wReserved1;

        /// <summary>
        /// Extracts a field whose width is given by mask, starting at bit shift. For example, with
        /// Flags 0x3010, GetBits(12, 3) yields 3 (Toggle) and GetBits(4, 3) yields 1.
        /// </summary>
        uint GetBits(int shift, uint mask) { return (Flags >> shift) & mask; }
        /// <summary>
        /// Clears the field's bits, then ORs in the new value masked to the field's width, so an
        /// out-of-range value cannot spill into neighbouring flags. For example, SetBits(4, 3, 5)
        /// stores 1, because 5 &amp; 3 is 1.
        /// </summary>
        void SetBits(int shift, uint mask, uint value) { Flags = (Flags & ~(mask << shift)) | ((value & mask) << shift); }

        public bool fBinary { get { return GetBits(0, 1) != 0; } set { SetBits(0, 1, value ? 1u : 0u); } }
        public bool fParity { get { return GetBits(1, 1) != 0; } set { SetBits(1, 1, value ? 1u : 0u); } }
        public bool fOutxCtsFlow { get { return GetBits(2, 1) != 0; } set { SetBits(2, 1, value ? 1u : 0u); } }
        public bool fOutxDsrFlow { get { return GetBits(3, 1) != 0; } set { SetBits(3, 1, value ? 1u : 0u); } }
        /// <summary>
        /// fDtrControl takes bits 4 and 5, so the next one-bit flag starts at bit 6.
        /// </summary>
        public DtrControlFlags fDtrControl { get { return (DtrControlFlags)GetBits(4, 3); } set { SetBits(4, 3, (uint)value); } }
        public bool fDsrSensitivity { get { return GetBits(6, 1) != 0; } set { SetBits(6, 1, value ? 1u : 0u); } }
        public bool fTXContinueOnXoff { get { return GetBits(7, 1) != 0; } set { SetBits(7, 1, value ? 1u : 0u); } }
        public bool fOutX { get { return GetBits(8, 1) != 0; } set { SetBits(8, 1, value ? 1u : 0u); } }
        public bool fInX { get { return GetBits(9, 1) != 0; } set { SetBits(9, 1, value ? 1u : 0u); } }
        public bool fErrorChar { get { return GetBits(10, 1) != 0; } set { SetBits(10, 1, value ? 1u : 0u); } }
        public bool fNull { get { return GetBits(11, 1) != 0; } set { SetBits(11, 1, value ? 1u : 0u); } }
        /// <summary>
        /// fRtsControl takes bits 12 and 13, leaving bit 14 to fAbortOnError.
        /// </summary>
        public RtsControlFlags fRtsControl { get { return (RtsControlFlags)GetBits(12, 3); } set { SetBits(12, 3, (uint)value); } }
        public bool fAbortOnError { get { return GetBits(14, 1) != 0; } set { SetBits(14, 1, value ? 1u : 0u); } }
    }

    /// <summary>
    /// Win32 COMMTIMEOUTS, in milliseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class CommTimeouts
    {
        /// <summary>
        /// This is the longest gap allowed between two received bytes, in milliseconds.
        /// </summary>
        public uint ReadIntervalTimeout;
        /// <summary>
        /// The total read timeout is the multiplier times the bytes requested, plus the constant.
        /// For example, 10 and 100 allow a 64-byte read 740 ms.
        /// </summary>
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant;
        /// <summary>
        /// Writes follow the same rule: with a multiplier of 2 and a constant of 50, sending 4
        /// bytes may take 58 ms.
        /// </summary>
        public uint WriteTotalTimeoutMultiplier;
        public uint WriteTotalTimeoutConstant;
    }

    /// <summary>
    /// Win32 COMSTAT, filled by ClearCommError.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class CommStat
    {
        /// <summary>
        /// This field occupies COMSTAT's leading bit field, so cbInQue and cbOutQue sit at their
        /// native offsets.
        /// </summary>
        uint Flags;
        /// <summary>
        /// These hold the bytes received but not yet read and the bytes still waiting to be sent,
        /// as of the last ClearCommError.
        /// </summary>
        public uint cbInQue;
        public uint cbOutQue;
    }
}
