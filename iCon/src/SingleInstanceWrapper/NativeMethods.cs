using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Security;
using System.ComponentModel;

namespace SingleInstanceWrapper
{
	/// <summary>
	/// Declaration of WIN32 functions and types
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	static class NativeMethods 
	{
		public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

		[DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
		static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs); 

		[DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
		static extern IntPtr _LocalFree(IntPtr hMem);

		/// <summary>
		/// Cracks a command line (string) into a series of strings (arguments) just like CLR does when initializing a console program's args[]
		/// </summary>
		public static string[] CommandLineToArgvW(string cmdLine)
		{
			IntPtr argv = IntPtr.Zero;
			try
			{
				int numArgs = 0;
				argv = _CommandLineToArgvW(cmdLine, out numArgs);
				// A null return means the call failed, and that is raised as a Win32Exception.
				if (argv == IntPtr.Zero)
					throw new System.ComponentModel.Win32Exception();

				string[] result = new string[numArgs];
				for (int i = 0; i < numArgs; i++)
				{
					// argv is an array of pointers, so entry i sits at i times the pointer size,
					// e.g. offset 8 for i = 1 in a 64-bit process.
					IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
					result[i] = Marshal.PtrToStringUni(currArg);
				}

				return result;
			}
			finally
			{
				// The strings are copied above before this runs. One LocalFree releases the whole
				// block returned by the call.
				_LocalFree(argv); // let go of <argv>
			}
		}        
	}
}
