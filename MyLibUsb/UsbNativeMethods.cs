using System;
using System.Runtime.InteropServices;

namespace MyLibUsb
{
	public static class UsbNativeMethods
	{

#region Constants

		internal const string	LibUsbNativeLibrary = "libusb-1.0.so";
		internal const CallingConvention	LibUsbCallingConvention = CallingConvention.Cdecl;

#endregion
	
#region Native methods

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_init", CallingConvention = LibUsbCallingConvention)]
		public static extern int Init(ref IntPtr ctx);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_exit", CallingConvention = LibUsbCallingConvention)]
		public static extern void Exit(IntPtr ctx);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_strerror", CallingConvention = LibUsbCallingConvention)]
		public static extern IntPtr StrError(int errcode);

		// DeviceHandle libusb_open_device_with_vid_pid(Context ctx, ushort vendorId, ushort productId);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_open_device_with_vid_pid", CallingConvention = LibUsbCallingConvention)]
		public static extern IntPtr OpenDeviceWithVidPid(IntPtr ctx, UInt16 vendorId, UInt16 productId);

		// int libusb_detach_kernel_driver(in DeviceHandle devHandle, int interfaceNumber);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_detach_kernel_driver", CallingConvention = LibUsbCallingConvention)]
		public static extern int DetachKernelDriver(DeviceHandle devHandle, int interfaceNumber);

		// int libusb_attach_kernel_driver(in DeviceHandle devHandle, int interfaceNumber);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_attach_kernel_driver", CallingConvention = LibUsbCallingConvention)]
		public static extern int AttachKernelDriver(DeviceHandle devHandle, int interfaceNumber);

		// int libusb_set_auto_detach_kernel_driver(in DeviceHandle devHandle, int enable);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_set_auto_detach_kernel_driver", CallingConvention = LibUsbCallingConvention)]
		public static extern int SetAutoDetachKernelDriver(DeviceHandle devHandle, int enable);

		// int libusb_set_configuration(in DeviceHandle devHandle, int configuration);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_set_configuration", CallingConvention = LibUsbCallingConvention)]
		public static extern int SetConfiguration(DeviceHandle devHandle, int configuration);
		
		// int libusb_claim_interface(in DeviceHandle devHandle, int interfaceNumber);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_claim_interface", CallingConvention = LibUsbCallingConvention)]
		public static extern int ClaimInterface(DeviceHandle devHandle, int interfaceNumber);

		// int libusb_control_transfer(in DeviceHandle devHandle, byte requestType, byte brequest, ushort wvalue, ushort windex, in byte[] data, ushort wlength, uint timeout);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_control_transfer", CallingConvention = LibUsbCallingConvention)]
		public static extern unsafe int ControlTransfer(
			DeviceHandle				devHandle, 
			byte						requestType, 
			byte						brequest, 
			ushort						wvalue, 
			ushort						windex, 
			byte*						data, 
			ushort						wlength, 
			uint						timeout);

		// int libusb_bulk_transfer(in DeviceHandle devHandle, byte endpoint, in byte[] data, int length, out int actualLength, uint timeout);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_bulk_transfer", CallingConvention = LibUsbCallingConvention)]
		public static extern unsafe int BulkTransfer(
			DeviceHandle				devHandle, 
			byte						endpoint,
			byte*						data,
			int							length,
			ref int						actualLength,
			uint						timeout);

		// int libusb_interrupt_transfer(in DeviceHandle devHandle,byte endpoint, in byte[] data, int length, out int actualLength, uint timeout);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_interrupt_transfer", CallingConvention = LibUsbCallingConvention)]
		public static extern unsafe int InterruptTransfer(
			DeviceHandle				devHandle, 
			byte						endpoint,
			byte*						data,
			int							length,
			ref int						actualLength,
			uint						timeout);

		// int libusb_release_interface(DeviceHandle devHandle, int interfaceNumber);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_release_interface", CallingConvention = LibUsbCallingConvention)]
		public static extern int ReleaseInterface(DeviceHandle devHandle, int interfaceNumber);

		// void libusb_close(IntPtr devHandle);

		[DllImport(LibUsbNativeLibrary, EntryPoint = "libusb_close", CallingConvention = LibUsbCallingConvention)]
		public static extern void Close(IntPtr devHandle);


#endregion
	}
}
