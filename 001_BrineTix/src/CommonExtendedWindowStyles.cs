using System.ComponentModel;

namespace BrineTix
{
  /// <summary>
  /// Each member is a bitwise OR of Win32 extended style bits, so the value equals the combined
  /// flags.
  /// </summary>
  [Description("Common extended window styles")]
  internal enum CommonExtendedWindowStyles
  {
    ///<summary>Specifies a window that has a border with a raised edge.</summary>
    WS_EX_OVERLAPPEDWINDOW = 0x00000100 | 0x00000200,
    ///<summary>The window is a palette window, which is a modeless dialog box that presents an array of commands.</summary>
    WS_EX_PALETTEWINDOW = 0x00000100 | 0x00000080 | 0x00000008,
  }
}
