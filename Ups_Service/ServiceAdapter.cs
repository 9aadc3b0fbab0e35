/*
 * Exchanges framed messages with another process through a 1 MB named shared-memory section
 * guarded by a named mutex, both granted to the world SID. Each read and write starts at offset 0
 * with a 4-byte header (direction, command, big-endian length) followed by UTF-8 text. Read
 * accepts only frames marked with direction 1, Send writes direction 2, and Reset zeroes the
 * header. addMessage keeps up to 50 pending lines, and sendMessages flushes as many as fit in 4 KB
 * as one ReqAns frame. Init must succeed before Read, Send or Reset.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

/*
In 1mb file:
 - header:
    -[0] indicator:
        ->1 - cs_service
        ->2 - service_cs
    -[1] associated with type msg
    -[2],[3] message length
 - message text from byte 4
*/

namespace Ups_Service
{
    public static class ServiceAdapter
    {
        public enum Commands : byte
        {
            None,
            Init,
            InitAns,
            Req,
            ReqAns,
            Cmd,
            CmdAns
        }
        
        /// <summary>
        /// Outgoing frames carry directionOut, and Read accepts only directionIn, so this process
        /// never reads back its own frames.
        /// </summary>
        private const byte directionOut = 2;
        private const byte directionIn = 1;

        /// <summary>
        /// readBuffer limits an incoming message to 4092 bytes of text after the 4-byte header.
        /// </summary>
        private static byte[] readBuffer = new byte[4096];
        private static byte[] writeBuffer = new byte[4096];

        private static MemoryMappedFile _file = null;
        private static Mutex _file_mutex = null;

        public static Boolean connectionState = false;
        public static Boolean usbState = false;
        public static String lastCmdAnswer = null;

        private static LinkedList<String> _messages = new LinkedList<string>();


