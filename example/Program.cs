// Plays KSP's part for the mod on the stand-ins: creates its [KSPAddon] classes for the flight
// scene, then plays one frame for each action read from standard input, one a line, and prints
// the control state after it. The actions are listed in README.md.
using System.Globalization;
using System.Reflection;
using AlroTro;
using KSP;
using UnityEngine;

Vessel craft = new Vessel();
craft.ActionGroups[KSPActionGroup.SAS] = true;
FlightGlobals.ActiveVessel = craft;

// Only types marked [KSPAddon] with Flight startup are kept: for any other type the attribute
// lookup gives null, which never equals Flight. Each is built with its parameterless constructor.
List<object> addons = typeof(JoystickPane).Assembly.GetTypes()
	.Where(t => t.GetCustomAttribute<KSPAddon>()?.startup == KSPAddon.Startup.Flight)
	.Select(Activator.CreateInstance).ToList();
// Invokes the named instance method, public or not, with no arguments, on every addon that
// declares it; an addon without it is skipped, since GetMethod then gives null.
void call(string method) {
	foreach (object addon in addons) {
		addon.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(addon, null);
	}
}
call("Start");

Vector2 mouse = new Vector2();
bool alt = false;
string line;
while ((line = Console.ReadLine()) != null) {
	string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	// Blank lines and lines starting with # are skipped without playing a frame.
	if (w.Length == 0 || w[0].StartsWith('#')) {
		continue;
	}
	float arg(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
	EventType mouseEvent = EventType.Ignore;
	try {
		switch (w[0]) {
			case "move": case "drag":
				mouse = new Vector2(arg(1), arg(2));
				// move and drag both send the event the button state calls for: drag with the left
				// button up still sends MouseMove, so a drag needs an earlier press.
				mouseEvent = Input.mouseButtons[0] ? EventType.MouseDrag : EventType.MouseMove;
				break;
			case "press": case "release":
				mouse = new Vector2(arg(1), arg(2));
				Input.mouseButtons[0] = w[0] == "press";
				mouseEvent = Input.mouseButtons[0] ? EventType.MouseDown : EventType.MouseUp;
				break;
			case "hold": case "free":
				bool held = w[0] == "hold";
				if (w[1] == "alt") {
					alt = held;
				} else if (w[1].StartsWith("mouse")) {
					// hold mouse1 sets button 1; an index past 2, a non-number or a name that is
					// not a key ends in the catch below.
					Input.mouseButtons[int.Parse(w[1].Substring(5))] = held;
				} else if (held) {
					Input.keys.Add(Enum.Parse<KeyCode>(w[1]));
				} else {
					Input.keys.Remove(Enum.Parse<KeyCode>(w[1]));
				}
				break;
			case "wait":
				// wait only moves the clock; a frame is still played after it, at the new time.
				Time.time += arg(1);
				break;
			case "sas":
				FlightGlobals.ActiveVessel.ActionGroups[KSPActionGroup.SAS] = w[1] == "on";
				break;
			case "eva":
				FlightGlobals.ActiveVessel = new Vessel { isEVA = true, evaController = new KerbalEVA() };
				break;
			case "screen":
				Screen.width = (int)arg(1);
				Screen.height = (int)arg(2);
				break;
			case "show":
				// show prints what the previous frame's Repaint recorded, because this frame's
				// drawing is cleared and redone below.
				GUI.drawn.ForEach(d => Console.WriteLine("  " + d));
				break;
			default:
				throw new FormatException();
		}
	} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
		// Parse errors, missing words and unknown key names all land here; the line is reported
		// and no frame is played for it.
		Console.Error.WriteLine("unknown action: " + line);
		continue;
	}

	// KSP: the player's input goes into the vessel's control state, then fly-by-wire.
	Vessel vessel = FlightGlobals.ActiveVessel;
	vessel.ctrlState.CopyFrom(FlightInputHandler.state);
	vessel.OnFlyByWire?.Invoke(vessel.ctrlState);
	// Unity: Update, then OnGUI for a Layout, the mouse event and a Repaint.
	call("Update");
	GUI.drawn.Clear();
	// A non-mouse action leaves mouseEvent at Ignore, so that frame gets only a Layout and a
	// Repaint.
	foreach (EventType type in new[] { EventType.Layout, mouseEvent, EventType.Repaint }) {
		if (type != EventType.Ignore) {
			Event.current = new Event { type = type, mousePosition = mouse, button = 0, alt = alt };
			call("OnGUI");
		}
	}

	FlightCtrlState s = vessel.ctrlState;
	// Up to three decimals with trailing zeros dropped: 0.28994 prints as 0.29 and -1 as -1.
	string f(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
	string eva = vessel.isEVA
		? $" eva {f(vessel.evaController.packX)} {f(vessel.evaController.packY)} {f(vessel.evaController.packZ)} {f(vessel.evaController.packYaw)}"
		: "";
	// First throws if no AlroTroFlight is among the addons.
	Console.WriteLine($"{line.Trim(),-20} | {addons.OfType<AlroTroFlight>().First().pane.getStickMode()} {FlightUIModeController.Instance.Mode}"
		+ $" pitch {f(s.pitch)} yaw {f(s.yaw)} roll {f(s.roll)} X {f(s.X)} Y {f(s.Y)} Z {f(s.Z)} steer {f(s.wheelSteer)} throttle {f(s.wheelThrottle)}"
		+ $" trim {f(s.pitchTrim)} {f(s.yawTrim)} {f(s.rollTrim)} {f(s.wheelSteerTrim)} {f(s.wheelThrottleTrim)}"
		+ $" SAS {(vessel.ActionGroups[KSPActionGroup.SAS] ? "on" : "off")} killRot {s.killRot}{eva}");
}
