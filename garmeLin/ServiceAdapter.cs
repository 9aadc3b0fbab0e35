/*
 * Exchanges short command packets with a separate service through a named global memory-mapped
 * file guarded by a named global mutex. Init must succeed before any other call, because it opens
 * both objects and sets isConnected. Any read or write exception closes both objects and clears
 * isConnected, so Init has to be called again before further use. Every packet starts at offset 0
 * of the mapping with a direction byte, a command byte and a two-byte big-endian payload length,
 * followed by UTF-8 text from offset 4.
 */
using System;
using System.Text;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Security.AccessControl;

namespace garmeLin
{
  public static class ServiceAdapter
  {
    private const byte directionIn = 2;
    private const byte directionOut = 1;
    private const byte directionSpec = 3;

    private static MemoryMappedFile _file;
    private static Mutex _file_mutex;
    /// <summary>
    /// Both buffers are static and shared by every caller; the send methods lock writeBuffer so
    /// that only one thread fills and writes it at a time.
    /// </summary>
    static byte[] readBuffer = new byte[4096];
    static byte[] writeBuffer = new byte[4096];

    public enum Commands : byte
    {
      None = 0,
      Init = 1,
      InitAns = 2,
      Req = 3,
      ReqAns = 4,
      Cmd = 5,
      CmdAns = 6,
      Stop = 101,
      StopAck = 102
    }

    public static bool isConnected = false;
    #region Read and Write
    /// <summary>
    /// Returns false and leaves isConnected unchanged if either named object cannot be opened, for
    /// example when the service has not yet created it; details go to the trace log.
    /// </summary>
    public static bool Init()
    {
      try
      {
        _file = MemoryMappedFile.OpenExisting(@"Global\ups_service_file", MemoryMappedFileRights.ReadWrite);
        _file_mutex = Mutex.OpenExisting(@"Global\ups_service_mut", MutexRights.Synchronize | MutexRights.Modify);
        isConnected = true;
      }
      catch (System.IO.FileNotFoundException ex)
      {
        Log.debugInfo("Ошибка инициализации MemoryMappedFiles\n" + ex.Message + "\n" + ex.StackTrace);
        return false;
      }
      catch (Exception ex)
      {
        Log.debugInfo("Ошибка инициализации MemoryMappedFiles\n" + ex.Message + "\n" + ex.StackTrace);
        return false;
      }
      return true;
    }

    public static void Close()
    {
      try
      {
        _file.Dispose();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Ошибка закрытия файла");
      }
      try
      {
        _file_mutex.Close();
        _file_mutex.Dispose();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Ошибка закрытия файла");
      }
    }

    /// <summary>
    /// Returns false with type None and message null when the packet at offset 0 is not marked
    /// directionIn, so an outbound or reset packet is never read back as input.
    /// </summary>
    public static bool Read(out Commands type, out string message)
    {
      type = Commands.None;
      message = null;

      // The mutex is held for the whole read and released on every return path, including the
      // error path.
      _file_mutex.WaitOne();
      try
      {
        using (MemoryMappedViewStream stream = _file.CreateViewStream())
        {
          stream.Read(readBuffer, 0, 4);
          if (readBuffer[0] != directionIn)
          {
            _file_mutex.ReleaseMutex();
            return false;
          }
          type = (Commands)readBuffer[1];
          // The length is big-endian: bytes 0x01 and 0x2C give 256 + 44 = 300 payload bytes.
          int count = ((readBuffer[2] << 8) + readBuffer[3]);
          stream.Read(readBuffer, 4, count);
          message = Encoding.UTF8.GetString(readBuffer, 4, count);
        }
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Ошибка чтения из MMF");
        _file_mutex.ReleaseMutex();
        Close();
        isConnected = false;
        return false;
      }
      _file_mutex.ReleaseMutex();
      return true;
    }

    public static void Send(Commands type)
    {
      Send(type, null);
    }

    public static void Send(Commands type, string message)
    {
      // Prepare an buffer
      lock (writeBuffer)// буфер общий для потоков агента: заполняется и пишется одним потоком за раз
      try
      {
        // Only the 16-byte header area is cleared; a payload longer than 12 bytes overwrites the
        // rest of the buffer beyond it.
        Array.Clear(writeBuffer, 0, 16);
        int writeLength = 0;
        writeBuffer[0] = directionOut;
        writeBuffer[1] = (byte)type;
        if (message == null || message.Length == 0)
        {
          writeLength = 16;
        }
        else
        {
          // count is in UTF-8 bytes, not characters: "TL" gives 2, but each Cyrillic letter takes
          // two bytes.
          int count = Encoding.UTF8.GetBytes(message, 0, message.Length, writeBuffer, 4);
          writeBuffer[2] = (byte)((count >> 8) & 0xFF);
          writeBuffer[3] = (byte)(count & 0xFF);
          // The message "TL" writes 2 + 16 = 18 bytes, with 0x00 0x02 in the length bytes.
          writeLength = count + 16;
        }

        // The mutex is taken only after the packet is fully built in writeBuffer, so the shared
        // mapping is held just for the write.
        _file_mutex.WaitOne();
        try
        {
          using (MemoryMappedViewStream stream = _file.CreateViewStream())
          {
            stream.Write(writeBuffer, 0, writeLength);
          }
        }
        catch (Exception ex)
        {
          Log.debugError(ex, "Ошибка записи в MMF");
          _file_mutex.ReleaseMutex();
          Close();
          isConnected = false;
          return;
        }
        _file_mutex.ReleaseMutex();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Непредвиденная ошибка в ServiceAdapter.Send");
      }
    }

    /// <summary>
    /// Uses the same framing as Send but marks the packet directionIn, the direction that Read
    /// accepts, and sends no payload, so the length bytes stay zero.
    /// </summary>
    public static void SendSpecial(Commands type)
    {
      // Prepare an buffer
      lock (writeBuffer)
      try
      {
        Array.Clear(writeBuffer, 0, 16);
        int writeLength = 0;
        writeBuffer[0] = directionIn;
        writeBuffer[1] = (byte)type;

        writeLength = 16;

        _file_mutex.WaitOne();
        try
        {
          using (MemoryMappedViewStream stream = _file.CreateViewStream())
          {
            stream.Write(writeBuffer, 0, writeLength);
          }
        }
        catch (Exception ex)
        {
          Log.debugError(ex, "Ошибка записи в MMF");
          _file_mutex.ReleaseMutex();
          Close();
          isConnected = false;
          return;
        }
        _file_mutex.ReleaseMutex();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Непредвиденная ошибка в ServiceAdapter.Send");
      }
    }

    /// <summary>
    /// Zeroing the header sets the direction byte to 0, so Read returns false until a new inbound
    /// packet is written.
    /// </summary>
    public static void Reset()
    {
      // Prepare an buffer
      Array.Clear(writeBuffer, 0, 16);

      _file_mutex.WaitOne();
      try
      {
        using (MemoryMappedViewStream stream = _file.CreateViewStream())
        {
          stream.Write(writeBuffer, 0, 16);
        }
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Ошибка записи в MMF / Reset");
        _file_mutex.ReleaseMutex();
        Close();
        isConnected = false;
        return;
      }
      _file_mutex.ReleaseMutex();
    }

    public static void sendCommand(string cmd)
    {
      ServiceAdapter.Send(ServiceAdapter.Commands.Cmd, cmd);
    }
    #endregion
  }
}
