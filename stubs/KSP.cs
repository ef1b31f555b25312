// Stand-in for the parts of KSP that AlroTro calls. It is not the game: it holds the flight
// state that the mod reads and writes, and the game's side (the example, the tests) plays KSP.
using System;
using System.Collections.Generic;

namespace KSP {
	// Marks a class that KSP creates when a scene starts.
	[AttributeUsage(AttributeTargets.Class)]
	public class KSPAddon : Attribute {
		public enum Startup { Flight }

		public readonly Startup startup;

		// once is not read: the example starts the scene once.
		public KSPAddon(Startup startup, bool once) {
			this.startup = startup;
		}
	}

	public class FlightCtrlState {
		public float pitch, yaw, roll, X, Y, Z, wheelSteer, wheelThrottle;
		public float pitchTrim, yawTrim, rollTrim, wheelSteerTrim, wheelThrottleTrim;
		public bool killRot;

		public void CopyFrom(FlightCtrlState other) {
			foreach (var field in typeof(FlightCtrlState).GetFields()) {
				field.SetValue(this, field.GetValue(other));
			}
		}
	}

	public enum KSPActionGroup { SAS }

	public class ActionGroupList {
		private readonly HashSet<KSPActionGroup> on = new HashSet<KSPActionGroup>();
		public bool this[KSPActionGroup group] {
			get { return on.Contains(group); }
			set { if (value) { on.Add(group); } else { on.Remove(group); } }
		}
		public void ToggleGroup(KSPActionGroup group) { this[group] = !this[group]; }
	}

	public delegate void FlightInputCallback(FlightCtrlState state);

	public class Vessel {
		public ActionGroupList ActionGroups = new ActionGroupList();
		public FlightCtrlState ctrlState = new FlightCtrlState();
		public FlightInputCallback OnFlyByWire;
		public bool isEVA;
		public KerbalEVA evaController;
	}

	// A kerbal on EVA: it holds the jet pack values it was handed.
	public class KerbalEVA {
		public float packX, packY, packZ, packYaw;
	}

	public static class FlightGlobals {
		public static Vessel ActiveVessel;
	}

	// The player's input; KSP copies it into each frame's control state.
	public static class FlightInputHandler {
		public static FlightCtrlState state = new FlightCtrlState();
	}

	public enum FlightUIMode { STAGING, DOCKING, MAPMODE }

	public class FlightUIModeController {
		public static FlightUIModeController Instance = new FlightUIModeController();
		public FlightUIMode Mode;
		public void SetMode(FlightUIMode mode) { Mode = mode; }
	}

	public static class InputBinding {
		// The linear/rotation switch.
		public static bool linRotState = true;
	}
}
