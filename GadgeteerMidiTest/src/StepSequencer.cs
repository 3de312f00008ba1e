using System;
using Microsoft.SPOT;
using Gadgeteer.Modules.DraraTro;

namespace GadgeteerMidiTest
{
	public class StepSequencer
	{
		MidiModule _midiModule;
		Gadgeteer.Timer _timer;

		TimeSpan _stepDuration;
		SequencerStep[] _steps;
		SequencerStep _lastStep = null;
		int _currentStep;
		bool _stepPlayedSinceReset = false;
		SequencerRepeatBehavior _repeatBehavior;
		SequencerDirection _direction;
		int _iterations;
		
		public StepSequencer(MidiModule midiModule, int stepCount, TimeSpan stepDuration)
		{
			_midiModule = midiModule;
			_stepDuration = stepDuration;

			_steps = new SequencerStep[stepCount];
			
			this.RepeatBehavior = SequencerRepeatBehavior.Forever;
			this.Direction = SequencerDirection.Forward;
			this.CurrentStep = 0;

			_timer = new Gadgeteer.Timer(stepDuration);
			_timer.Tick += new Gadgeteer.Timer.TickEventHandler(OnTimerTick);
		}

		public SequencerStep this[int index]
		{
			get
			{
				return _steps[index];
			}
			set
			{
				_steps[index] = value;
			}
		}

		void SilenceLastNote()
		{
			if (_lastStep != null)
				_midiModule.SendNoteOff(_lastStep.Channel, _lastStep.NoteNumber, 0);
		}

		void PlayCurrentNote()
		{
			_lastStep = _steps[this.CurrentStep];
			
			if(_steps[this.CurrentStep] != null)
			{
				_midiModule.SendNoteOn(_steps[this.CurrentStep].Channel, _steps[this.CurrentStep].NoteNumber, _steps[this.CurrentStep].Velocity);
			}
		}

		public void Start()
		{
			if (_stepDuration != TimeSpan.Zero)
				_timer.Start();
		}

		public void Stop()
		{
			_timer.Stop();
			this.SilenceLastNote();
		}

		public void Reset()
		{
			_timer.Stop();
			this.SilenceLastNote();
			this.CurrentStep = 0;
			_stepPlayedSinceReset = false;
		}

		public TimeSpan StepDuration
		{
			get
			{
				return _stepDuration;
			}
			set
			{
				_stepDuration = value;
				_timer.Interval = _stepDuration;
				if (_timer.IsRunning)
				{
					_timer.Stop();
					this.Start();
				}
			}
		}

		public int CurrentStep
		{
			get
			{
				return _currentStep;
			}
			set
			{
				_currentStep = value;
			}
		}

		public SequencerRepeatBehavior RepeatBehavior
		{
			get
			{
				return _repeatBehavior;
			}
			set
			{
				_repeatBehavior = value;
			}
		}

		public SequencerDirection Direction
		{
			get
			{
				return _direction;
			}
			set
			{
				_direction = value;
			}
		}

		public int Iterations
		{
			get
			{
				return _iterations;
			}
			private set
			{
				_iterations = value;
			}
		}


		void OnTimerTick(Gadgeteer.Timer timer)
		{
			SilenceLastNote();

			switch (Direction)
			{
				case SequencerDirection.Forward:
					// the first tick after construction or Reset plays the current step
					if (!_stepPlayedSinceReset)
						break;
					if (this.CurrentStep + 1 >= _steps.Length)
						this.CurrentStep = 0;
					else
						this.CurrentStep += 1;
					break;

				case SequencerDirection.Backward:
					if (this.CurrentStep - 1 < 0)
						this.CurrentStep = _steps.Length - 1;
					else
						this.CurrentStep -= 1;
					break;
				
				case SequencerDirection.ForwardAndBackward:
					break;
			}

			PlayCurrentNote();
			_stepPlayedSinceReset = true;
		}
	}

	/// <summary>
	/// Specifies how the step sequencer will move through its steps
	/// </summary>
	public enum SequencerDirection
	{
		Forward,								//step through the sequence from start to finish, then repeat
		Backward,								//step through the sequence from end to start, then repeat
		ForwardAndBackward						//step through the sequence from start to finish, then back to the start again
	}

	/// <summary>
	/// Specifies the repeat behavior of the step sequencer
	/// </summary>
	public enum SequencerRepeatBehavior
	{
		Once,									//run through the sequence once then stop
		Forever,								//run through the sequence forever
	}

	/// <summary>
	/// Represents a step to play as part of a step sequencer
	/// </summary>
	public class SequencerStep
	{
		public SequencerStep()
		{

		}

		public SequencerStep(MidiChannel channel, byte noteNumber, byte velocity)
		{
			this.Channel = channel;
			this.NoteNumber = noteNumber;
			this.Velocity = velocity;
		}

		public MidiChannel Channel
		{
			get;
			set;
		}

		public byte NoteNumber
		{
			get;
			set;
		}

		public byte Velocity
		{
			get;
			set;
		}
	}

}
