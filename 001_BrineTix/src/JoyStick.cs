/*
 * Polls ten joystick buttons through a native library every 100 ms on a DispatcherTimer and raises
 * OnButtonDown or OnButtonUp only when a button's state differs from its state on the previous
 * tick. The callers call Start before isUsing or Stop, since the timer is created only in Start.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Tobii.Gaze.Core;

namespace BrineTix
{
    public class JoyStick
    {

        private DispatcherTimer Timer;
        private int[] ButtonState = new int[10];

        [DllImport("t_joy_dll.dll")]//The dynamic Libarary
        protected static extern bool InitJoyStick();
        [DllImport("t_joy_dll.dll")]//The dynamic Libarary
        protected static extern Int64 GetJoyStickKey(Int16 num);

        public event TEventHandler OnButtonUp;
        public event TEventHandler OnButtonDown;
        public JoyStick()
        {
        }

        public bool Init()
        {
            if (!InitJoyStick()) return false;
            return true;
        }
        public bool isUsing()
        {
            return Timer.IsEnabled;
        }

        /// <summary>
        /// Resets every stored state to 0, so a button already held when polling starts raises
        /// OnButtonDown on the first tick.
        /// </summary>
        public bool Start()
        {
            if (!InitJoyStick()) return false;
            for (int i = 0; i < 10; ++i)
            {
                ButtonState[i] = 0;
            }
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(100);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            return true;
        }
        public void Stop()
        {
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            int[] Jbutton = new int[10];
            for (Int16 i = 0; i < 10; ++i)
            {
                // The native call takes button numbers 1 to 10, while the events report the
                // zero-based index in m_num.
                Jbutton[i] = (int)GetJoyStickKey((Int16)(i + 1));
            }
            for (Int16 i = 0; i < 10; ++i)
            {
                TEventArgs ea = new TEventArgs();
                if (ButtonState[i] != Jbutton[i])
                {
                    ea.m_num = i;
                    // A reading of 0 counts as released; any other value counts as pressed.
                    if (Jbutton[i] == 0)
                    {
                        if (OnButtonUp != null)
                        {
                            OnButtonUp(null, ea);
                        }
                    }
                    else
                    {
                        if (OnButtonDown != null)
                        {
                            OnButtonDown(null, ea);
                        }
                    }
                    // The stored state is updated even when no handler is attached, so a change is
                    // reported only once.
                    ButtonState[i] = Jbutton[i];
                }
            }
        }
    }
}
