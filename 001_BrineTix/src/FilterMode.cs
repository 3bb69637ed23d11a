/*
 * Int-backed include and exclude filter modes for a magnifier window.
 */
namespace BrineTix
{
  internal enum FilterMode : int
  {
    MW_FILTERMODE_EXCLUDE = 0,
    MW_FILTERMODE_INCLUDE = 1
  }
}
