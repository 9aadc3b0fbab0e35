// Замена библиотеки UsbLibrary (HID-устройства под Windows), которую не раздаёт ни один реестр пакетов.
// Только то, что вызывает MainThread: устройство ищется по VendorId/ProductId через пакет HidSharp,
// байт 0 каждого отчёта - номер отчёта. При заданной переменной окружения UPS_EMULATOR вместо устройства
// работает Ups_Service.Emulator: команда до \r уходит в Emulator.Send, его ответы приходят через OnDataRecieved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HidSharp;
using Ups_Service;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class SpecifiedDevice
    {
        private UsbHidPort _port;

        public SpecifiedDevice(UsbHidPort port)
        {
            _port = port;
        }

        public void SendData(byte[] data)
        {
            _port.SendData(data);
        }
    }

    public class UsbHidPort
    {
        private static bool emulatorStarted = false;

        private HidStream _stream;
        private List<byte> _command = new List<byte>();

        public int VendorId;
        public int ProductId;
        public SpecifiedDevice SpecifiedDevice;

        public event EventHandler OnSpecifiedDeviceRemoved;
        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnDataSend;
        public event DataRecievedEventHandler OnDataRecieved;

        public void CheckDevicePresent()
        {
            if (SpecifiedDevice != null)
            {
                Raise(OnSpecifiedDeviceArrived);// при каждом вызове, пока устройство есть: MainThread ждет этого после ошибки записи
                return;
            }
            if (Environment.GetEnvironmentVariable("UPS_EMULATOR") != null)
            {
                SpecifiedDevice = new SpecifiedDevice(this);
                Raise(OnSpecifiedDeviceArrived);
                return;
            }
            HidDevice device = DeviceList.Local.GetHidDevices(VendorId, ProductId).FirstOrDefault();
            if (device == null || !device.TryOpen(out _stream))
                return;
            _stream.ReadTimeout = Timeout.Infinite;
            SpecifiedDevice = new SpecifiedDevice(this);
            Thread reader = new Thread(() => ReadReports(_stream, device.GetMaxInputReportLength()));
            reader.IsBackground = true;
            reader.Start();
            Raise(OnDeviceArrived);
            Raise(OnSpecifiedDeviceArrived);
        }

        public void SendData(byte[] data)
        {
            if (Environment.GetEnvironmentVariable("UPS_EMULATOR") == null)
            {
                HidStream stream = _stream;
                if (stream == null)
                    throw new InvalidOperationException("Устройство HID не открыто");
                stream.Write(data);
            }
            else
            {
                for (int i = 1; i < data.Length; i++)
                {
                    if (data[i] == 0x0d)
                    {
                        SendToEmulator(_command.ToArray());
                        _command.Clear();
                        break;
                    }
                    _command.Add(data[i]);
                }
            }
            Raise(OnDataSend);
        }

        private void SendToEmulator(byte[] command)
        {
            if (!emulatorStarted)
            {
                emulatorStarted = true;
                Emulator.WhenRecieve = message => DataRecieved(new byte[] { 0 }.Concat(message.Select(c => (byte)c)).ToArray());
                Emulator.Init();
            }
            Emulator.Send(command);
        }

        private void ReadReports(HidStream stream, int length)
        {
            byte[] buffer = new byte[length];
            try
            {
                while (true)
                {
                    int n = stream.Read(buffer, 0, length);
                    if (n > 0)
                        DataRecieved(buffer.Take(n).ToArray());
                }
            }
            catch (Exception)
            {
                stream.Dispose();
                _stream = null;
                SpecifiedDevice = null;
                Raise(OnSpecifiedDeviceRemoved);
                Raise(OnDeviceRemoved);
            }
        }

        private void DataRecieved(byte[] data)
        {
            if (OnDataRecieved != null)
                OnDataRecieved(this, new DataRecievedEventArgs(data));
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
