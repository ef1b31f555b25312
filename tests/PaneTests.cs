using System;
using System.Linq;
using AlroTro;
using KSP;
using UnityEngine;
using Xunit;

// The stand-ins hold the game's state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// JoystickPane driven as Unity and KSP drive it. The main box is laid out at (0, 12, 300, 300),
// the bottom strip at (0, 336, 300, 30) and the right strip at (312, 12, 30, 300); the dead
// bands are 10 px. At (230, 227) the main box reads x 0.29 and y 0.18.
public class PaneTests {
	readonly JALRIBEXState settings = new JALRIBEXState();
	readonly JoystickPane pane = new JoystickPane();
	readonly EVAControlState estate = new EVAControlState();
	readonly Vessel vessel = new Vessel();
	/// <summary>
	/// Expected readings at (230, 227), with the main box centred at (150, 162), the 10 px band
	/// taken off and 130 px left to the edge: x is ((80 − 10)/130)² ≈ 0.28994 and y is ((65 −
	/// 10)/130)² ≈ 0.17899.
	/// </summary>
	const float X = 0.28994f, Y = 0.17899f;

	public PaneTests() {
		FlightGlobals.ActiveVessel = vessel;
		vessel.ActionGroups[KSPActionGroup.SAS] = true;
		FlightInputHandler.state = new FlightCtrlState();
		FlightUIModeController.Instance = new FlightUIModeController();
		InputBinding.linRotState = true;
		Input.keys.Clear();
		Array.Clear(Input.mouseButtons, 0, 3);
		GUIUtility.hotControl = 0;
		Time.time = 0f;
		pane.init(settings);
		frame(EventType.Layout);
	}

	// One frame: KSP's input copy, Update, a Layout, the mouse event, a Repaint, then fly-by-wire.
	FlightCtrlState frame(EventType type, float x = 0f, float y = 0f, bool alt = false) {
		GUI.drawn.Clear();
		vessel.ctrlState.CopyFrom(FlightInputHandler.state);
		pane.Update();
		foreach (EventType t in new[] { EventType.Layout, type, EventType.Repaint }) {
			Event.current = new Event { type = t, mousePosition = new Vector2(x, y), alt = alt };
			pane.onGUI(vessel.ctrlState, estate);
		}
		pane.flyit(vessel, vessel.ctrlState, estate);
		return vessel.ctrlState;
	}

	/// <summary>
	/// Draws again without Update, input copy or fly-by-wire, so it shows what the last frame left.
	/// </summary>
	void repaint() {
		GUI.drawn.Clear();
		Event.current = new Event { type = EventType.Repaint };
		pane.onGUI(vessel.ctrlState, estate);
	}

	Drawn[] drawn(Func<Drawn, bool> which) {
		return GUI.drawn.Where(which).ToArray();
	}

	[Fact]
	public void MainAreaDrivesRollAndPitchClampedAtItsEdges() {
		FlightCtrlState s = frame(EventType.MouseDown, 230f, 227f);
		Assert.Equal(X, s.roll, 4);
		Assert.Equal(Y, s.pitch, 4);
		// Past the box on both sides the values clamp to 1 and -1; above the box is negative
		// pitch.
		s = frame(EventType.MouseDrag, 400f, -50f);
		Assert.Equal(1f, s.roll);
		Assert.Equal(-1f, s.pitch);
		frame(EventType.MouseUp, 400f, -50f);
		Assert.Equal(0, GUIUtility.hotControl);
		// After the release, a plain move over the same point drives nothing.
		s = frame(EventType.MouseMove, 230f, 227f);
		Assert.Equal(0f, s.roll);
		Assert.Equal(0f, s.pitch);
	}

	[Fact]
	public void PixelsMapThroughTheDeadBandsAndTheSignedSquare() {
		// 145 and 155 lie in the dead band; 75 and 225 are 75 px out, giving ((75 − 10)/130)² =
		// 0.25; 5 and 295 reach the clamp.
		float[] xs = { 5f, 75f, 145f, 155f, 225f, 295f };
		float[] want = { -1f, -0.25f, 0f, 0f, 0.25f, 1f };
		for (int i = 0; i < xs.Length; i++) {
			Assert.Equal(want[i], frame(EventType.MouseDown, xs[i], 162f).roll, 4);
			frame(EventType.MouseUp, xs[i], 162f);
		}
	}

