/*
 * Declares the callback signature that receives a TCP connection event's arguments.
 */
using System.Net.Sockets;


namespace ExtServerLib
{
    public delegate void ExtTcpConnectedEventHandler(ExtTcpConnectedEventArgs e);
}
