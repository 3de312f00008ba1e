/*
 * Reads two gamepads on one socket by pulsing shared latch and clock outputs and sampling two data
 * inputs, one per pad, in a fixed order of eight buttons. UpdateState fills the public
 * GamepadAState and GamepadBState fields. Callers can either call it themselves or call
 * EnableEvents so that a timer calls it on each tick. Each tick compares the new states with those
 * kept from the previous tick and raises pressed, released or direction events for each pad before
 * storing the new states. DisableEvents stops the timer and detaches its handler.
 */
using Gadgeteer;
using Gadgeteer.Interfaces;
using System.Threading;

namespace Gadgeteer.Modules.DraraTro
{
    /// <summary>
    /// Tells event handlers which pad an event came from: A is sampled on pin seven, B on pin
    /// eight.
    /// </summary>
    public enum NesGamepad { A, B }

    /// <summary>
    /// One snapshot of a pad, where true means held down.
    /// </summary>
    public struct NesGamepadState
    {
        public bool IsButtonAPressed;
        public bool IsButtonBPressed;
        public bool IsSelectPressed;
        public bool IsStartPressed;
        public bool IsDPadUpPressed;
        public bool IsDPadDownPressed;
        public bool IsDPadLeftPressed;
        public bool IsDPadRightPressed;
    }

    public class NesGamepadModule : Module
    {
        /// <summary>
        /// Latch and clock are shared by both pads, so one sequence of pulses reads both at once.
        /// </summary>
        private DigitalOutput _latch;
        private DigitalOutput _clock;
        private DigitalInput _dataA;
        private DigitalInput _dataB;

        /// <summary>
        /// Public fields overwritten in place by every UpdateState call, whether it comes from the
        /// timer or from the caller.
        /// </summary>
        public NesGamepadState GamepadAState;
        public NesGamepadState GamepadBState;
        /// <summary>
        /// Both start as all false, so on the first tick any button already held raises its pressed
        /// event.
        /// </summary>
        private NesGamepadState _previousAState;
        private NesGamepadState _previousBState;

        private Timer _pollingTimer;

        public delegate void ButtonEventHandler(NesGamepadModule sender, NesGamepad gamepad);
        public delegate void DirectionEventHandler(NesGamepadModule sender, NesGamepad gamepad, bool up, bool down, bool left, bool right);

        /// <summary>
        /// Throws InvalidSocketException unless the socket supports type Y. Both outputs start low,
        /// and the inputs use pull-ups with no glitch filter.
        /// </summary>
        public NesGamepadModule(int socketNumber)
        {
            Socket skt = Socket.GetSocket(socketNumber, true, this, null);

            if (!skt.SupportsType('Y'))
            {
                throw new Socket.InvalidSocketException("Socket '" + socketNumber + "' does not support the Gamepad module. Please plug the module into a socket labeled 'Y'.");
            }

            _latch = new DigitalOutput(skt, Gadgeteer.Socket.Pin.Six, false, this);
            _clock = new DigitalOutput(skt, Gadgeteer.Socket.Pin.Nine, false, this);
            _dataA = new DigitalInput(skt, Gadgeteer.Socket.Pin.Seven, GlitchFilterMode.Off, ResistorMode.PullUp, this);
            _dataB = new DigitalInput(skt, Gadgeteer.Socket.Pin.Eight, GlitchFilterMode.Off, ResistorMode.PullUp, this);
        }

        /// <summary>
        /// While the latch is high, the first bit can be read before any clock, so A is sampled
        /// before the latch drops. Each later PulseClock moves to the next bit. A held button reads
        /// low, hence the negations. A pad that drives nothing reads high through the pull-up, so
        /// it shows no buttons pressed.
        /// </summary>
        public void UpdateState()
        {
            _latch.Write(true);

            Thread.Sleep(1);

            GamepadAState.IsButtonAPressed = !_dataA.Read();
            GamepadBState.IsButtonAPressed = !_dataB.Read();

            _latch.Write(false);

            this.PulseClock();

            GamepadAState.IsButtonBPressed = !_dataA.Read();
            GamepadBState.IsButtonBPressed = !_dataB.Read();

            this.PulseClock();

            GamepadAState.IsSelectPressed = !_dataA.Read();
            GamepadBState.IsSelectPressed = !_dataB.Read();

            this.PulseClock();

            GamepadAState.IsStartPressed = !_dataA.Read();
            GamepadBState.IsStartPressed = !_dataB.Read();

            this.PulseClock();

            GamepadAState.IsDPadUpPressed = !_dataA.Read();
            GamepadBState.IsDPadUpPressed = !_dataB.Read();

            this.PulseClock();

            GamepadAState.IsDPadDownPressed = !_dataA.Read();
            GamepadBState.IsDPadDownPressed = !_dataB.Read();

            this.PulseClock();

            GamepadAState.IsDPadLeftPressed = !_dataA.Read();
            GamepadBState.IsDPadLeftPressed = !_dataB.Read();

            this.PulseClock();

            GamepadAState.IsDPadRightPressed = !_dataA.Read();
            GamepadBState.IsDPadRightPressed = !_dataB.Read();

            // This last pulse follows the eighth read and leaves the clock low for the next call.
            this.PulseClock();
        }

