/*
 * Option sets: how many inner points, which edge points are used, when E_StarTiming waits (a fixed
 * delay or a click), and whether movement zooms, rotates or both.
 */
using System.Windows;
using Tobii.Gaze.Core;

namespace BrineTix
{
  public enum E_InnerPoint
  {
    Point5,
    Point9,
    Point13,
    Point25
  }

  public enum E_EdgePoint
  {
    none,
    corner,
    both3,
    both5,
    both7,
    LR3,
    LR5,
    LR7,
    TB3,
    TB5,
    TB7
  }

  public enum E_StarTiming
  {
    not_wait,
    after_5Second,
    after_10Second,
    after_30Second,
    after_1Minute,
    after_2Minute,
	    after_click
  }

  public enum E_MoveKind
  {
    zoom,
    rotate,
    both
  }
}
