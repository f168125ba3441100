/*
 * Common port contract: Open and Close return success, Write returns a count, and ReceivedEvent
 * delivers received data.
 */
using System;
using System.Windows.Forms;
using APISerialPort;

namespace APISerialPort
{
    public interface ISerialPort
    {
        event SerialReceivedEventHandler ReceivedEvent;

        bool Close();
        bool Open();

        int Write(String str);
        int Write(Byte[] buffer);


    }
}
