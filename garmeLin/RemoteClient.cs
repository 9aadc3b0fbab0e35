/*
 * Per-connection record for RemoteShutdowner: socket, receive buffer, reported name, state code,
 * and last-activity and state-change times.
 */
using System;
using System.Net.Sockets;

namespace garmeLin
{
  public class RemoteClient
  {
    public Socket handler;
    public byte[] buffer = new byte[1024];
    public string name;
    public int state;   //-1 - не исп, 0 - норма
    public DateTime lastTime = DateTime.Now;
    public DateTime timeFrom = DateTime.Now;
    public string lastCmd;
  }
}
