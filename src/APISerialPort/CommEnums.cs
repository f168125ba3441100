/*
 * Constants, flag sets and one interop structure for serial-port work, named after the Windows
 * communications API. The [Flags] enums give each member its own bit, so values combine with |:
 * CTS | DSR in CommEventFlags is 0x0018. The plain enums such as Handshake, Parity and the
 * control-flow modes number their choices from zero. Types declared without an access modifier are
 * internal and can be used only inside this assembly, while the public ones can appear in
 * signatures seen by other projects.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace APISerialPort
{
    public delegate void SerialErrorEventHandler(object sender, SerialErrorEventArgs e);
    /// <summary>
    /// Port kinds are plain codes, not bits: 1 to 6 run in sequence, then the values jump to 0x21
    /// and 0x100. A value must therefore be compared for equality rather than masked.
    /// </summary>
    public enum PST                   // CSV CSV
    {   
        PST_UNSPECIFIED         = 0x00000000, //'0'0x000
        PST_RS232               = 0x00000001, //'\x1'1x001
        PST_PARALLELPORT        = 0x00000002, //'\x2'2x002
        PST_RS422               = 0x00000003, //'\x3'3x003
        PST_RS423               = 0x00000004, //'\x4'4x004
        PST_RS449               = 0x00000005, //'\x5'5x005
        PST_MODEM               = 0x00000006, //'\x6'6x006
        PST_FAX                 = 0x00000021, //'!'3x033
        PST_SCANNER             = 0x00000022, //'"'3x034
        PST_NETWORK_BRIDGE	    = 0x00000100, //'€'x400
        PST_LAT                 = 0x00000101, //''x401
        PST_TCPIP_TELNET        = 0x00000102, //'‚'x402
        PST_X25                 = 0x00000103, //'ƒ'x403
    };

    /// <summary>
    /// One bit per event, from RXCHAR at bit 0 to POWER at bit 13. NONE is the zero member, so an
    /// empty mask formats as NONE.
    /// </summary>
    [Flags]
    public enum CommEventFlags            // CE
    {
        NONE                = 0x0000, //'\0'0
        RXCHAR              = 0x0001, //'\x1'1
        RXFLAG              = 0x0002, //'\x2'2
        TXEMPTY             = 0x0004, //'\x4'4
        CTS                 = 0x0008, //'\b'8
        DSR                 = 0x0010, //'\x10'16
        RLSD                = 0x0020, //' '32
        BREAK               = 0x0040, //'@'64
        ERR                 = 0x0080, //'€'128
        RING                = 0x0100, //''256
        PERR                = 0x0200, //'‚'512
        RX80FULL            = 0x0400, //'ƒ'1024
        EVENT1              = 0x0800, //'„'2048
        EVENT2              = 0x1000, //'…'4096
        POWER               = 0x2000, //'†'8192
        /// <summary>
        /// ALLCE ORs every bit from 0x0001 to 0x2000, which gives 0x3FFF. ALLPC covers only RXCHAR
        /// through RING, 0x0001 to 0x0100, which gives 0x01FF.
        /// </summary>
        ALLCE               = 0x3fff, //'?Ô¿'16383
        ALLPC               = 0x01ff, //'ÿÆ'511
    };
    /// <summary>
    /// There is no zero member, so an empty set formats as "0". BREAK is 0x0010 here but 0x0040 in
    /// CommEventFlags, so values must not be cast from one enum to the other.
    /// </summary>
    [Flags]
    public enum CommErrorFlags               // CE
    {
        RXOVER                  = 0x0001, //'\x1'1
        OVERRUN	                = 0x0002, //'\x2'2
        RXPARITY                = 0x0004, //'\x4'4
        FRAME                   = 0x0008, //'\b'8
        BREAK                   = 0x0010, //'\x10'16
        TXFULL                  = 0x0100, //''256
        IOE  	                = 0x0400, //'„'1024
        MODE	                = 0x8000, //'€'32768
    }
    [Flags]
    public enum SEP : int
    {
        SEP_SERIALCOMM                  = 0x00000001, //'\x1'1
    };
    
    [Flags]
    enum SP : int
    {
        SP_PARITY                       = 0x00000001, //'\x1'1
        SP_BAUD	                        = 0x00000002, //'\x2'2
        SP_DATABITS                     = 0x00000004, //'\x4'4
        SP_STOPBITS                     = 0x00000008, //'\b'8
        SP_HANDSHAKING                  = 0x00000010, //'\x10'16
        SP_PARITY_CHECK                 = 0x00000020, //' '32
        SP_RLSD                         = 0x00000040, //'@'64
    };
    /// <summary>
    /// The uint base type is required because this constant is larger than int.MaxValue.
    /// </summary>
    [Flags]
    enum CPS : uint
    {
        COMMPROP_INITIALIZED            = 0xE73CF52E,
    };

    [Flags]
    enum PCF : int
    {
        PCF_DTRDSR                      = 0x00000001,//'\x1'1
        PCF_RTSCTS                      = 0x00000002,//'\x2'2
        PCF_RLSD                        = 0x00000004,//'\x4'4
        PCF_PARITY_CHECK                = 0x00000008,//'\b'8
        PCF_XONXOFF                     = 0x00000010,//'\x10'16
        PCF_SETXCHAR                    = 0x00000020,//' '32
        PCF_TOTALTIMEOUTS               = 0x00000040,//'@'64
        PCF_INTTIMEOUTS                 = 0x00000080,//'€'128
        PCF_SPECIALCHARS                = 0x00000100,//''256
        PCF_16BITMODE                   = 0x00000200, //'‚'512
    };

    /// <summary>
    /// Data-bit widths, one bit each, so a capability mask can list several at once: DATABITS_7 |
    /// DATABITS_8 is 0x000C.
    /// </summary>
    [Flags]
    enum DB : int
    {
        DATABITS_5                      = 0x0001, //'\x1'1
        DATABITS_6                      = 0x0002, //'\x2'2
        DATABITS_7                      = 0x0004, //'\x4'4
        DATABITS_8                      = 0x0008, //'\b'8
        DATABITS_16                     = 0x0010, //'\x10'16
        DATABITS_16X                    = 0x0020, //' '32
    };

    /// <summary>
    /// Rates are stored as bits in a capability mask, not as speeds: BAUD_9600 is 0x0800. Bit order
    /// does not follow speed, since BAUD_115200 sits below BAUD_57600, and BAUD_USER stands alone
    /// at bit 28.
    /// </summary>
    [Flags]
    public enum BAUD : int
    {
        BAUD_075			            = 0x00000001,//'\x1'1
        BAUD_110			            = 0x00000002,//'\x2'2
        BAUD_134_5			            = 0x00000004,//'\x4'4
        BAUD_150			            = 0x00000008,//'\b'8
        BAUD_300			            = 0x00000010,//'\x10'16
        BAUD_600			            = 0x00000020,//' '32
        BAUD_1200			            = 0x00000040,//'@'64
        BAUD_1800			            = 0x00000080,//'€'128
        BAUD_2400			            = 0x00000100,//''256
        BAUD_4800			            = 0x00000200,//'‚'512
        BAUD_7200			            = 0x00000400,//'ƒ'1024
        BAUD_9600			            = 0x00000800,//'„'2048
        BAUD_14400			            = 0x00001000,//'…'4096
        BAUD_19200			            = 0x00002000,//'†'8192
        BAUD_38400			            = 0x00004000,//'‡'16384
        BAUD_56K			            = 0x00008000,//'ˆ'32768
        BAUD_128K			            = 0x00010000,//'‰'65536
        BAUD_115200			            = 0x00020000,//'Š'131072
        BAUD_57600			            = 0x00040000,//'‹'262144
        BAUD_USER			            = 0x10000000,//'ð'268435456
    };
    
    /// <summary>
    /// Modem line bits start at 0x0010 and the lower four bits have no member, so testing a mask
    /// with &amp; only sees these four lines.
    /// </summary>
    [Flags]
    public enum CommModemStatusFlags :int         // CE
    {
        MS_CTS_ON       = 0x0010, //'\x10'16
        MS_DSR_ON       = 0x0020, //' '32
        MS_RING_ON      = 0x0040, //'@'64
        MS_RLSD_ON      = 0x0080, //'€'128
    };

    /// <summary>
    /// Stop bits and parity share this enum in separate ranges, 0x00010000 to 0x00040000 and
    /// 0x01000000 to 0x10000000. One of each can be ORed without overlap: STOPBITS_10 | PARITY_NONE
    /// is 0x01010000.
    /// </summary>
    [Flags]
    enum SB : int 
        {
            STOPBITS_10		            = 0x00010000,//'\0x10000'65536                                  
            STOPBITS_15		            = 0x00020000,//'\0x20000'131072                                 
            STOPBITS_20		            = 0x00040000,//'\0x40000'262144                                 
            PARITY_NONE		            = 0x01000000,//'\0x1000000'16777216                               
            PARITY_ODD		            = 0x02000000,//'\0x2000000'33554432                               
            PARITY_EVEN		            = 0x04000000,//'\0x4000000'67108864                               
            PARITY_MARK		            = 0x08000000,//'\0x8000000'134217728                              
            PARITY_SPACE	            = 0x10000000,//'\0x10000000'268435456                              
        };
    /// <summary>
    /// The [Description] attributes carry display text. RequestToSendXOnXOff is 3, which equals
    /// XOnXOff (1) ORed with RequestToSend (2), although the enum has no [Flags] attribute.
    /// </summary>
    public enum Handshake
    {
        [Description("None")]
        None = 0,
            //
            // Zusammenfassung:
            //     Nicht-existierender Handshake
        [Description("Xon/Xoff")]
        XOnXOff = 1,
            //
            // Zusammenfassung:
            //     Dieses Modus verwendet XON/XOFF Software-Kontrolle.
        [Description("RTS")]
        RequestToSend = 2,
            //
            // Zusammenfassung:
            //     Dieses Modus verwendet RTS/CTS Hardware-Kontrolle.
        [Description("Xon/RTS")]
        RequestToSendXOnXOff = 3,
        //
        // Zusammenfassung:
        //     Dieses Modus verwendet sowohl XON/XOFF als auch RTS/CTS Kontrollen.
    }
    /// <summary>
    /// RTS line modes run from 0 to 3. DTRControlFlows below shares the first three values but has
    /// no toggle.
    /// </summary>
    public enum RTSControlFlows
    {
        disable = 0,
        enable = 1,
        handshake = 2,
        toggle = 3,
    }
    public enum DTRControlFlows
    {
        disable = 0,
        enable = 1,
        handshake = 2,
    }
    /// <summary>
    /// The values are numbered implicitly: none 0, odd 1, even 2, mark 3, space 4.
    /// </summary>
    public enum Parity
    {
        none, odd, even, mark, space
    }
    /// <summary>
    /// The uint base type is needed because 0xFFFFFFFF does not fit in int. Two pairs share a value
    /// (WAIT_ABANDONED with WAIT_ABANDONED_0, and WAIT_FAILED with INFINITE), so ToString may print
    /// either name, and one switch cannot have case labels for both members of a pair.
    /// </summary>
    enum APIConstants : uint                                       //ECFI
    {
        WAIT_OBJECT_0           = 0,
        WAIT_ABANDONED          = 128,
        WAIT_ABANDONED_0        = 128,
        WAIT_FAILED             = 0xFFFFFFFF,
        INFINITE                = 0xFFFFFFFF,
    };
    /// <summary>
    /// The codes are listed out of numeric order, so nothing should depend on member order.
    /// </summary>
    enum APIErrors : int                                           //ECFI
    {
        ERROR_FILE_NOT_FOUND    = 2,
        ERROR_INVALID_NAME      = 123,
        ERROR_ACCESS_DENIED     = 5,
        ERROR_INVALID_HANDLE    = 6,
        ERROR_IO_PENDING        = 997,
    };
    /// <summary>
    /// No member has the value 7, so the codes from 1 to 11 are not contiguous.
    /// </summary>
    enum CommEscapes : uint                                        //ECFI
    {
        SETXOFF                 = 1,
        SETXON                  = 2,
        SETRTS                  = 3,
        CLRRTS                  = 4,
        SETDTR                  = 5,
        CLRDTR                  = 6,
        SETBREAK                = 8,
        CLRBREAK                = 9,
        SETIR                   = 10, //'\n'10
        CLRIR                   = 11, //'\v'11
    };
    enum EventFlags : int                                          //ECFI
    {
        EVENT_PULSE             = 1,
        EVENT_RESET             = 2,
        EVENT_SET               = 3
    };

    /// <summary>
    /// Sequential layout makes the field order and types the memory layout. Internal and
    /// InternalHigh are UIntPtr, so the struct is 20 bytes in a 32-bit process and 32 bytes in a
    /// 64-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct OVERLAPPED
    {
        internal UIntPtr Internal;
        internal UIntPtr InternalHigh;
        internal UInt32 Offset;
        internal UInt32 OffsetHigh;
        internal IntPtr hEvent;
    }
}
