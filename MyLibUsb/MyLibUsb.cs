using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace MyLibUsb
{
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class DeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private string creationStackTrace;


        #region Instance constructors
        protected DeviceHandle()
            : base(true)
        {
            creationStackTrace = Environment.StackTrace; //save for debugging unexpected crashes
        } //DeviceHandle


        protected DeviceHandle(bool ownsHandle)
            : base(ownsHandle)
        {
            creationStackTrace = Environment.StackTrace; //save for debugging unexpected crashes
        } //DeviceHandle
        #endregion // Instance constructors


        /// <summary>
        /// Returns a new invalid (==null) device handle
        /// </summary>
        public static DeviceHandle Zero
        {
            get
            {
                return DangerousCreate(IntPtr.Zero);
            } // get
        } // Zero


        /// <summary>
        /// Creates a new device handle with the underlying unsafe pointer.
        /// </summary>
        /// <param name="unsafeHandle">the unsafe pointer to the device</param>
        /// <param name="ownsHandle">a value indicating whether the <see cref="DeviceHandle"/> owns the handle</param>
        /// <returns>the new device handle</returns>
        /// <remarks>
        /// <para>
        /// Despite its insecure name, this method doesn't actually *do* anything insecure!
        /// However, you should not use it unless you know what you are doing.
        /// </para>
        /// </remarks>
        public static DeviceHandle DangerousCreate(IntPtr unsafeHandle, bool ownsHandle)
        {
            DeviceHandle safeHandle = new DeviceHandle(ownsHandle);
            safeHandle.SetHandle(unsafeHandle);
            return safeHandle;
        } // DangerousCreate


        /// <summary>
        /// Creates a new (owned) device handle with the underlying unsafe pointer.
        /// </summary>
        /// <param name="unsafeHandle">the unsafe pointer to the device</param>
        /// <returns>the new device handle</returns>
        /// <remarks>
        /// <para>
        /// Despite its insecure name, this method doesn't actually *do* anything insecure!
        /// However, you should not use it unless you know what you are doing.
        /// </para>
        /// </remarks>
        public static DeviceHandle DangerousCreate(IntPtr unsafeHandle)
        {
            return DangerousCreate(unsafeHandle, true);
        } // DangerousCreate


        #region Object overrides
        public override string ToString()
        {
            return String.Format("{0} ({1})", this.handle, "DeviceHandle");
        }//ToString


        public override bool Equals(object obj)
        {
            if ((obj != null) && (obj.GetType() == typeof(DeviceHandle)))
                return ((DeviceHandle)obj).handle.Equals(this.handle);
            else
                return false;

        }//Equals


        public override int GetHashCode()
        {
            return this.handle.GetHashCode();

        }//GetHashCode
        #endregion //Object overrides


        #region Equality operators
        /// <summary>
        /// Compares the two DeviceHandle objects' internal value pointers to determine if they are the same.
        /// </summary>
        /// <param name="value1">
        /// The first <see cref="DeviceHandle"/> to compare.
        /// </param>
        /// <param name="value2">
        /// The second <see cref="DeviceHandle"/> to compare.
        /// </param>
        public static bool operator ==(DeviceHandle value1, DeviceHandle value2)
        {
            if (object.Equals(value1, null) && object.Equals(value2, null))
                return true;

            if (object.Equals(value1, null) || object.Equals(value2, null))
                return false;

            return (value1.handle == value2.handle);

        }//==


        /// <summary>
        /// Compares the two DeviceHandle objects' internal value pointers to determine if they are different.
        /// </summary>
        /// <param name="value1">
        /// The first <see cref="DeviceHandle"/> to compare.
        /// </param>
        /// <param name="value2">
        /// The second <see cref="DeviceHandle"/> to compare.
        /// </param>
        public static bool operator !=(DeviceHandle value1, DeviceHandle value2)
        {
            if (object.Equals(value1, null) && object.Equals(value2, null))
                return false;

            if (object.Equals(value1, null) || object.Equals(value2, null))
                return true;

            return (value1.handle != value2.handle);

        }//!=

        #endregion //Equality operators


        #region Overrides of SafeHandle Members
        protected override bool ReleaseHandle()
        {
            UsbNativeMethods.Close(this.handle);
            return true;
        }

        #endregion //Overrides of SafeHandle Members

    } //DeviceHandle

    public static class MyUsb
    {
        private static DeviceHandle _device;

        private static ushort uVendorId = 0x665;
        private static ushort uProductId = 0x5161;
        private static ushort uInterface = 0;
        private static byte bEndPoint = 0x81;
        private const byte LIBUSB_ENDPOINT_OUT = 0x00;
        private const byte LIBUSB_RECIPIENT_INTERFACE = 0x01;
        private const byte LIBUSB_REQUEST_TYPE_CLASS = (0x01 << 5);
        private const int LIBUSB_ERROR_TIMEOUT = -7;

        public static int Init()
        {
            IntPtr ptr = IntPtr.Zero;
            return UsbNativeMethods.Init(ref ptr);
        }

        public static void Open()
        {
            IntPtr ptr = UsbNativeMethods.OpenDeviceWithVidPid(IntPtr.Zero, uVendorId, uProductId);
            int tries = 3;
            while((ptr == IntPtr.Zero) && (tries>0))
            {
                ptr = UsbNativeMethods.OpenDeviceWithVidPid(IntPtr.Zero, uVendorId, uProductId);
                Thread.Sleep(100);
                tries--;
            }
            if (ptr == IntPtr.Zero)
            {
                throw new Exception("Cannot open usb device");
            }
            _device = DeviceHandle.DangerousCreate(ptr);
            if (_device == null)
            {
                throw new Exception("Device not found");
            }

            UsbNativeMethods.DetachKernelDriver(_device, uInterface);

            int result = UsbNativeMethods.SetConfiguration(_device, 1);
            if (result != 0)
            {
                throw new Exception("Configuration not set:" + result.ToString());
            }
            result = UsbNativeMethods.ClaimInterface(_device, uInterface);
            if (result != 0)
            {
                throw new Exception("Claim interface failed:" + result.ToString());
            }
        }

        public unsafe static int Write(byte[] data, ushort length, int offset)
        {
            if (length > 8) throw new Exception("data too long, 8 bytes avaliable maximum");

            int result;
            fixed (byte* dataPtr = data)
            {
                result = UsbNativeMethods.ControlTransfer(_device, LIBUSB_REQUEST_TYPE_CLASS | LIBUSB_RECIPIENT_INTERFACE | LIBUSB_ENDPOINT_OUT, (byte)0x09, (ushort)0x0300, 0, (dataPtr + offset), length, 1000);
            }
            return result;
        }

        public unsafe static int Read(byte[] buffer)
        {
            int transferred = 0;
            int offset = 0;
            int bufferSize = buffer.Length;
            if (bufferSize < 8) throw new Exception("Buffer too small, need 8");
            fixed (byte* bufPtr = buffer)
            {
                int rv = UsbNativeMethods.InterruptTransfer(_device, bEndPoint, (bufPtr + offset), 8, ref transferred, 5000);
                if (rv < 0) throw new Exception("Error while reading");
                while (rv == 0)
                {
                    offset += transferred;
                    if ((offset + 8) > bufferSize) throw new Exception("Buffer too small, need " + (offset + 8));
                    rv = UsbNativeMethods.InterruptTransfer(_device, bEndPoint, (bufPtr + offset), 8, ref transferred, 200);
                }//while
                if (rv != LIBUSB_ERROR_TIMEOUT) throw new Exception("Error while reading");//конец ответа - только таймаут
                offset += transferred;
            }//fixed
            return offset;
        }//Read

        public static void Close()
        {
            UsbNativeMethods.ReleaseInterface(_device, uInterface);
            UsbNativeMethods.AttachKernelDriver(_device, uInterface);
            _device.Dispose();
        }

        public static void Exit()
        {
            UsbNativeMethods.Exit(IntPtr.Zero);
        }
    }
}
