using System;
using System.ComponentModel;
using System.IO.Ports;

namespace APISerialPort
{
     #region SerialReceived Enums
    /// <summary>
    /// Wrapper Enumerator to Show Serial data received events that are indicated by event activity
    /// </summary>
    [Flags]
    public enum SerialReceived
    {
        /// <summary>
        /// Characters have been received
        /// </summary>
        [Description("Received Chars")]
        ReceivedChars = SerialData.Chars,
        /// <summary>
        /// The End of File character has been received
        /// </summary>
        [Description("End of Receive")]
        EofReceived = SerialData.Eof,
    }
    

    #endregion

    /// <summary>
    /// Custom Event Handler for Serial Received Events. 
    /// 
    /// Wraps around and exposes Serial received events without needing to call
    /// functions, these events are not GUARANTEED to be one or more messages, maybe half message, maybe one and a half
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="rxdata">data returned when received</param>
    /// <param name="e"> the Event Data</param>
    public delegate void SerialReceivedEventHandler(object sender, byte[] rxdata, SerialReceivedEventArgs e);
}
