using System;
using System.Runtime.InteropServices;

namespace LorreNix.CanonSDK
{
	#region cdError
	public class cdError
	{
		/// <summary>
		/// Success is zero. SDK errors sit near 0x0C000000 and local errors are small decimals 96
		/// to 98, so test results against these constants by equality.
		/// </summary>
		public const uint cdOK = 0x000;

		public cdError(){}

		//
		// Errors Specific to Canon Digital Camera SDK
		//
		public const uint cdHANDLE_NOT_FOUND          = 0x0C0000F2;
		public const uint cdPROTECTION_VIOLATION      = 0x0C000009;

		//
		// Local Errors specific to Canon Digital Camera SDK
		//
		public const uint cdINVALID_PARAMETER     = 96;   // Invalid parameter
		public const uint cdINVALID_HANDLE	        = 97;   // Invalid handle
		public const uint cdINVALID_POINTER       = 98;   // Invalid pointer
	}

	#endregion

	#region cdEvent
	/// <summary>
	/// The masks below split an event code into disjoint fields. Example: for 0x08020005, &amp;
	/// SEVERITY_MASK gives 0x00020000 (warning), &amp; EVENTID_MASK gives 0x0005, and the specific
	/// bit 0x08000000 is set.
	/// </summary>
	public class cdEvent
	{
		//////////////////////////////
		public const uint cdEVENT_ISSPECIFIC_MASK  = 0x08000000;
		public const uint cdEVENT_RESERVED_MASK    = 0x07f00000;
		public const uint cdEVENT_SEVERITY_MASK    = 0x000F0000;	// severity mask
		public const uint cdEVENT_EVENTID_MASK     = 0x0000FFFF;	// EventID mask

		//
		// severity info
		//
		public const uint cdEVENT_SEVERITY_NONE     = 0x00000000;
		public const uint cdEVENT_SEVERITY_WARNING  = 0x00020000;
		public const uint cdEVENT_SEVERITY_SHUTDOWN = 0x00040000;
	}
	#endregion

	#region cdType
	public class cdType
	{
		public cdType(){}

		#region Public Dataformats

		//////////////////////////////
		//
		// Public Data formats
		//
		public const uint cdENUM_HAS_THUMBNAIL = 0x00000001;
		/// <summary>
		/// Enumeration options are single bits and can be OR-ed, e.g. HAS_THUMBNAIL | MOVIE_TOO
		/// gives 0x00000003.
		/// </summary>
		public const uint cdENUM_MOVIE_TOO     = 0x00000002;
		public const uint cdENUM_MOVIE_ONLY    = 0x00000004;
		public const uint cdENUM_NAME_CHECK_OP_1 = 0x00000008;
		public const uint cdENUM_ALL_ITEM		= 0x00010000;

		//
		// Item types
		//
		public const uint cdITEM_TYPE_SUB_FOLDER = 0x00000001;
		/// <summary>
		/// Item types are whole values 1 to 3, not flags.
		/// </summary>
		public const uint cdITEM_TYPE_IMAGE_ITEM = 0x00000002;
		public const uint cdITEM_TYPE_FILE       = 0x00000003;

		//
		// Data types
		//
		public const uint cdDATA_TYPE_THUMBNAIL    = 0x00000010;
		/// <summary>
		/// Data types are plain codes, not bit flags: 0x30 shares a bit with 0x10, so compare them
		/// with equality, never with a mask.
		/// </summary>
		public const uint cdDATA_TYPE_MOVIE        = 0x00000040;
		public const uint cdDATA_TYPE_SOUND        = 0x00000030;
		public const uint cdDATA_TYPE_PREVIEW_JPEG = 0x00000060;

		//
		// Storage medium types
		//
		public const uint cdMEMTYPE_FILE = 0x00000000;

		//
		// Image properties
		//
		public const uint cdBASE_IMG_PROP_ROTATION_ANGLE     = 0x00001800;
		/// <summary>
		/// This is the base rotation property 0x00001800 with bit 0x08000000 added.
		/// </summary>
		public const uint cdIMG_PROP_ROTATION_ANGLE          = 0x08001800;
		public const uint cdIMG_PROP_LOSSLESS_ROTATION_ANGLE = 0x08008300;

		//////////////////////////
		//
		// Struct for getting thumbnail when enumerating
		//
		public struct cdItemInfo
		{
			public uint Type;            // Item Type
			public uint Attributes;      // Item Attributes
			public uint TimeStamp;		   // Item Date
			/// <summary>
			/// This is an inline buffer of 512 ANSI chars. Longer names are cut to fit with a
			/// terminating null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
			public string Name; // Item Name
			public uint Size;            // Item Size
			public uint numThumbnail;    // Number of thumbnail Type included
			public uint numPicture;      // Number of JPEG/TIFF Type included
			public uint numMovie;	       // Number of Movie Type included
			public uint numSound;	       // Number of Sound Type included
		}

		//
		//  Struct for SDK Version
		//
		public struct cdVersionInfo
		{
			public ushort Size;	             // Size of this structure
			public ushort MajorVersion;        // Major Version
			public ushort MinorVersion;        // Minor Version
			public ushort ReleaseVersion;      // Release Version
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
			public string chVersion;
		}

		//
		//  Struct for Volume information
		//
		public struct cdVolumeInfo
		{
			public ushort HWtype;          // Hardware Volume
			/// <summary>
			/// By default a bool marshals as a 4-byte Win32 BOOL. Field order and sizes must match
			/// the native layout.
			/// </summary>
			public bool isRemoveable;    // Removable
			public ulong TotalSpace;               // Total Volume Space
			public ulong FreeSpace;                // Free Volume Space
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string Name;   // Camera Volume Name
		}

		//
		//////////////////////
		//
		public struct cdSourceInfo
		{
			public uint SourceType;	            // Dependent on Connection Type
			public uint rsrvd;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string Name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string NameInOS;	            // For 3rd Party communication SW or Driver such as STI
			public uint PortType;	            // Port name, Bus. Such as USB...
		    public cdPortDescriptionUnion u;
		}

		public struct cdPortDescripWIA
		{
			public uint DataType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
			public string szLaunchedDeviceName;	// Name of WIA gets from Property
		}

		/// <summary>
		/// Only this struct marshals strings as UTF-16, so its 128-char name takes 256 bytes
		/// inline. The others default to ANSI, one byte per char.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct cdPortDescripSTI
		{
			public uint DataType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string DeviceInternalName;	// Name given through WIA
		}

		public struct cdPortDescripRsrvd
		{
			public uint ModelID;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=76)]
			public string szLaunchedDeviceName;
		}

		public struct cdPortDescriptionUnion
		{
			public cdPortDescripSTI STI;
			public cdPortDescripWIA WIA;
			public cdPortDescripRsrvd rsrvd;
		}

		//
		//////
		//
		//
		public struct cdStgMedium
		{
			public uint Type;
			public cdStgMediumUnion u;
		}

		public struct cdStgMediumUnion
		{
			/// <summary>
			/// The marshaler copies this string to a native ANSI buffer and passes its pointer.
			/// </summary>
			[MarshalAs(UnmanagedType.LPStr)] 
			public string lpszFileName;
		}

		//////////////////////////////////////////////////////////////////
		//
		// function pointer for callback function in EventCallBack function
		//
		public delegate uint cdEventCallbackFunction(uint EventID,string pData,uint DataSize,uint Context);
		//
		// function pointer for callback function in cdSetProgressCallBackFunc function
		//
		public delegate void cdProgressCallbackFunction(uint Progress,ushort cdProgressStatus,uint Context);

		#endregion //public dataformats
	}
	#endregion 
}
