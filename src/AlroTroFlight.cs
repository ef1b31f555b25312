using System;

using UnityEngine;
using KSP;

namespace AlroTro {
	// The mod's start: KSP creates it when the flight scene starts.
	[KSPAddon(KSPAddon.Startup.Flight, false)]
	public class AlroTroFlight : MonoBehaviour {
		private static readonly string[] modeNames = Enum.GetNames(typeof(JoystickPaneMode));

		private JALRIBEXState state;
		public JoystickPane pane;
		private EVAControlState estate;
		// The vessel that our fly-by-wire callback is hooked on.
		private Vessel vessel;

		public void Start() {
			state = new JALRIBEXState();
			pane = new JoystickPane();
			estate = new EVAControlState();
			pane.init(state);
			hookActiveVessel();
		}

		// Moves the callback to the active vessel. Going on EVA changes it.
		private void hookActiveVessel() {
			if (vessel != null) {
				vessel.OnFlyByWire -= flyByWire;
			}
			vessel = FlightGlobals.ActiveVessel;
			if (vessel != null) {
				vessel.OnFlyByWire += flyByWire;
			}
		}

		private void flyByWire(FlightCtrlState ctrlState) {
			pane.flyit(vessel, ctrlState, estate);
			if (pane.IsEVA() && vessel.isEVA) {
				KerbalEVA kerbal = vessel.evaController;
				kerbal.packX = estate.x;
				kerbal.packY = estate.y;
				kerbal.packZ = estate.z;
				kerbal.packYaw = estate.yaw;
			}
		}

		public void Update() {
			if (vessel != FlightGlobals.ActiveVessel) {
				hookActiveVessel();
			}
			pane.Update();
		}

		public void OnGUI() {
			pane.onGUI(FlightGlobals.ActiveVessel.ctrlState, estate);

			// The settings.
			int mode = GUILayout.Toolbar((int)pane.getStickMode(), modeNames);
			if (mode != (int)pane.getStickMode()) {
				pane.setStickMode((JoystickPaneMode)mode);
			}
			state.smallMode = GUILayout.Toggle(state.smallMode, "Small");
			state.fullscreen = GUILayout.Toggle(state.fullscreen, "Fullscreen");
			pane.setKeyboardLimit(GUILayout.HorizontalSlider(pane.getKeyboardLimit(), 0f, 1f));
		}
	}
}
