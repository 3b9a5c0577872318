/*
 * Declares static P/Invoke entry points into kernel32's console API, so managed code can attach
 * to, create or release a console and read or write its input queue and screen buffer cells
 * directly. Every declaration sets SetLastError, so after a false return the Win32 error code can
 * be read with Marshal.GetLastWin32Error. No state is held here, and callers supply the console
 * handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalbemex.TraceAnalyzer.Common
{
	public class ConsoleApi
	{

		/// <summary>
		/// A process can belong to only one console at a time, so FreeConsole must come before
		/// AttachConsole or AllocConsole if a console is already attached.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool AttachConsole(int processId);

		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool FreeConsole();

		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool AllocConsole();


		// Command line console + buffer functions.

		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool PeekConsoleInput(IntPtr hConsoleInput, 
			[Out] INPUT_RECORD[] lpBuffer, 
			int nLength, 
			out int lpNumberOfEventsRead);

		/// <summary>
		/// Unlike PeekConsoleInput, this removes the returned events from the input queue and waits
		/// until at least one event is available.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool ReadConsoleInput(IntPtr hConsoleInput, 
			[Out] INPUT_RECORD[] lpBuffer, 
			int nLength, out int lpNumberOfEventsRead);

		/// <summary>
		/// Appends nLength records to the console input queue as though they had arrived from the
		/// keyboard or mouse.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool WriteConsoleInput(IntPtr hConsoleInput, 
			[Out] INPUT_RECORD[] lpBuffer, int nLength, out int lpNumberOfEventsWritten);

		/// <summary>
		/// dwBufferSize gives the width and height of lpBuffer as a grid, so an 80x25 read needs
		/// 2000 elements; on return lpReadRegion holds the rectangle actually read, clipped to the
		/// screen buffer.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool ReadConsoleOutput(IntPtr hConsoleOutput,[Out] CHAR_INFO[] lpBuffer,
			COORD dwBufferSize, COORD dwBufferCord, ref SMALL_RECT lpReadRegion);
				
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool WriteConsoleOutput(IntPtr hConsoleOutput,CHAR_INFO[] lpBuffer,
			COORD dwBufferSize,COORD dwBufferCoord, ref SMALL_RECT lpWriteRegion);

		/// <summary>
		/// The StringBuilder needs a capacity of at least nLength characters; CharSet.Auto picks
		/// the wide-character entry point on Windows NT systems.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool ReadConsoleOutputCharacter(IntPtr hConsoleOutput,
			StringBuilder lpCharacter,int nLength,COORD dwReadCoord,out int lpNumberOfCharsRead);

		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool ReadConsoleOutputAttribute(IntPtr hConsoleOutput,
			CharAttributes[] lpAttribute,int nLength,COORD dwReadCoord,out int lpNumberOfAttrsRead);


		/// <summary>
		/// Characters go into consecutive cells from dwWriteCoord and wrap onto the next row at the
		/// right edge of the buffer.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool WriteConsoleOutputCharacter(IntPtr hConsoleOutput,
			string lpCharacter,int nLength,COORD dwWriteCoord,out int lpNumberOfCharsWritten);

		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool WriteConsoleOutputAttribute(IntPtr hConsoleOutput,
			CharAttributes[] lpAttribute,int nLength,COORD dwWriteCoord,out int lpNumberOfAttrsWritten);


		/// <summary>
		/// Writes the same character nLength times from dwWriteCoord, wrapping rows; pairing it
		/// with FillConsoleOutputAttribute over the same range clears a region.
		/// </summary>
		[DllImport("kernel32",SetLastError=true,CharSet=CharSet.Auto)]
		public static extern bool FillConsoleOutputCharacter(IntPtr hConsoleOutput,CHAR cCharacter,
			int nLength,COORD dwWriteCoord,out int lpNumberOfCharsWritten);

		/// <summary>
		/// Attributes are not text, so this entry point has no ANSI or wide variant and needs no
		/// CharSet.
		/// </summary>
		[DllImport("kernel32",SetLastError=true)]
		public static extern bool  FillConsoleOutputAttribute(IntPtr hConsoleOutput ,CharAttributes wAttribute,
			int nLength ,COORD  dwWriteCoord,out int lpNumberOfAttrsWritten );


		[DllImport("kernel32",SetLastError=true)]
		public static extern bool  GetConsoleMode(IntPtr hConsoleInput, out  InputModeFlags lpMode);

		/// <summary>
		/// Same native function as the overload above; the handle passed must be an output handle
		/// for OutputModeFlags to be meaningful.
		/// </summary>
		[DllImport("kernel32",SetLastError=true)]
		public static extern bool  GetConsoleMode(IntPtr hConsoleOutput, out OutputModeFlags lpMode);		

		[DllImport("kernel32",SetLastError=true)]
		public static extern bool  GetNumberOfConsoleInputEvents(IntPtr hConsoleInput, out int lpNumberOfEvents);

		[DllImport("kernel32",SetLastError=true)]
		public static extern bool  GetConsoleScreenBufferInfo(IntPtr hConsoleOutput, 
			out CONSOLE_SCREEN_BUFFER_INFO lpConsoleScreenBufferInfo);

		/// <summary>
		/// The size comes back by value, with both coordinates zero if the call fails.
		/// </summary>
		[DllImport("kernel32",SetLastError=true)]
		public static extern COORD GetLargestConsoleWindowSize(IntPtr hConsoleOutput);

		[DllImport("kernel32",SetLastError=true)]
		public static extern bool GetConsoleCursorInfo(IntPtr hConsoleOutput, 
			out CONSOLE_CURSOR_INFO lpConsoleCursorInfo);

		/// <summary>
		/// With bMaximumWindow true, the font reported is the one for the maximum window size.
		/// </summary>
		[DllImport("kernel32",SetLastError=true)]
		public static extern  bool GetCurrentConsoleFont(IntPtr hConsoleOutput,
			[MarshalAs(UnmanagedType.Bool)]bool bMaximumWindow,out CONSOLE_FONT_INFO lpConsoleCurrentFont);

		/// <summary>
		/// nFont is the font index returned in CONSOLE_FONT_INFO by GetCurrentConsoleFont.
		/// </summary>
		[DllImport("kernel32",SetLastError=true)]
		public static extern  COORD GetConsoleFontSize(IntPtr hConsoleOutput, int nFont);

		/// <summary>
		/// Takes no handle; it reports the selection of the console attached to the calling
		/// process.
		/// </summary>
		[DllImport("kernel32",SetLastError=true)]
		public static extern  bool GetConsoleSelectionInfo(out CONSOLE_SELECTION_INFO lpConsoleSelectionInfo);
	}


}
