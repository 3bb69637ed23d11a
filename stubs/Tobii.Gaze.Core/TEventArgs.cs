// Stand-in for the eye tracker maker's Tobii.Gaze.Core library, which no registry serves.
// It holds only what BrineTix uses: the event argument that carries a button number.
using System;

namespace Tobii.Gaze.Core
{
    public class TEventArgs : EventArgs
    {
        public int m_num;
    }
}
