/*
 * Gives one process a two-way text channel over two named pipes: each side hosts a server pipe it
 * writes to and connects as a client to the other side's pipe to read from. The service hosts
 * ups_service_service and reads ups_service_agent, and the agent does the reverse. Start picks the
 * names by mode and launches a background writer thread and reader thread. Callers enqueue
 * outgoing strings with AddMessageToSend and collect incoming ones with getMessage or the
 * whenMessageReceived callback. Each thread reconnects after failures and keeps running while its
 * state field is 1; Stop asks both to finish.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace garmeLin
{
    public class PipeThread
    {
        public static PipeThread mainPipe;
        private const string servicePipeName = "ups_service_service";
        private const string agentPipeName = "ups_service_agent";

        public enum Mode
        {
            service,
            agent
        }
        private NamedPipeServerStream _serverStream;
        private NamedPipeClientStream _clientStream;
        /// <summary>
        /// Outgoing strings, filled by AddMessageToSend and drained by the server thread; every
        /// access locks the queue object itself.
        /// </summary>
        Queue<string> _messagesToSend = new Queue<string>();
        /// <summary>
        /// Incoming strings, filled by the client thread and drained by getMessage; unlike the send
        /// queue it has no size limit.
        /// </summary>
        Queue<string> _receivedMessages = new Queue<string>();
        private int _messagesToSendLimit = 10; // przecina kolejkę w zakresie messagesToSend do wielkości _messagesToSendLimit o ile jest powyżej 
        Thread _serverThread;
        Thread _clientThread;
        byte[] _serverBuffer = new byte[16384];
        /// <summary>
        /// Each Read takes at most 16384 bytes, so a longer burst arrives as several queued
        /// strings.
        /// </summary>
        byte[] _clientBuffer = new byte[16384];
        int _serverState = 0; // 0-nulled 1-enabled 2-disable_request 3-disabled
        int _clientState = 0; // 0-nulled 1-enabled 2-disable_request 3-disabled
        private string _prefix = "";
        private Mode _mode;

        /// <summary>
        /// Invoked on the client thread for every chunk read, after the chunk is queued; a handler
        /// that touches a form has to marshal to the UI thread itself.
        /// </summary>
        public onMessageReceived whenMessageReceived;
        public delegate void onMessageReceived(string msg);

        public PipeThread()
        {
        }

        /// <summary>
        /// The mode decides which pipe this side serves and which it connects to; each call starts
        /// a new writer and reader thread.
        /// </summary>
        public void Start(Mode mode_)
        {
            _mode = mode_;
            switch (_mode)
            {
                case Mode.service:
                    _prefix = "service";
                    break;
                case Mode.agent:
                    _prefix = "agent";
                    break;
                default:
                    throw new ArgumentException("");
            }

            StartServerThread();
            StartClientThread();
        }

        /// <summary>
        /// Writer loop: create the server pipe, wait for the peer, then send queued messages until
        /// the state changes or a write fails; any failure drops the pipe and starts over.
        /// </summary>
        private void ServerThread()
        {
            while (true)
            {
                if (_serverState != 1)
                    return;

                try
                {
                    #region open and listen
                    // The pipe allows a single instance, so if this name already has an open
                    // server the constructor throws and the catch retries a second later.
                    if (_mode == Mode.service)
                        _serverStream = new NamedPipeServerStream(servicePipeName, PipeDirection.InOut, 1);
                    else if (_mode == Mode.agent)
                        _serverStream = new NamedPipeServerStream(agentPipeName, PipeDirection.InOut, 1);
                    else return;

                    // Blocks until the other side's client connects; the state field is not
                    // checked while waiting.
                    _serverStream.WaitForConnection();
                    #endregion
                }
                catch (Exception)
                {
                    try
                    {
                        _serverStream.Dispose();
                    }
                    catch { }
                    Thread.Sleep(1000);
                    continue;
                }

                #region communication loop
                try
                {
                    // Declared per connection, so a failed drain only switches to fixed pauses for
                    // the current peer.
                    bool _useWaitForPipeDrain = true;
                    while (_serverState == 1)
                    {
                        int cnt;
                        // The count is read under the lock but the write happens outside it, so
                        // AddMessageToSend is not held up by a slow pipe.
                        lock (_messagesToSend)
                        {
                            cnt = _messagesToSend.Count;
                        }

                        while (cnt > 0)
                        {
                            string outMsg = null;
                            lock (_messagesToSend)
                            {
                                if (_messagesToSend.Count > 0)
                                    outMsg = _messagesToSend.Dequeue();
                            }

                            // Messages go out as raw UTF-8 bytes with no length or separator; the
                            // reader only sees a byte stream and splits it by its Read calls.
                            byte[] byteMessage = Encoding.UTF8.GetBytes(outMsg);
                            _serverStream.Write(byteMessage, 0, byteMessage.Length);
                            if (_useWaitForPipeDrain)
                            {
                                try
                                {
                                    // okresowe czekanie na realne wysłanie danych przez pipe
                                    _serverStream.WaitForPipeDrain();
                                }
                                catch
                                {
                                    // wystąpił błąd to wyłączam funkcje WaitForPipeDrain 
                                    _useWaitForPipeDrain = false;
                                    // i dodaje czasowe przerwy
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                            // With the pause above, each message costs at least 10 ms, or 20 ms
                            // once draining is off, so ten queued messages then take about 200 ms.
                            Thread.Sleep(10);

                            lock (_messagesToSend)
                            {
                                cnt = _messagesToSend.Count;
                            }
                        }

                        Thread.Sleep(100);
                    }
                    #endregion
                }
                catch (Exception)
                {
                    // Any exception while sending discards this stream; the outer loop builds a
                    // new one after 100 ms.
                    try
                    {
                        _serverStream.Close();
                        _serverStream.Dispose();
                    }
                    catch
                    {
                    }
                    Thread.Sleep(100);
                    continue;
                }
                // Reached only when the state left 1, so the thread ends instead of reconnecting.
                break;
            }
            _serverState = 3;
        }
        public void StartServerThread()
        {
            _serverThread = new Thread(ServerThread);
            _serverThread.IsBackground = true;
            // The state is set before Start so the new thread's first check already sees 1.
            _serverState = 1;
            _serverThread.Start();
        }

        public void StopServerThread()
        {
            // Value 2 makes the loops exit at their next state check, after which the thread
            // itself sets 3.
            _serverState = 2;
            int c = 20;
            // czeka 2 sekundy na reakcje wątków, dalej abortuje
            while (c > 0 && _serverState == 2)
            {
                Thread.Sleep(100);
                c--;
            }

            if (_serverState == 2)
            {
                _serverThread.Abort();
                Thread.Sleep(100);
            }

            // Reset to 0 whether the thread ended on its own or was aborted.
            _serverState = 0;
            try
            {
                _serverStream.Close();
                _serverStream.Dispose();
            }
            catch { }
        }

        public void AddMessageToSend(string msg)
        {
            lock (_messagesToSend)
            {
                try
                {
                    // Drops the oldest message only when more than the limit are waiting, so the
                    // queue holds up to limit plus one: with a limit of 10, an 11-item queue loses
                    // its head and is back to 11 after the enqueue. A limit of 0 or less turns
                    // trimming off.
                    if (_messagesToSendLimit > 0 && _messagesToSend.Count > _messagesToSendLimit)
                    {
                        _messagesToSend.Dequeue();
                    }
                    _messagesToSend.Enqueue(msg);
                }
                catch { }
            }
        }
        /// <summary>
        /// Returns the oldest received chunk, or null when nothing is waiting; a returned chunk is
        /// removed from the queue.
        /// </summary>
        public string getMessage()
        {
            lock (_receivedMessages)
            {
                try
                {
                    if (_receivedMessages.Count == 0)
                        return null;

                    return _receivedMessages.Dequeue();
                }
                catch
                {
                    return null;
                }
            }
        }

        public void Stop()
        {
            // Reader first, then writer; each may wait up to two seconds, so Stop can take about
            // four.
            StopCliendThread();
            StopServerThread();
        }


        /// <summary>
        /// Reader loop: connect to the other side's server pipe, read chunks until the state
        /// changes or the pipe goes quiet, then reconnect.
        /// </summary>
        public void ClientThread()
        {
            while (_clientState == 1)
            {
                #region open
                try
                {
                    if (_mode == Mode.service)
                        _clientStream = new NamedPipeClientStream(agentPipeName);
                    else if (_mode == Mode.agent)
                        _clientStream = new NamedPipeClientStream(servicePipeName);
                    else return;

                    // Connect without a timeout waits until the peer's server pipe exists and
                    // accepts; the state is not checked meanwhile.
                    _clientStream.Connect();
                }
                catch (Exception)
                {
                    try
                    {
                        _clientStream.Dispose();
                    }
                    catch { }
                    Thread.Sleep(1000);
                    continue;
                }
                #endregion

                #region receiving messages
                try
                {
                    int _noDataCounter = 0;
                    // Read returns 0 once the writer has closed its end; three zero reads in a
                    // row, about 300 ms with the sleeps, are treated as a lost connection.
                    while (_clientState == 1 && _noDataCounter < 3)
                    {
                        int bytesRead = _clientStream.Read(_clientBuffer, 0, _clientBuffer.Length);
                        if (bytesRead > 0)
                        {
                            string msg = Encoding.UTF8.GetString(_clientBuffer, 0, bytesRead);
                            lock (_receivedMessages)
                            {
                                _receivedMessages.Enqueue(msg);
                            }

                            if (whenMessageReceived != null)
                                whenMessageReceived(msg);

                            if (_noDataCounter > 0)
                                _noDataCounter = 0;

                            Thread.Sleep(10);
                        }
                        else
                        {
                            _noDataCounter++;
                            Thread.Sleep(100);
                        }
                    }

                    // Quiet pipe: drop this stream and reconnect; a state change instead falls
                    // through to the break below.
                    if (_noDataCounter >= 3)
                    {
                        _clientStream.Close();
                        _clientStream.Dispose();
                        Thread.Sleep(100);
                        continue;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        _clientStream.Dispose();
                    }
                    catch { }
                    Thread.Sleep(100);
                    continue;
                }
                #endregion
                break;
            }
            // Lets StopCliendThread see that the reader has finished.
            _clientState = 3;
        }

        public void StartClientThread()
        {
            _clientThread = new Thread(ClientThread);
            _clientThread.IsBackground = true;
            _clientState = 1;
            _clientThread.Start();
        }

        public void StopCliendThread()
        {
            _clientState = 2;
            int c = 20;
            // czeka 2 sekundy na reakcje wątków, dalej abortuje
            while (c > 0 && _clientState == 2)
            {
                Thread.Sleep(100);
                c--;
            }

            if (_clientState == 2)
            {
                _clientThread.Abort();
                Thread.Sleep(100);
            }

            _clientState = 0;
            try
            {
                _clientStream.Close();
                _clientStream.Dispose();
            }
            catch { }
        }
    }

}