	[Fact]
	public void StripsDriveTheirAxesOnlyWhereTheModeShowsThem() {
		Assert.Equal(X, frame(EventType.MouseDown, 230f, 350f).yaw, 4);
		frame(EventType.MouseUp, 230f, 350f);
		// The default mode does not show the right strip, so a press there leaves Z at 0.
		Assert.Equal(0f, frame(EventType.MouseDown, 327f, 50f).Z);
		frame(EventType.MouseUp, 327f, 50f);

		pane.setStickMode(JoystickPaneMode.PITCHYAW_ROLL);
		frame(EventType.Layout);
		// On the right strip, 50 is 112 px above centre: -((112 − 10)/130)² ≈ -0.61562.
		Assert.Equal(-0.61562f, frame(EventType.MouseDown, 327f, 50f).Z, 4);
		frame(EventType.MouseUp, 327f, 50f);

		pane.setStickMode(JoystickPaneMode.EVA_PACK);
		frame(EventType.Layout);
		// EVA_PACK drops the bottom strip, so the yaw press reaches nothing.
		frame(EventType.MouseDown, 230f, 350f);
		Assert.Equal(0f, estate.yaw);
	}

	[Fact]
	public void StickInputHandsSasOverAndBack() {
		frame(EventType.MouseDown, 230f, 227f);
		Assert.False(vessel.ActionGroups[KSPActionGroup.SAS]);
		Assert.True(FlightInputHandler.state.killRot);
		Assert.True(pane.IsManualOverride());
		frame(EventType.MouseDrag, 240f, 227f);
		Assert.False(vessel.ActionGroups[KSPActionGroup.SAS]);
		frame(EventType.MouseUp, 240f, 227f);
		Assert.True(vessel.ActionGroups[KSPActionGroup.SAS]);
		Assert.False(FlightInputHandler.state.killRot);
		Assert.False(pane.IsManualOverride());
	}

	[Fact]
	public void SasIsPutBackAsItWas() {
		// Held in the dead band: no control, SAS stays.
		frame(EventType.MouseDown, 150f, 162f);
		Assert.True(vessel.ActionGroups[KSPActionGroup.SAS]);
		frame(EventType.MouseUp, 150f, 162f);
		// Switched back on by the player during the drag: left on, not toggled off.
		frame(EventType.MouseDown, 230f, 227f);
		// The player turns SAS back on during the drag.
		vessel.ActionGroups[KSPActionGroup.SAS] = true;
		frame(EventType.MouseUp, 230f, 227f);
		Assert.True(vessel.ActionGroups[KSPActionGroup.SAS]);
		// Off before the drag: stays off, and there is no manual override.
		vessel.ActionGroups[KSPActionGroup.SAS] = false;
		frame(EventType.MouseDown, 230f, 227f);
		Assert.False(pane.IsManualOverride());
		frame(EventType.MouseUp, 230f, 227f);
		Assert.False(vessel.ActionGroups[KSPActionGroup.SAS]);
	}

	[Fact]
	public void AltDragSetsTrimAndShowsIt() {
		FlightCtrlState s = frame(EventType.MouseDown, 230f, 227f, true);
		Assert.Equal(X, FlightInputHandler.state.rollTrim, 4);
		Assert.Equal(Y, FlightInputHandler.state.pitchTrim, 4);
		Assert.Equal(0f, s.roll);
		Assert.True(vessel.ActionGroups[KSPActionGroup.SAS]);
		frame(EventType.MouseUp, 230f, 227f, true);
		// After the release, two drawings in MyResources.trimColor mark the trim.
		Assert.Equal(2, drawn(d => d.color.Equals(MyResources.trimColor)).Length);
	}

