using System;

namespace BrineTix
{
  /// <summary>
  /// Passing ULW_OPAQUE alone ignores alpha, so the opacity and blend settings have no effect.
  /// </summary>
  [Flags]
  internal enum LayeredWindowUpdateFlags : int
  {
    /// <summary>Use the colour key as the transparency colour.</summary>
    ULW_COLORKEY = 0x00000001,
    /// <summary>Update the opacity and blend function.</summary>
    ULW_ALPHA = 0x00000002,
    /// <summary>Draw an opaque layered window.</summary>
    ULW_OPAQUE = 0x00000004
  }
}