        /// <summary>
        /// Holds the clock high for about one millisecond. With the one-millisecond latch, a full
        /// read blocks for roughly nine milliseconds plus scheduling delay.
        /// </summary>
        private void PulseClock()
        {
            _clock.Write(true);
            Thread.Sleep(1);
            _clock.Write(false);
        }

        public event ButtonEventHandler ButtonAPressed;
        public event ButtonEventHandler ButtonAReleased;

        public event ButtonEventHandler ButtonBPressed;
        public event ButtonEventHandler ButtonBReleased;

        public event ButtonEventHandler SelectPressed;
        public event ButtonEventHandler SelectReleased;

        public event ButtonEventHandler StartPressed;
        public event ButtonEventHandler StartReleased;

        public event DirectionEventHandler DirectionChanged;

        /// <summary>
        /// The argument is the tick interval in milliseconds.
        /// </summary>
        public void EnableEvents(int pollingFrequencyMilliseconds)
        {
            _pollingTimer = new Timer(pollingFrequencyMilliseconds);
            _pollingTimer.Tick += new Timer.TickEventHandler(this.OnPollingTimerTick);
            _pollingTimer.Start();
        }

        /// <summary>
        /// The comparison must run before the new states are copied into the previous ones;
        /// otherwise no change would ever be seen.
        /// </summary>
        private void OnPollingTimerTick(Timer timer)
        {
            this.UpdateState();

            this.CompareStateAndRaiseEvents(_previousAState, GamepadAState, NesGamepad.A);
            this.CompareStateAndRaiseEvents(_previousBState, GamepadBState, NesGamepad.B);

            _previousAState = GamepadAState;
            _previousBState = GamepadBState;
        }

        /// <summary>
        /// Both states are passed by value. Each of the four buttons raises at most one event per
        /// call: pressed on a change from false to true, released on a change from true to false.
        /// For example, old A false and new A true raises only ButtonAPressed. Events with no
        /// subscribers are skipped.
        /// </summary>
        private void CompareStateAndRaiseEvents(NesGamepadState oldState, NesGamepadState newState, NesGamepad gamepad)
        {
            if (newState.IsButtonAPressed && !oldState.IsButtonAPressed)
            {
                if (this.ButtonAPressed != null)
                    ButtonAPressed(this, gamepad);
            }
            else if (!newState.IsButtonAPressed && oldState.IsButtonAPressed)
            {
                if (this.ButtonAReleased != null)
                    ButtonAReleased(this, gamepad);
            }

            if (newState.IsButtonBPressed && !oldState.IsButtonBPressed)
            {
                if (this.ButtonBPressed != null)
                    ButtonBPressed(this, gamepad);
            }
            else if (!newState.IsButtonBPressed && oldState.IsButtonBPressed)
            {
                if (this.ButtonBReleased != null)
                    ButtonBReleased(this, gamepad);
            }

            if (newState.IsSelectPressed && !oldState.IsSelectPressed)
            {
                if (this.SelectPressed != null)
                    SelectPressed(this, gamepad);
            }
            else if (!newState.IsSelectPressed && oldState.IsSelectPressed)
            {
                if (this.SelectReleased != null)
                    SelectReleased(this, gamepad);
            }

            if (newState.IsStartPressed && !oldState.IsStartPressed)
            {
                if (this.StartPressed != null)
                    StartPressed(this, gamepad);
            }
            else if (!newState.IsStartPressed && oldState.IsStartPressed)
            {
                if (this.StartReleased != null)
                    StartReleased(this, gamepad);
            }

            // Any change in the four directions raises a single DirectionChanged carrying all four
            // new values. Going from up to up-and-left reports up true and left true.
            if (newState.IsDPadDownPressed != oldState.IsDPadDownPressed
                || newState.IsDPadUpPressed != oldState.IsDPadUpPressed
                || newState.IsDPadLeftPressed != oldState.IsDPadLeftPressed
                || newState.IsDPadRightPressed != oldState.IsDPadRightPressed)
            {
                if (this.DirectionChanged != null)
                    DirectionChanged(this, gamepad, newState.IsDPadUpPressed, newState.IsDPadDownPressed, newState.IsDPadLeftPressed, newState.IsDPadRightPressed);
            }
        }

        /// <summary>
        /// If no timer exists, the method only clears the field. The handler can be removed with a
        /// newly built delegate because delegates with the same target and method compare equal.
        /// </summary>
        public void DisableEvents()
        {
            if (_pollingTimer != null)
            {
                _pollingTimer.Stop();
                _pollingTimer.Tick -= new Timer.TickEventHandler(this.OnPollingTimerTick);
            }

            _pollingTimer = null;
        }
    }
}