	[Fact]
	public void KeyboardLimitCapsHeldKeysAndShowsABox() {
		Input.keys.Add(KeyCode.W);
		// With no keyboard limit set, a held W moves nothing; with 0.5 it gives -0.5, as W is the
		// negative pitch key, and with alt held it gives 0 again.
		Assert.Equal(0f, frame(EventType.Layout).pitch);
		pane.setKeyboardLimit(0.5f);
		Assert.Equal(-0.5f, frame(EventType.Layout).pitch);
		Assert.Equal(4, drawn(d => d.color.r == 0.9f && d.color.g == 0.6f).Length);
		Assert.Equal(0f, frame(EventType.Layout, 0f, 0f, true).pitch);
	}

	[Fact]
	public void ModesMapTheStickAndDrawTheirCursors() {
		var modes = new[] {
			(JoystickPaneMode.YAWPITCH, FlightUIMode.STAGING, 2),
			(JoystickPaneMode.PITCHYAW_ROLL, FlightUIMode.STAGING, 3),
			(JoystickPaneMode.ROVER, FlightUIMode.DOCKING, 3),
			(JoystickPaneMode.EVA_PACK, FlightUIMode.DOCKING, 2),
		};
		foreach (var (mode, ui, cursors) in modes) {
			pane.setStickMode(mode);
			Assert.Equal(ui, FlightUIModeController.Instance.Mode);
			frame(EventType.Layout);
			Assert.Equal(cursors, drawn(d => d.what == "texture 32x32").Length);
		}
		// EVA_PACK, the last mode set, leaves linRotState off and the pane reporting EVA.
		Assert.False(InputBinding.linRotState);
		Assert.True(pane.IsEVA());
		// In map mode, setStickMode changes the stick mode but leaves the UI mode alone.
		FlightUIModeController.Instance.Mode = FlightUIMode.MAPMODE;
		pane.setStickMode(JoystickPaneMode.YAWPITCH);
		Assert.Equal(FlightUIMode.MAPMODE, FlightUIModeController.Instance.Mode);
		Assert.Equal(JoystickPaneMode.YAWPITCH, pane.getStickMode());

		FlightCtrlState s = frame(EventType.MouseDown, 230f, 227f);
		Assert.Equal(X, s.yaw, 4);
		Assert.Equal(Y, s.pitch, 4);
		frame(EventType.MouseUp, 230f, 227f);
		pane.setStickMode(JoystickPaneMode.ROVER);
		s = frame(EventType.MouseDown, 230f, 227f);
		Assert.Equal(X, s.wheelSteer, 4);
		Assert.Equal(Y, s.wheelThrottle, 4);
	}

	[Fact]
	public void EvaPackTakesTheStickAndIsResetEachFrame() {
		pane.setStickMode(JoystickPaneMode.EVA_PACK);
		frame(EventType.Layout);
		FlightCtrlState s = frame(EventType.MouseDown, 230f, 227f);
		Assert.Equal(X, estate.x, 4);
		Assert.Equal(Y, estate.y, 4);
		Assert.Equal(0f, s.pitch);
		frame(EventType.MouseUp, 230f, 227f);
		Assert.Equal((0f, 0f), (estate.x, estate.y));
		frame(EventType.MouseDown, 327f, 50f);
		Assert.Equal(-0.61562f, estate.z, 4);
	}

	[Fact]
	public void RepaintDrawsBoxesFramesCursorsAndLabels() {
		Assert.StartsWith("box (0, 12, 300, 300)", GUI.drawn[0].ToString());
		// The cursor is 22.4 px wide while the stick is centred.
		Assert.Equal(22.4f, drawn(d => d.what == "texture 32x32")[0].rect.width, 3);
		string[] labels = GUI.drawn.Select(d => d.what).Where(w => w.Length == 1).ToArray();
		Assert.Equal(new[] { "Q", "E", "W", "S", "A", "D" }, labels);
		// 4 dead-zone frames in the main box, 2 lines in the strip.
		Assert.Equal(18, drawn(d => d.what == "texture 1x1").Length);

		// Full roll turns the cursor by 45 degrees.
		frame(EventType.MouseDown, 299f, 162f);
		repaint();
		// record takes the bounding box of the rotated corners, so a 45 degree turn widens it to
		// 22.4 × √2 ≈ 31.68.
		Assert.Equal(22.4f * Math.Sqrt(2), drawn(d => d.what == "texture 32x32")[0].rect.width, 3);

		settings.smallMode = true;
		frame(EventType.Layout);
		// Small mode halves the main box to 150 px.
		Assert.StartsWith("box (0, 12, 150, 150)", GUI.drawn[0].ToString());
	}

