/*
 * Byte-sized flags for blending: zero is source-over, one adds source alpha.
 */
using System;

namespace BrineTix
{
  [Flags]
  internal enum BlendOperations : byte
  {
    AC_SRC_OVER = 0,
    AC_SRC_ALPHA = 1
  }
}
