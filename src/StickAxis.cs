/*
 * Describes each value the joystick pane can drive as a StickAxis subclass that reads and writes
 * one field of either the vessel's FlightCtrlState or the EVA pack state, and that names the two
 * keys pushing it toward -1 and +1. Pitch, yaw, roll and the two rover axes also have a trim, read
 * from the state passed in but written to FlightInputHandler.state, so that one state object holds
 * every trim the axes set. handleKeyPos lets a held key set the axis straight to a given limit.
 */
using UnityEngine;
using KSP;

namespace AlroTro {
	// One value that the stick can drive: a value of the vessel's FlightCtrlState or of the EVA
	// pack. Its keys are KSP's default keys for the -1 and the +1 direction.
	public abstract class StickAxis {
		private readonly KeyCode negCode;
		private readonly KeyCode posCode;

		/// <summary>
		/// The key pair is fixed for the axis's life; besides the key names, handleKeyPos is its
		/// only use.
		/// </summary>
		protected StickAxis(KeyCode negCode, KeyCode posCode) {
			this.negCode = negCode;
			this.posCode = posCode;
		}

		/// <summary>
		/// Each subclass reads only one of the two states and ignores the other.
		/// </summary>
		public abstract float get(FlightCtrlState state, EVAControlState estate);
		// Every caller passes false for reserved; it changes nothing.
		public abstract void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved);

		// Axes without a trim read 0 and ignore setTrim.
		public virtual float trim(FlightCtrlState state) {
			return 0f;
		}
		/// <summary>
		/// Empty here, so a trim set through an axis without one is lost.
		/// </summary>
		public virtual void setTrim(float v) {
		}

		/// <summary>
		/// The key's enum name, such as W for KeyCode.W or LeftShift for KeyCode.LeftShift.
		/// </summary>
		public string negKey() {
			return negCode.ToString();
		}
		public string posKey() {
			return posCode.ToString();
		}

		// A held key sets the axis to -limit or +limit.
		public bool handleKeyPos(FlightCtrlState state, EVAControlState estate, float limit) {
			// The negative key is checked first, so with both held the axis gets -limit. With
			// limit 0.5 and W held, PitchAxis sets pitch to -0.5; with neither key held nothing is
			// written and the result is false.
			if (Input.GetKey(negCode)) {
				setInto(state, estate, -limit, false);
				return true;
			}
			if (Input.GetKey(posCode)) {
				setInto(state, estate, limit, false);
				return true;
			}
			return false;
		}
	}

	public class PitchAxis : StickAxis {
		public PitchAxis() : base(KeyCode.W, KeyCode.S) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.pitch; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.pitch = v; }
		public override float trim(FlightCtrlState state) { return state.pitchTrim; }
		public override void setTrim(float v) { FlightInputHandler.state.pitchTrim = v; }
	}

	public class YawAxis : StickAxis {
		public YawAxis() : base(KeyCode.A, KeyCode.D) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.yaw; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.yaw = v; }
		public override float trim(FlightCtrlState state) { return state.yawTrim; }
		public override void setTrim(float v) { FlightInputHandler.state.yawTrim = v; }
	}

	public class RollAxis : StickAxis {
		public RollAxis() : base(KeyCode.Q, KeyCode.E) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.roll; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.roll = v; }
		public override float trim(FlightCtrlState state) { return state.rollTrim; }
		public override void setTrim(float v) { FlightInputHandler.state.rollTrim = v; }
	}

	public class TranslateXAxis : StickAxis {
		public TranslateXAxis() : base(KeyCode.J, KeyCode.L) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.X; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.X = v; }
	}

	public class TranslateYAxis : StickAxis {
		public TranslateYAxis() : base(KeyCode.I, KeyCode.K) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.Y; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.Y = v; }
	}

	public class TranslateZAxis : StickAxis {
		public TranslateZAxis() : base(KeyCode.H, KeyCode.N) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.Z; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.Z = v; }
	}

	public class RoverXAxis : StickAxis {
		/// <summary>
		/// Shares A and D with YawAxis and EVAPackXAxis.
		/// </summary>
		public RoverXAxis() : base(KeyCode.A, KeyCode.D) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.wheelSteer; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.wheelSteer = v; }
		public override float trim(FlightCtrlState state) { return state.wheelSteerTrim; }
		public override void setTrim(float v) { FlightInputHandler.state.wheelSteerTrim = v; }
	}

	public class RoverYAxis : StickAxis {
		/// <summary>
		/// S is negative and W positive here, the reverse of PitchAxis and EVAPackYAxis, so W
		/// drives wheelThrottle toward +1.
		/// </summary>
		public RoverYAxis() : base(KeyCode.S, KeyCode.W) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return state.wheelThrottle; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { state.wheelThrottle = v; }
		public override float trim(FlightCtrlState state) { return state.wheelThrottleTrim; }
		public override void setTrim(float v) { FlightInputHandler.state.wheelThrottleTrim = v; }
	}

	/// <summary>
	/// The EVA axes write only into the EVA state and have no trim.
	/// </summary>
	public class EVAPackXAxis : StickAxis {
		public EVAPackXAxis() : base(KeyCode.A, KeyCode.D) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return estate.x; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { estate.x = v; }
	}

	public class EVAPackYAxis : StickAxis {
		public EVAPackYAxis() : base(KeyCode.W, KeyCode.S) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return estate.y; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { estate.y = v; }
	}

	public class EVAZPackAxis : StickAxis {
		/// <summary>
		/// LeftShift drives z toward -1 and LeftControl toward +1.
		/// </summary>
		public EVAZPackAxis() : base(KeyCode.LeftShift, KeyCode.LeftControl) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return estate.z; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { estate.z = v; }
	}

	public class EVAYawAxis : StickAxis {
		public EVAYawAxis() : base(KeyCode.Q, KeyCode.E) { }
		public override float get(FlightCtrlState state, EVAControlState estate) { return estate.yaw; }
		public override void setInto(FlightCtrlState state, EVAControlState estate, float v, bool reserved) { estate.yaw = v; }
	}
}
