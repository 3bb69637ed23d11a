using System;

namespace BrineTix
{
  /// <summary>
  /// Flags may be combined; the native call reads the color key, the opacity, or both.
  /// </summary>
  [Flags]
  [System.ComponentModel.Description("Layered window flags")]
  internal enum LayeredWindowAttributeFlags : int
  {
    /// <summary>
    /// Use color key value.
    /// </summary>
    LWA_COLORKEY = 0x00000001,
    /// <summary>
    /// Use opacity value.
    /// </summary>
    LWA_ALPHA = 0x00000002,
  }
}
