using System.ComponentModel;

namespace BrineTix
{
  [Description("Common window styles")]
  internal enum CommonWindowStyles : int
  {
    ///<summary>The window is an overlapped window. An overlapped window has a title bar and a border.</summary>
    WS_TILED = 0x00000000,
    ///<summary>The window is initially minimized.</summary> 
    WS_ICONIC = 0x20000000,
    ///<summary>The window has a sizing border.</summary>
    WS_SIZEBOX = 0x00040000,
    ///<summary>The window is an overlapped window.</summary>
    WS_OVERLAPPEDWINDOW = 0x00CF0000, 
    ///<summary>The window is an overlapped window. Same as the WS_OVERLAPPEDWINDOW style.</summary>
    WS_TILEDWINDOW = WS_OVERLAPPEDWINDOW,
    ///<summary>The window is a pop-up window. This style cannot be used with the WS_CHILD style.</summary>
    WS_POPUPWINDOW = unchecked((int)0x80880000),
    ///<summary>The window is a child window. A window with this style cannot have a menu bar.
    ///This style cannot be used with the WS_POPUP style.</summary>
    WS_CHILDWINDOW = 0x40000000 
  }
}
