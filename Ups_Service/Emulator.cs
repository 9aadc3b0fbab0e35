/*
 * Simulates the UPS in-process. Send turns command bytes into text and queues it, and a background
 * loop answers with fixed replies through the WhenRecieve callback. Each loop cycle of about 300
 * ms handles at most one command and one reply and steps the test countdown. Only the mode and
 * relay state change; other queries get canned text or (NAK.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ups_Service
{
    public static class Emulator
    {
        public delegate void dWhenRecieve(string message);
        /// <summary>
        /// Called on the loop thread with each reply, trailing \r included.
        /// </summary>
        public static dWhenRecieve WhenRecieve;

        static Queue<string> inputQueue = new Queue<string>();
        static Queue<string> outputQueue = new Queue<string>();

        public static void Init()
        {
            Thread t = new Thread(MainThread);
            t.IsBackground = true;

            t.Start();

            _mode = 0;
        }

        public static void Send(byte[] data)
        {
            // Zero bytes are dropped, so a null-padded buffer becomes the bare command text.
            string msg = "";
            for (int i = 0; i < data.Length; i++)
                if (data[i] != 0)
                    msg += ((char)data[i]);

            lock (inputQueue)
            {
                inputQueue.Enqueue(msg);
            }
        }

        /// <summary>
        /// The inputQueue lock is held for the whole cycle, sleeps and WhenRecieve call included,
        /// so Send from other threads waits until the cycle ends; the lock is reentrant, so a
        /// callback on this thread can still call Send. With no backlog, a reply is delivered in
        /// the cycle its command was read.
        /// </summary>
        static void MainThread()
        {
            while (true)
            {
                try
                {
                    lock (inputQueue)
                    {
                        if (inputQueue.Count > 0)
                            parseMessage(inputQueue.Dequeue());
                        Thread.Sleep(100);

                        if (outputQueue.Count > 0)
                        {
                            string msg;
                            lock (outputQueue)
                            {
                                msg = outputQueue.Dequeue();
                            }

                            if (WhenRecieve != null)
                                WhenRecieve(msg);
                        }

                        stateChanging();

                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex) { Log.logError("Error in emulator:" + ex.Message); }// ошибка одной команды не останавливает эмулятор
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// _mode selects the QMOD reply (0 is L, 1 is B, 2 is T); _countdown counts loop cycles
        /// left in test mode; _relay1 is what QSK1 reports.
        /// </summary>
        static int _mode = 0;
        static Random _rnd = new Random();
        static int _countdown = 0;
        static bool _relay1 = true;

        /// <summary>
        /// A countdown of zero is idle; only the step from 1 to 0 returns the mode to 0.
        /// </summary>
        static void stateChanging()
        {
            if(_countdown > 0)
            {
                _countdown--;
                if(_countdown == 0)
                {
                    _mode = 0;
                    Log.logError("Mode switched to normal");
                }
            }
        }

        static void SendAnswer(string msg)
        {
            lock (outputQueue)
            {
                outputQueue.Enqueue(msg);
            }
        }

        static void parseMessage(string msg)
        {
            if (msg.Length < 1)
                return;

            var c = msg[0];

            // Any command starting with T counts as a test; 50 cycles of about 300 ms keep QMOD at
            // T for roughly 15 seconds.
            if(c == 'T')
            {

                SendAnswer("(ACK\r");
                _countdown = 50;
                _mode = 2;
                Log.logError("Mode switched to battery test");
                return;
            }

            // Replies use the framing '(' then data then '\r'.
            switch (msg)
            {
                case "QMD":
                    SendAnswer("(" + "#############LG " + "###1000 70 3/1 230 230 02 12.0" + "\r");
                    break;

                case "QRI":
                    SendAnswer("(" + "225.5 002 011.5 50.0" + "\r");
                    break;

                case "QBYV":
                    SendAnswer("(" + "264 176" + "\r");
                    break;

                case "QBYF":
                    SendAnswer("(" + "55.0 45.0" + "\r");
                    break;

                case "QHE":

                    SendAnswer("(" + "215 200" + "\r");
                    break;

                case "QFLAG":
                    SendAnswer("(" + "EpbroDegd" + "\r");
                    break;
                    
                case "QSKT1":
                    SendAnswer("(" + "005" + "\r");
                    break;

                case "QBV":
                    SendAnswer("(" + "012.0 06 01 050 060" + "\r");
                    break;

                case "QMOD":
                    string answer;
                    switch(_mode)
                    {
                        case 0:
                            answer = "(L" + "\r"; break;
                        case 1:
                            answer = "(B" + "\r"; break;
                        case 2:
                            answer = "(T" + "\r"; break;

                        // A _mode outside 0 to 2 answers (NAK.
                        default:
                            answer = "(NAK\r"; break;
                    }

                    SendAnswer(answer);
                    break;

                case "QSK1":
                    SendAnswer(_relay1 ? "(1\r" : "(0\r");
                    break;

                case "SKON1":
                    SendAnswer("(" + "ACK" + "\r");
                    _relay1 = true;
                    break;

                case "SKOFF1":
                    SendAnswer("(" + "ACK" + "\r");
                    _relay1 = false;
                    break;

                case "QWS":
                    SendAnswer("(0000000000000000000000000000000000000000000000000000000000000000" + "\r");
                    break;
                    
                case "Q3PV":
                    SendAnswer("(NAK" + "\r");
                    break;

                case "Q3OV":
                    SendAnswer("(NAK" + "\r");
                    break;

                case "Q3OC":
                    SendAnswer("(NAK" + "\r");
                    break;

                case "Q3LD":
                    SendAnswer("(NAK" + "\r");
                    break;

                case "Q3YV":
                    SendAnswer("(NAK" + "\r");
                    break;

                case "QYF":
                    SendAnswer("(NAK" + "\r");
                    break;
                                        
                case "QGS":
                    SendAnswer("(" + "220.2 50.0 220.0 50.0 027.0 100 345.8 344.9 241.0 241.5 045.0 100000000000" + "\r");
                    break;

                case "QFS":
                    SendAnswer("(OK" + "\r");
                    break;

                case "CT":
                    SendAnswer("(" + "ACK" + "\r");
                    _mode = 0;
                    break;

                // SOFF sets mode 1 with no countdown, so it holds until SON or CT.
                case "SOFF":
                    SendAnswer("(" + "ACK" + "\r");
                    _mode = 1;
                    break;

                case "SON":
                    SendAnswer("(" + "ACK" + "\r");
                    _mode = 0;
                    break;

                // Unrecognised commands are logged and answered with (NAK.
                default:
                    Log.logError("Unknown command:" + msg);
                    SendAnswer("(NAK\r");
                    break;
            }
        }


    }
}
