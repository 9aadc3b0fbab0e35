/*
 * Runs a TCP server that tells connected machines to shut down, warns them of low battery or
 * cancels, using one-letter, newline-terminated ASCII commands. Each accepted socket becomes a
 * RemoteClient in a locked list. The client is greeted with version, password and current command,
 * then read asynchronously, with each received line parsed as one message. A one-second timer
 * reclassifies clients by how long ago they were last heard from. List and shutdown-state changes
 * go out through the whenUpdateList and whenUpdateState delegates. LoadConfig and Start must run
 * before the command methods, which do nothing while the server is stopped.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace garmeLin
{
  public class RemoteShutdowner
  {
    /// <summary>
    /// Defaults used until LoadConfig runs; LoadConfig falls back to the same address and port when
    /// the stored values are unusable.
    /// </summary>
    public IPAddress ip = IPAddress.Parse("127.0.0.1");
    public int port = 10100;
    public Modes mode;
    public string password = "";
    public bool enabled = false;
    public System.Windows.Forms.ListView lw;
    public delegate void dUpdateList(RemoteClient[] clients);
    public dUpdateList whenUpdateList;
    public delegate void dUpdateState(bool isShutingDown);
    public dUpdateState whenUpdateState;

    /// <summary>
    /// Shared by socket callbacks, the timer thread and other callers; every access locks the list
    /// itself.
    /// </summary>
    private List<RemoteClient> clients = new List<RemoteClient>();
    private Socket listener;
    private Modes runmode;
    private bool isRunning = false;
    /// <summary>
    /// 0 is normal, 1 is shutdown ordered and 2 is low battery; sendInitData and IsShutdowning read
    /// it.
    /// </summary>
    private int innerState = 0;
    private Timer timerPing;
    /// <summary>
    /// Volatile guard so that a timer tick is skipped while the previous check is still running.
    /// </summary>
    private volatile bool isCheckConnectedRunning = false;
    public bool IsShutdowning { get { return (innerState != 0); } }

    public enum Modes
    {
      Tcp = 0,
      Udp = 1
    }

    public static RemoteShutdowner main;

    public bool StartTCP()
    {
      try
      {
        IPEndPoint localEndPoint = new IPEndPoint(ip, port);
        listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(localEndPoint);
        listener.Listen(100);
        // AcceptCallback re-arms the accept loop itself; the ping timer calls checkConnected every
        // second, starting after one second.
        listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
        timerPing = new Timer((x) => { checkConnected(); }, null, 1000, 1000);
        return true;
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "StartTCP");
        if (listener != null) { listener.Close(); listener = null; }
        return false;
      }
    }
    public void UpdateClientList()
    {
      RemoteClient[] clts;
      // The list is copied under the lock, and the delegate is called on the copy outside the
      // lock, on whichever thread triggered the update.
      lock (clients) { clts = clients.ToArray(); }
      if (whenUpdateList != null)
      {
        whenUpdateList.Invoke(clts);
      }
    }
    private void checkConnectedInner()
    {
      DateTime now = DateTime.Now;
      bool isChanged = false;
      lock (clients)
      {
        foreach (RemoteClient client in clients)
        {
          // State -1, set by a WP message, is never touched here. Example: a client in state 0
          // last heard 3 minutes ago becomes 5; once it sends anything, lastTime is refreshed and
          // the next tick returns it to 0.
          if (client.state >= 0)
          {
            if ((client.state != 5) && ((now - client.lastTime).TotalMinutes >= 2))
            {
              client.state = 5;
              isChanged = true;
            }
            if ((client.state == 5) && ((now - client.lastTime).TotalMinutes < 2))
            {
              client.state = 0;
              isChanged = true;
            }

            // State 11, from M9, lasts two minutes from timeFrom, then becomes 0 if the client was
            // heard within two minutes, or 5 if not; state 10 has no such timeout and leaves only
            // through staleness or a new M message.
            if ((client.state == 11) && ((now - client.timeFrom).TotalMinutes > 2))
            {
              if ((now - client.lastTime).TotalMinutes < 2)
              {
                client.state = 0;
                isChanged = true;
              }
              else
              {
                client.state = 5;
                isChanged = true;
              }
            }

          }
        }
      }
      if (isChanged) { UpdateClientList(); }
    }
    public void checkConnected()
    {
      if (isCheckConnectedRunning) { return; }
      isCheckConnectedRunning = true;
      try
      {
        checkConnectedInner();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "checkConnected");
      }
      // The flag is cleared after the try/catch, so a logged exception doesn't block later ticks.
      isCheckConnectedRunning = false;
    }
    private void sendInitData(RemoteClient client)
    {
      Socket handler = client.handler;
      if (handler == null) { return; }
      // The greeting has three lines: V1.00, P followed by the password, then C, S or B for
      // innerState 0, 1 or 2. For example, with password abc during a shutdown the lines are
      // V1.00, Pabc and S. lastCmd is recorded only for S and B.
      string ret = String.Format("V{0}\nP{1}\n",
          "1.00",
          this.password);
      if (innerState == 0)
      {
        ret += "C\n";
      }
      else if (innerState == 1)
      {
        ret += "S\n";
        client.lastCmd = "S\n";
      }
      else if (innerState == 2)
      {
        ret += "B\n";
        client.lastCmd = "B\n";
      }

      byte[] sendBytes = Encoding.ASCII.GetBytes(ret);
      handler.Send(sendBytes);
    }
    /// <summary>
    /// Если есть залипший клиент - убрать его
    /// </summary>
    /// <param name="name"></param>
    private void CheckClients(string name)
    {
      RemoteClient client = null;
      lock (clients)
      {
        foreach (RemoteClient cl in clients)
        {
          // Only a client already marked stale (state 5) with the same name is removed and closed;
          // the scan keeps the last match, so at most one client is dropped per call.
          if ((cl.state == 5) && (cl.name == name)) { client = cl; }
        }
        if (client != null) { clients.Remove(client); client.handler.Close(); }
      }
    }

    private void AcceptCallback(IAsyncResult ar)
    {
      Socket listener, handler;
      try
      {
        listener = (Socket)ar.AsyncState;
        handler = listener.EndAccept(ar);
        // The next accept is posted before the new client is handled, so further connections keep
        // being accepted. If EndAccept throws, as after StopTcp closes the listener, nothing is
        // posted again and the loop ends.
        listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Accept callback");
        return;
      }
      try
      {
        RemoteClient client = new RemoteClient();
        client.handler = handler;
        lock (clients) { clients.Add(client); }
        sendInitData(client);
        handler.BeginReceive(client.buffer, 0, client.buffer.Length, 0,
            new AsyncCallback(ReadCallback), client);
        UpdateClientList();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Accept callback");
      }
    }
    /// <summary>
    /// M with a digit sets state 0 (for 0), 10 (for 1 or 2) or 11 (for 9). Any other digit leaves
    /// the state alone but still restarts timeFrom and marks a change. N sets the name and drops a
    /// stale namesake, T is answered with A, WP marks the client -1, and A and other letters are
    /// ignored.
    /// </summary>
    private void parseOne(string msg, RemoteClient client, Socket handler, ref bool isChanged)
    {
      if (msg.Length < 1) { return; }
      char key = msg[0];
      switch (key)
      {
        case 'A':
          break;
        case 'M':
          if (msg.Length >= 2)
          {
            if (msg[1] == '0') { client.state = 0; }
            if (msg[1] == '1') { client.state = 10; }
            if (msg[1] == '2') { client.state = 10; }
            if (msg[1] == '9') { client.state = 11; }
            client.timeFrom = DateTime.Now;
            isChanged = true;
          }
          break;
        case 'N':
          isChanged = true;
          // TrimEnd matters only when a whole chunk reaches here without being split.
          client.name = msg.Substring(1).TrimEnd('\n');
          CheckClients(client.name);
          break;
        case 'T':
          byte[] sendBytes = Encoding.ASCII.GetBytes("A\n");
          handler.Send(sendBytes);
          break;
        case 'W':
          if ((msg.Length > 1) && (msg[1] == 'P')) { client.state = -1; isChanged = true; }
          break;
        default:
          break;
      }
    }
    /// <summary>
    /// Close errors are ignored so the client is still removed and the list refreshed.
    /// </summary>
    private void onReadFail(RemoteClient client)
    {
      try { client.handler.Close(); }
      catch { }
      lock (clients) { clients.Remove(client); }
      UpdateClientList();
    }
    public void ReadCallback(IAsyncResult ar)
    {
      RemoteClient client = ar.AsyncState as RemoteClient;
      try
      {
        if (client == null) { return; }
        Socket handler = client.handler;
        // Every completed receive refreshes lastTime, even an empty one, and checkConnectedInner
        // measures staleness from this value.
        client.lastTime = DateTime.Now;
        int bytesRead = 0;
        try
        {
          bytesRead = handler.EndReceive(ar);
          if (!handler.Connected) { Log.debugInfo("Disconnected"); onReadFail(client); }
        }
        catch (ObjectDisposedException ex)
        {
          Log.debugError(ex, "Socket is disposed");
          onReadFail(client);
          return;
        }
        catch (Exception ex)
        {
          Log.debugError(ex, "on Read Socket");
          onReadFail(client);
          return;
        }
        // Zero bytes means the peer closed the connection; the client is dropped and no further
        // receive is posted.
        if (bytesRead <= 0)
        {
          onReadFail(client);
          return;
        }
        bool isChanged = false;
        string msg = Encoding.ASCII.GetString(client.buffer, 0, bytesRead);
        // A chunk with a newline after its first character is split, and each non-empty line is
        // parsed. Otherwise the whole chunk is parsed as one message. For example, T, newline, M1,
        // newline gives T and M1, and the empty tail is skipped.
        if (msg.IndexOf('\n') > 0)
        {
          string[] parts = msg.Split('\n');
          foreach (string part in parts)
          {
            if (part.Length == 0) { continue; }
            parseOne(part, client, handler, ref isChanged);
          }
        }
        else
        {
          parseOne(msg, client, handler, ref isChanged);
        }
        if (isChanged) { UpdateClientList(); }

        // Receiving is re-armed only after parsing, so each client has at most one pending receive
        // on its buffer.
        handler.BeginReceive(
            client.buffer, 0, client.buffer.Length, 0, new AsyncCallback(ReadCallback), client);
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "ReadCallback");
        onReadFail(client);
      }
    }

    public void SendToAll(String cmd)
    {
      // Encoded once and shared by every client's send; a client whose send throws is skipped so
      // the rest still get the command.
      byte[] byteData = Encoding.ASCII.GetBytes(cmd);
      lock (clients)
      {
        foreach (RemoteClient client in clients)
        {
          try
          {
            client.lastCmd = cmd;
            client.handler.BeginSend(byteData, 0, byteData.Length, 0,
                    new AsyncCallback(SendCallback), client);
          }
          catch { }
        }
      }
    }

    private void SendCallback(IAsyncResult ar)
    {
      RemoteClient client = ar.AsyncState as RemoteClient;
    }

    private void StopTcp()
    {
      // Closes every client socket and empties the list, then closes the listener, which ends the
      // accept loop through the exception in AcceptCallback.
      lock (clients)
      {
        foreach (RemoteClient client in clients)
        {
          try { client.handler.Close(); }
          catch (Exception) { }
        }
        clients.Clear();
      }

      try
      {
        if (listener != null)
        {
          listener.Close();
          listener.Dispose();
          listener = null;
        }
      }
      catch (Exception) { }
    }

    #region Config

    public void LoadConfig()
    {
      try
      {
        string ret = sqliteHelper.getConfig("remote_enabled");
        enabled = (ret == "1");
        ret = sqliteHelper.getConfig("remote_mode");
        mode = (ret == "1") ? Modes.Udp : Modes.Tcp;
        password = sqliteHelper.getConfig("remote_password");
        ret = sqliteHelper.getConfig("remote_ip");
        try
        {
          ip = IPAddress.Parse(ret);
        }
        catch (Exception)
        {
          ip = IPAddress.Parse("127.0.0.1");
        }
        ret = sqliteHelper.getConfig("remote_port");
        Int32.TryParse(ret, out port);

        if (port == 0) { port = 10100; }
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Ошибка загрузки параметров удалённого завершения работы");
      }

    }
    public void SaveConfig()
    {
      try
      {
        sqliteHelper.updateConfig("remote_enabled", enabled ? "1" : "0");
        // The mode is stored as its number, 0 or 1, which LoadConfig reads back.
        sqliteHelper.updateConfig("remote_mode", ((int)mode).ToString());
        sqliteHelper.updateConfig("remote_ip", ip.ToString());
        sqliteHelper.updateConfig("remote_port", port.ToString());
        sqliteHelper.updateConfig("remote_password", password);
        sqliteHelper.saveConfig();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "RemoteShutdowner.SaveConfig");
      }
    }

    public string IPToString()
    {
      byte[] ipbytes = ip.GetAddressBytes();
      return String.Format("{0:d3}.{1:d3}.{2:d3}.{3:d3}",
          ipbytes[0], ipbytes[1], ipbytes[2], ipbytes[3]);
    }
    #endregion
    /// <summary>
    /// Does nothing unless Start succeeded; sockets are closed first, then the ping timer is
    /// disposed.
    /// </summary>
    public void Stop()
    {
      if (!isRunning) { return; }
      StopTcp();
      isRunning = false;
      timerPing.Dispose();
      lock (clients) { clients.Clear(); }
    }
    /// <summary>
    /// Needs enabled from LoadConfig. The TCP listener starts whichever mode is configured, and
    /// mode is copied to runmode only on success.
    /// </summary>
    public void Start()
    {
      if (!enabled) { return; }
      if (StartTCP())
      {
        runmode = mode;
        isRunning = true;
      }
    }

    public void SendMsg(string msg)
    {
      // The newline is appended so the text forms one line for receivers; nothing is sent while
      // stopped.
      msg = msg + "\n";
      if (!isRunning) { return; }
      SendToAll(msg);
    }
    public bool RunShutdown()
    {
      // A repeat call while already in shutdown state is refused, so S goes out once per episode;
      // from low-battery state 2 a shutdown is still sent.
      if (!isRunning || (innerState == 1)) { return false; }
      SendToAll("S\n");
      innerState = 1;
      if (whenUpdateState != null) { whenUpdateState.Invoke(innerState != 0); }
      return true;
    }
    public bool LowBattery()
    {
      if (!isRunning || (innerState == 2)) { return false; }
      SendToAll("B\n");
      innerState = 2;
      if (whenUpdateState != null) { whenUpdateState.Invoke(innerState != 0); }
      return true;
    }
    /// <summary>
    /// Unlike the two methods above, cancel is sent even when the state is already 0.
    /// </summary>
    public bool CancelShutdown()
    {
      if (!isRunning) { return false; }
      SendToAll("C\n");
      innerState = 0;
      if (whenUpdateState != null) { whenUpdateState.Invoke(innerState != 0); }
      return true;
    }
    /// <summary>
    /// Maps a shutdown-manager state: 1 to shutdown, BattQue2min to low battery and 0 to cancel.
    /// The checks run in this order, each returns after acting, and any other value is ignored.
    /// </summary>
    public void onShutdownStateChange(int state)
    {
      if (state == 1) { RunShutdown(); return; }
      if (state == ShutdownManager.States.BattQue2min) { LowBattery(); return; }
      if (state == 0) { CancelShutdown(); return; }
    }
    /// <summary>
    /// parseOne answers an incoming T with A, and any reply a client sends refreshes its lastTime.
    /// </summary>
    public bool Ping()
    {
      if (!isRunning) { return false; }
      SendToAll("T\n");
      return true;
    }
  }
}
