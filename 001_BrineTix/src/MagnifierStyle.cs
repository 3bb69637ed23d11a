/*
 * Magnifier style bits, each a distinct power of two, so they combine.
 */
namespace BrineTix
{
  internal enum MagnifierStyle : int
  {
    MS_SHOWMAGNIFIEDCURSOR = 0x0001,
    MS_CLIPAROUNDCURSOR    = 0x0002,
    MS_INVERTCOLORS        = 0x0004
  }
}