	[Fact]
	public void FullscreenCoversTheScreenAndFades() {
		settings.fullscreen = true;
		frame(EventType.Layout);
		Assert.Empty(drawn(d => d.what.StartsWith("box") || d.what.Length == 1));
		Drawn[] ticks = drawn(d => d.color.g == 0.9f);
		// The fullscreen ticks reach the right and bottom edges of the default 1280x720 screen.
		Assert.Equal(1280f, ticks.Max(d => d.rect.center.x));
		Assert.Equal(720f, ticks.Max(d => d.rect.center.y));
		Time.time = 1f;
		frame(EventType.Layout);
		// One second in, the ticks' alpha is 0.6, and at five seconds it is 0.2.
		Assert.Equal(0.6f, drawn(d => d.color.g == 0.9f)[0].color.a, 4);
		Time.time = 5f;
		frame(EventType.Layout);
		Assert.Equal(0.2f, drawn(d => d.color.g == 0.9f)[0].color.a, 4);

		settings.fullscreen = false;
		frame(EventType.Layout);
		Assert.Empty(drawn(d => d.color.g == 0.9f));
		Assert.Equal(1f, drawn(d => d.what == "Q")[0].color.a);
	}

	[Fact]
	public void HoverCountsTheMainBoxAndTheShownStrips() {
		// inside counts the main box and the bottom strip here; the right strip counts only once a
		// mode shows it.
		Assert.True(pane.inside(new Vector2(150f, 162f)));
		Assert.True(pane.inside(new Vector2(150f, 350f)));
		Assert.False(pane.inside(new Vector2(327f, 50f)));
		Assert.False(pane.inside(new Vector2(400f, 400f)));
		pane.setStickMode(JoystickPaneMode.PITCHYAW_ROLL);
		frame(EventType.Layout);
		Assert.True(pane.inside(new Vector2(327f, 50f)));
	}

	[Fact]
	public void TranslateModeDrivesXYAndDrawsItsCursors() {
		pane.setStickMode(JoystickPaneMode.TRANSLATE);
		FlightCtrlState s = frame(EventType.MouseDown, 230f, 227f);
		Assert.Equal(X, s.X, 4);
		Assert.Equal(Y, s.Y, 4);
		Assert.Equal(3, drawn(d => d.what == "texture 32x32").Length);
	}

	[Fact]
	public void EvaStickFollowsADrag() {
		pane.setStickMode(JoystickPaneMode.EVA_PACK);
		frame(EventType.Layout);
		frame(EventType.MouseDown, 230f, 227f);
		frame(EventType.MouseDrag, 290f, 227f);
		// The drag to 290, 140 px right of centre, passes the clamp, so x reaches 1.
		Assert.Equal(1f, estate.x, 4);
	}

	[Fact]
	public void FullscreenStickIsHeldOnlyWhileAButtonIs() {
		settings.fullscreen = true;
		// In fullscreen a move alone drives nothing; holding mouse button 1 makes the same move at
		// the right edge give full roll, and letting it go returns roll to 0.
		Assert.Equal(0f, frame(EventType.MouseMove, 1279f, 360f).roll);
		Input.mouseButtons[1] = true;
		Assert.Equal(1f, frame(EventType.MouseMove, 1279f, 360f).roll);
		Input.mouseButtons[1] = false;
		Assert.Equal(0f, frame(EventType.MouseMove, 1279f, 360f).roll);
	}
}