        public static bool Init()
        {
            try
            {
                MemoryMappedFileSecurity securityMMF = new MemoryMappedFileSecurity();
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                securityMMF.AddAccessRule(new AccessRule<MemoryMappedFileRights>(everyone, MemoryMappedFileRights.ReadWrite, AccessControlType.Allow));
                MutexSecurity securityMutex = new MutexSecurity();
                securityMutex.AddAccessRule(new MutexAccessRule(everyone, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow));

                // The "Global\" prefix places the section and the mutex in the session-wide
                // namespace; CreateOrOpen joins a section that already exists.
                _file = MemoryMappedFile.CreateOrOpen("Global\\ups_service_file", 1048576, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, securityMMF, System.IO.HandleInheritability.None);
                Boolean createdNew;
                // The mutex is created unowned, so the first WaitOne by any process acquires it.
                _file_mutex = new Mutex(false, "Global\\ups_service_mut", out createdNew, securityMutex);
            }
            catch (System.IO.FileNotFoundException exn)
            {
                Log.logError("Ошибка инициализации MemoryMappedFiles\n" + exn.Message + "\n" + exn.StackTrace);
                return false;
            }
            catch (Exception ex)
            {
                Log.logError("Ошибка инициализации MemoryMappedFiles\n" + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
            return true;
        }

        public static void addMessage(String msg)
        {
            lock (_messages)
            {
                _messages.AddLast(msg);
                // Adding a 51st line drops the oldest, so only the 50 newest are kept.
                if (_messages.Count > 50)
                    _messages.RemoveFirst();
            }
        }

        public static void sendMessages()
        {
            try
            {
                if (_messages.Count == 0)
                    return;
                String str = "";
                lock (_messages)
                {
                    // столько сообщений, сколько входит в буфер обмена; остальные уйдут со следующим ответом
                    for (LinkedListNode<String> msg = _messages.First; msg != null; msg = _messages.First)
                    {
                        // A line is taken only if the total stays within 4096 - 16 = 4080 bytes;
                        // the first line is always taken. Example: three 2000-byte lines give
                        // 2001, then 4002, and the third would make 6003, so it waits for the next
                        // call.
                        if (str != "" && Encoding.UTF8.GetByteCount(str + msg.Value + "\n") > writeBuffer.Length - 16)
                            break;
                        str += msg.Value + "\n";
                        _messages.RemoveFirst();
                    }
                }
                ServiceAdapter.Send(ServiceAdapter.Commands.ReqAns, str);
            }
            catch (Exception ex)
            {
                Log.logError(ex, "Ошибка при отправке сообщений");
            }
        }

        public static void ResetMessages()
        {
            lock (_messages)
            {
                _messages.Clear();
            }
        }

        public static Boolean Read(out Commands type, out String message)
        {
            type = Commands.None;
            message = null;
            // The mutex is held for the whole read, and every return path releases it.
            _file_mutex.WaitOne();
            try
            {
                using (MemoryMappedViewStream stream = _file.CreateViewStream())
                {
                    // Each call creates a fresh view stream, so the header is always read from
                    // offset 0.
                    stream.Read(readBuffer, 0, 4);
                    if (readBuffer[0] != directionIn)
                    {
                        _file_mutex.ReleaseMutex();
                        return false;
                    }
                    type = (Commands)readBuffer[1];
                    // The length is big-endian: bytes 0x01 and 0x2C give 300.
                    int len = (readBuffer[2] << 8) + readBuffer[3];
                    // A length above 4092 is refused, so the text always fits in the buffer after
                    // the header.
                    if (len > readBuffer.Length - 4)
                    {
                        _file_mutex.ReleaseMutex();
                        return false;
                    }
                    stream.Read(readBuffer, 4, len);
                    message = System.Text.Encoding.UTF8.GetString(readBuffer, 4, len);
                }
            }
            catch (Exception e)
            {
                Log.logError(e, "Ошибка чтения из MMF");
                _file_mutex.ReleaseMutex();
                return false;            
            }
            _file_mutex.ReleaseMutex();
            return true;
        }

        public static void Send(Commands type)
        {
            Send(type, null);
        }

        public static void Send(Commands type, String message)
        {
            // An empty message writes 16 bytes: the direction, the type, a zero length and zero
            // padding.
            Array.Clear(writeBuffer, 0, 16);
            int bytesWritten = 0;
            writeBuffer[0] = directionOut;
            writeBuffer[1] = (byte)type;
            if (message == null || message.Length == 0)
            {
                bytesWritten = 16;
            }
            else
            {
                int len = Encoding.UTF8.GetBytes(message, 0, message.Length, writeBuffer, 4);
                // The length is stored big-endian, as Read decodes it; GetBytes throws if the text
                // needs more than the 4092 bytes left after the header.
                writeBuffer[2] = (byte)(len >> 8);
                writeBuffer[3] = (byte)(len & 0xff);
                // Example: a 100-byte message writes 116 bytes from the start of writeBuffer.
                bytesWritten = len + 16;
            }
            _file_mutex.WaitOne();
            try
            {
                using (MemoryMappedViewStream stream = _file.CreateViewStream())
                {
                    stream.Write(writeBuffer, 0, bytesWritten);
                }
            }
            catch (Exception e)
            {
                Log.logError(e, "Ошибка записи в MMF");
                _file_mutex.ReleaseMutex();
                return;
            }
            _file_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Writing 16 zero bytes sets the direction to 0, which Read refuses.
        /// </summary>
        public static void Reset()
        {
            Array.Clear(writeBuffer, 0, 16);
            _file_mutex.WaitOne();
            try
            {
                using (MemoryMappedViewStream stream = _file.CreateViewStream())
                {
                    stream.Write(writeBuffer, 0, 16);
                }
            }
            catch (Exception e)
            {
                Log.logError(e, "Ошибка записи в MMF / Reset");
                _file_mutex.ReleaseMutex();
                return;
            }
            _file_mutex.ReleaseMutex();
        }

        public static void Close()
        {
            // Once the mapping is disposed, later Read, Send or Reset calls fail inside their try
            // blocks and are logged.
            _file.Dispose();
        }
    }
}
