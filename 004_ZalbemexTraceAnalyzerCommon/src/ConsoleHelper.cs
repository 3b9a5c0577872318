/*
 * Declares managed mirrors of the Windows console API's constants, flag sets, records and
 * control-handler signature, so console state and input can be marshaled through platform invoke.
 * Structs use the default sequential layout, or explicit offsets where the native type is a union,
 * so field order and field types fix the native byte layout. INPUT_RECORD pairs an InputEventType
 * tag with EVENT_UNION, whose members all start at offset 0, and only the member the tag names
 * holds meaningful data.
 */
namespace Zalbemex.TraceAnalyzer.Common
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    #region Enums

    /// <summary>
    /// The negative values are the identifiers the Windows API uses to name the standard input,
    /// output and error handles; they are not handle values themselves.
    /// </summary>
    public enum StandardHandle
        : int
    {

        Input = -10,
        Output = -11,
        Error = -12

    }

    /// <summary>
    /// Colors combine bitwise: ForegroundRed | ForegroundIntensity is 0x000C, bright red text, and
    /// each background bit is the matching foreground bit shifted left by four, so BackgroundRed
    /// 0x0040 is ForegroundRed 0x0004 &lt;&lt; 4.
    /// </summary>
    [Flags]
    public enum CharAttributes
        : short
    {

        ForegroundBlue = 0x0001,
        ForegroundGreen = 0x0002,
        ForegroundRed = 0x0004,
        ForegroundIntensity = 0x0008,

        BackgroundBlue = 0x0010,
        BackgroundGreen = 0x0020,
        BackgroundRed = 0x0040,
        BackgroundIntensity = 0x0080

    }

    [Flags]
    public enum SelectionFlags
        : int
    {

        /// <summary>
        /// Because NoSelection is zero, HasFlag(NoSelection) is true for every value, so test for
        /// it with equality instead.
        /// </summary>
        NoSelection = 0x0000,
        SelectionInProgress = 0x0001,
        SelectionNotEmpty = 0x0002,
        MouseSelection = 0x0004,
        MouseDown = 0x0008

    }

    [Flags]
    public enum InputModeFlags
        : int
    {

        EnableProcessedInput = 0x0001,
        EnableLineInput = 0X0002,
        EnableEchoInput = 0x0004,
        EnableWindowInput = 0x0008,
        EnableMouseInput = 0x0010

    }

    [Flags]
    public enum OutputModeFlags : int 
    {
        EnableProcessedOutput = 0x0001,
        EnableWrapAtEolOutput = 0x0002
    }

    /// <summary>
    /// Not marked [Flags]: the values are distinct bits, but a record carries one event type, so
    /// compare with equality.
    /// </summary>
    public enum InputEventType
        : short
    {

        KeyEvent = 0x0001,
        MouseEvent = 0x0002,
        WindowBufferSizeEvent = 0x0004,
        MenuEvent = 0x0008,
        FocusEvent = 0x0010

    }

    [Flags]
    public enum MouseEventFlags
        : int
    {

        MouseMoved = 0x0001,
        DoubleClick = 0x0002,
        MouseWheeled = 0x0004

    }

    [Flags]
    public enum MouseButtonState
        : int
    {

        /// <summary>
        /// RightMostButtonPressed takes bit 0x0002, between the first and second buttons from the
        /// left, so button order cannot be read from bit order.
        /// </summary>
        FromLeft1stButtonPressed = 0x0001,
        RightMostButtonPressed = 0x0002,
        FromLeft2ndButtonPressed = 0x0004,
        FromLeft3rdButtonPressed = 0x0008,
        FromLeft4thButtonPressed = 0x0010

    }

    [Flags]
    public enum ControlKeyState
        : int
    {

        RightAltPressed = 0x0001,
        LeftAltPressed = 0x0002,
        RightCtrlPressed = 0x0004,
        LeftCtrlPressed = 0x0008,
        ShiftPressed = 0x0010,
        NumLockOn = 0x0020,
        ScrollLockOn = 0x0040,
        CapsLockOn = 0x0080,
        EnhancedKey = 0x0100

    }

    public enum ControlEvents
        : int
    {

        CtrlC = 0,
        CtrlBreak = 1,
        Close = 2,
        LogOff = 5,
        Shutdown = 6

    }

    #endregion

    #region Structs

    public struct SMALL_RECT
    {

        public short Left;
        public short Top;
        public short Right;
        public short Bottom;

    }

    /// <summary>
    /// AsciiChar and UnicodeChar share offset 0, so writing either overwrites the other, and
    /// AsciiChar reads only the first byte of the two-byte character.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct CHAR
    {
        [FieldOffset(0)]
        public byte AsciiChar;

        [FieldOffset(0)]
        public short UnicodeChar;
    }

    public struct CHAR_INFO
    {

        public CHAR Char;

        public CharAttributes Attributes;

    }

    public struct CONSOLE_CURSOR_INFO
    {

        private int dwSize;
        private bool bVisible;

    }

    public struct CONSOLE_FONT_INFO
    {

        private int nFont;
        private COORD dwFontSize;

    }

    public struct CONSOLE_SCREEN_BUFFER_INFO
    {

        public COORD dwSize;
        public COORD dwCursorPosition;
        public CharAttributes wAttributes;
        public SMALL_RECT srWindow;
        public COORD dwMaximumWindowSize;

    }

    public struct CONSOLE_SELECTION_INFO
    {

        public SelectionFlags dwFlags;
        public COORD dwSelectionAnchor;
        public SMALL_RECT srSelection;

    }

    public struct COORD
    {

        public short X;
        public short Y;

    }

    public struct FOCUS_EVENT_RECORD
    {

        public bool bSetFocus;

    }

    public struct KEY_EVENT_RECORD
    {

        /// <summary>
        /// Field order must match the native record, since reordering or retyping a field shifts
        /// every later offset; bool marshals as a four-byte Windows BOOL by default.
        /// </summary>
        public bool bKeyDown;
        public short wRepeatCount;
        public short wVirtualKeyCode;
        public short wVirtualScanCode;
        public CHAR uChar;
        public ControlKeyState dwControlKeyState;
        

    }

    public struct MENU_EVENT_RECORD
    {

        public uint dwCommandId;

    }

    public struct MOUSE_EVENT_RECORD
    {

        public COORD dwMousePosition;
        public MouseButtonState dwButtonState;
        public ControlKeyState dwControlKeyState;
        public MouseEventFlags dwEventFlags;

    }

    public struct WINDOW_BUFFER_SIZE_RECORD
    {

        public COORD dwSize;

    }

    [StructLayout(LayoutKind.Explicit)]
    public struct EVENT_UNION
    {

        [FieldOffset(0)]
        public KEY_EVENT_RECORD KeyEvent;
        [FieldOffset(0)]
        public MOUSE_EVENT_RECORD MouseEvent;
        [FieldOffset(0)]
        public WINDOW_BUFFER_SIZE_RECORD WindowBufferSizeEvent;
        [FieldOffset(0)]
        public MENU_EVENT_RECORD MenuEvent;
        [FieldOffset(0)]
        public FOCUS_EVENT_RECORD FocusEvent;

    }

    public struct INPUT_RECORD
    {

        public InputEventType EventType;
        public EVENT_UNION Event;

    }

    #endregion

    #region Delegates

    /// <summary>
    /// Has the shape of a console control handler: it receives the event kind and returns whether
    /// the event was handled.
    /// </summary>
    public delegate bool HandlerRoutineDelegate(ControlEvents dwCtrlType);

    #endregion
}
