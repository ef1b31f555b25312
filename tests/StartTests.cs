using System;
using System.Linq;
using System.Reflection;
using AlroTro;
using KSP;
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void FlightStartFliesTheActiveVesselAndOffersTheModes() {
		Vessel vessel = new Vessel();
		FlightGlobals.ActiveVessel = vessel;
		FlightInputHandler.state = new FlightCtrlState();
		GUIUtility.hotControl = 0;
		AlroTroFlight start = (AlroTroFlight)Activator.CreateInstance(typeof(JoystickPane).Assembly.GetTypes()
			.Single(t => t.GetCustomAttribute<KSPAddon>()?.startup == KSPAddon.Startup.Flight));
		start.Start();
		// As the example plays a frame: input copy and fly-by-wire, Update, then OnGUI.
		void frame(EventType type, float x, float y) {
			vessel.ctrlState.CopyFrom(FlightInputHandler.state);
			vessel.OnFlyByWire(vessel.ctrlState);
			start.Update();
			foreach (EventType t in new[] { EventType.Layout, type, EventType.Repaint }) {
				Event.current = new Event { type = t, mousePosition = new Vector2(x, y) };
				start.OnGUI();
			}
		}

		frame(EventType.MouseMove, 150f, 162f);
		frame(EventType.MouseDown, 230f, 227f);
		frame(EventType.MouseDrag, 400f, -50f);
		frame(EventType.MouseUp, 150f, 162f);
		Assert.Equal((1f, -1f), (vessel.ctrlState.roll, vessel.ctrlState.pitch));

		// The mode bar lies under the strip, a button of 100 px a mode.
		frame(EventType.MouseDown, 450f, 388f);
		Assert.Equal(JoystickPaneMode.ROVER, start.pane.getStickMode());
	}
}
