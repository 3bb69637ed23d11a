/*
 * Handler signature for events that pass a sender and TEventArgs.
 */
using Tobii.Gaze.Core;

namespace BrineTix
{
  public delegate void TEventHandler(object sender, TEventArgs e);
}
