using System;
using System.IO.Ports;
using System.ComponentModel;

namespace APISerialPort
{
    #region SerialPinChanges Enums
    /// <summary>
    /// Wrapper Enumerator to Show Serial event Pin changes
    /// </summary>
    [Flags]
    public enum SerialPinChanges
    {
        /// <summary>
        /// CTS Pin has Changed
        /// </summary>
        [Description("CTS Changed")]
        CtsChanged = SerialPinChange.CtsChanged,
        /// <summary>
        /// DSR Pin has Changed
        /// </summary>
        [Description("DSR Changed")]
        DsrChanged = SerialPinChange.DsrChanged,
        /// <summary>
        /// CD Pin has Changed
        /// </summary>
        [Description("CD Changed")]
        CDChanged = SerialPinChange.CDChanged,
        /// <summary>
        /// Break Detected
        /// </summary>
        [Description("Break")]
        Break = SerialPinChange.Break,
       
        /// <summary>
        /// A Ring Event was Detected
        /// </summary>
        [Description("Ring")]
        Ring = SerialPinChange.Ring 
    }
    #endregion

    /// <summary>
    /// Custom Handler for Serial Pin Changed Events.
    /// 
    /// Notifies listeners when a control line of the Serial Port changes state.
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e"> the Event Data</param>
    
    public delegate void SerialPinChangedEventHandler(object sender, SerialPinChangedEventArgs e);

}
