/*
 * Tests a two-pad NES gamepad module in two ways at once. ProgramStarted first subscribes a
 * debug-print handler to every button event and to the direction event, then enables events. It
 * then starts a one-second timer that polls the module and prints which controls are held on each
 * pad. Event lines and polling lines therefore interleave in the debug output.
 */
using System;
using Microsoft.SPOT;
using Microsoft.SPOT.Presentation;
using Microsoft.SPOT.Presentation.Controls;
using Microsoft.SPOT.Presentation.Media;
using Microsoft.SPOT.Presentation.Shapes;
using Microsoft.SPOT.Touch;

using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;
using Gadgeteer.Modules.DraraTro;

namespace NesGamepadTest
{
    public partial class Program
    {
        /// <summary>
        /// Field initializer on socket 9; both the event subscriptions and the polling lambda use
        /// this one instance.
        /// </summary>
        NesGamepadModule gamepad = new NesGamepadModule( 9 );
        
        void ProgramStarted()
        {
            Debug.Print("Program Started");
            EventTest();
            PollingTest();
        }
        
        void EventTest()
        {
            gamepad.ButtonAPressed += gamepad_ButtonAPressed;
            gamepad.ButtonAReleased += gamepad_ButtonAReleased;
            
            gamepad.ButtonBPressed += gamepad_ButtonBPressed;
            gamepad.ButtonBReleased += gamepad_ButtonBReleased;
            
            gamepad.SelectPressed += gamepad_SelectPressed;
            gamepad.SelectReleased += gamepad_SelectReleased;
            
            gamepad.StartPressed += gamepad_StartPressed;
            gamepad.StartReleased += gamepad_StartReleased;
            
            gamepad.DirectionChanged += gamepad_DirectionChanged;
            
            // Called only after all nine handlers are attached.
            gamepad.EnableEvents( 100 );
        }

        /// <summary>
        /// The gamepad parameter hides the module field of the same name, so the printed prefix is
        /// the NesGamepad argument's string form, not the module.
        /// </summary>
        void gamepad_DirectionChanged( NesGamepadModule sender, NesGamepad gamepad, 
            bool up, bool down, bool left, bool right )
        {
            Debug.Print( gamepad + " Direction changed. Up:" + up + " Down:" + down + " Left:" + left + " Right:" + right );
        }

        void gamepad_StartReleased( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Start Released" );
        }
        
        void gamepad_StartPressed( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Start Pressed" );
        }

        void gamepad_SelectReleased( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Select Released" );
        }

        void gamepad_SelectPressed( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Select Pressed" );
        }

        void gamepad_ButtonBPressed( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Button B Pressed" );
        }

        void gamepad_ButtonAReleased( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Button A Released" );
        }

        void gamepad_ButtonBReleased( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Button B Released" );
        }

        void gamepad_ButtonAPressed( NesGamepadModule sender, NesGamepad gamepad )
        {
            Debug.Print( gamepad + " Button A Pressed" );
        }

        void PollingTest()
        {
        	// Gadgeteer.Timer takes its interval in milliseconds, so the lambda runs once a
        	// second; here gamepad is the module field.
        	Gadgeteer.Timer gamepadTimer = new Gadgeteer.Timer( 1000 );
        	gamepadTimer.Tick += t =>
        	{
        	    // Refreshes the module's state first; GamepadAState and GamepadBState are read
        	    // only after it.
        	    gamepad.UpdateState();
        		
        		ShowGamepadState( gamepad.GamepadAState, "A" );
        		ShowGamepadState( gamepad.GamepadBState, "B" );
            	
            	// The separator carries the current ticks so successive polls can be told apart.
            	Debug.Print( " -------- " + DateTime.Now.Ticks );
        	};
        	
        	gamepadTimer.Start();
        }

        /// <summary>
        /// Prints one line for each control held down and nothing for a pad with none held. The
        /// checks are independent, so opposite directions pressed together both print.
        /// </summary>
        void ShowGamepadState( NesGamepadState state, string gamepadID )
        {
        	if( state.IsButtonAPressed     ) Debug.Print( gamepadID + ": Button A Pressed" );
        	if( state.IsButtonBPressed     ) Debug.Print( gamepadID + ": Button B Pressed" );
        	if( state.IsStartPressed       ) Debug.Print( gamepadID + ": Start Pressed" );
        	if( state.IsSelectPressed      ) Debug.Print( gamepadID + ": Select Pressed" );
        	
        	if( state.IsDPadLeftPressed    ) Debug.Print( gamepadID + ": Left Pressed" );
        	if( state.IsDPadRightPressed   ) Debug.Print( gamepadID + ": Right Pressed" );
        	if( state.IsDPadUpPressed      ) Debug.Print( gamepadID + ": Up Pressed" );
        	if( state.IsDPadDownPressed    ) Debug.Print( gamepadID + ": Down Pressed" );
        }
    }
}
