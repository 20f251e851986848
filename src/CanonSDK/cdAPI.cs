/*
 * Declares the camera SDK's exported functions for platform invoke, so the rest of the program
 * calls them as static methods of cdAPI. Every handle, whether for an enumeration, source, volume,
 * item or image data, travels as a uint, and a function that produces one takes it by ref and
 * writes it there. CDSDK.dll is loaded on the first call, which throws DllNotFoundException if the
 * DLL cannot be found.
 */
using System;
using System.Runtime.InteropServices;

namespace LorreNix.CanonSDK
{
	#region cdAPI
	/// <summary>
	/// The functions of the camera SDK (CDSDK.dll) that the program calls. Each returns a cdError
	/// value, cdOK on success.
	/// </summary>
	public class cdAPI
	{
		/// <summary>
		/// The version structure is passed by reference, so whatever the SDK writes into it is
		/// visible to the caller after the call.
		/// </summary>
		[DllImport("CDSDK.dll")] public static extern uint CDStartSDK(ref cdType.cdVersionInfo pVersion, uint Option);
		[DllImport("CDSDK.dll")] public static extern uint CDFinishSDK();
		[DllImport("CDSDK.dll")] public static extern uint CDGetSDKVersion(ref cdType.cdVersionInfo pVersion);

		/// <summary>
		/// Each enumeration here has the same shape: Reset writes a new handle into its ref
		/// argument, Next takes that handle, and Release takes it once more. To managed code the
		/// handle is only a number, so nothing frees it unless Release is called.
		/// </summary>
		[DllImport("CDSDK.dll")] public static extern uint CDEnumDeviceReset(uint Kind, ref uint phEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDGetDeviceCount(uint hEnum, ref uint pCount);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumDeviceNext(uint hEnum, ref cdType.cdSourceInfo pSourceInfo);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumDeviceRelease(uint hEnum);

		[DllImport("CDSDK.dll")] public static extern uint CDOpenSource(ref cdType.cdSourceInfo pSourceInfo, ref uint phSource);
		[DllImport("CDSDK.dll")] public static extern uint CDCloseSource(uint hSource);
		[DllImport("CDSDK.dll")] public static extern uint CDLockUI(uint hSource);
		[DllImport("CDSDK.dll")] public static extern uint CDUnlockUI(uint hSource);
		/// <summary>
		/// pFunc is marshaled as a function pointer that the SDK may call later, but the marshaler
		/// does not keep the delegate alive. The caller must hold a reference to it for as long as
		/// it stays registered, or a garbage collection can free it before an event arrives.
		/// JobTests forces a collection before it removes the camera for this reason.
		/// </summary>
		[DllImport("CDSDK.dll")] public static extern uint CDRegisterEventCallbackFunction(uint hSource, cdType.cdEventCallbackFunction pFunc, uint Context, ref uint phFunc);

		[DllImport("CDSDK.dll")] public static extern uint CDEnumVolumeReset(uint hSource, ref uint phEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumVolumeNext(uint hEnum, ref uint phVolume);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumVolumeRelease(uint hEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDGetVolumeInfo(uint hVolume, ref cdType.cdVolumeInfo pInfo);

		[DllImport("CDSDK.dll")] public static extern uint CDEnumItemReset(uint hItem, uint Depth, ref uint phEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumItemNext(uint hEnum, ref uint phItem);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumItemRelease(uint hEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDGetItemInfo(uint hItem, ref cdType.cdItemInfo pInfo);

		[DllImport("CDSDK.dll")] public static extern uint CDEnumImageItemReset(uint hItem, uint Depth, uint Option, ref uint phEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDGetImageItemCount(uint hEnum, ref uint pCount);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumImageItemNext(uint hEnum, ref uint phItem);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumImageItemRelease(uint hEnum);

		[DllImport("CDSDK.dll")] public static extern uint CDOpenImage(uint hItem);
		[DllImport("CDSDK.dll")] public static extern uint CDCloseImage(uint hItem);
		[DllImport("CDSDK.dll")] public static extern uint CDGetPicture(uint hItem, ref uint phData);
		[DllImport("CDSDK.dll")] public static extern uint CDGetMovie(uint hItem, ref uint phData);
		[DllImport("CDSDK.dll")] public static extern uint CDGetSound(uint hItem, ref uint phData);
		/// <summary>
		/// pStgMedium is passed by reference, so the SDK writes into the caller's structure; pFunc
		/// has to stay reachable for as long as the SDK can call it.
		/// </summary>
		[DllImport("CDSDK.dll")] public static extern uint CDGetImageData(uint hData, ref cdType.cdStgMedium pStgMedium, cdType.cdProgressCallbackFunction pFunc, uint Context, uint Option);
		[DllImport("CDSDK.dll")] public static extern uint CDDeleteImage(uint hParent, uint hItem);

		[DllImport("CDSDK.dll")] public static extern uint CDEnumImageItemPropertyReset(uint hItem, ref uint phEnum);
		[DllImport("CDSDK.dll")] public static extern uint CDEnumImageItemPropertyRelease(uint hEnum);
		/// <summary>
		/// The property value comes back in a single uint, so through this declaration only values
		/// that fit in 32 bits can be read.
		/// </summary>
		[DllImport("CDSDK.dll")] public static extern uint CDGetImageItemProperty(uint hItem, uint PropID, ref uint pSize, ref uint pValue);
	}
	#endregion
}
