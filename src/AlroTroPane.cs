using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using KSP;

namespace AlroTro {
	// Pane in which to display a joystick-like thing.
	public class JoystickPane {
		private JoystickPaneMode paneMode;
		// Conceptually, the stick pane can be seen as a plane with 2 variable
		// axis. We map them to stick axis in various way depending on the
		// paneMode.
		private StickAxis xStick;
		private StickAxis yStick;
		private StickAxis x2Stick;
		private StickAxis y2Stick;
		
		// The stick axis in the KSP flight sense. Axis which we can control in
		// the "normal" KSP fashion.
		private static readonly StickAxis PITCH = new PitchAxis();
		private static readonly StickAxis YAW = new YawAxis();
		private static readonly StickAxis ROLL = new RollAxis();
		private static readonly StickAxis T_X = new TranslateXAxis();
		private static readonly StickAxis T_Y = new TranslateYAxis();
		private static readonly StickAxis T_Z = new TranslateZAxis();
		private static readonly StickAxis ROVER_X = new RoverXAxis();
		private static readonly StickAxis ROVER_Y = new RoverYAxis();

		private static readonly StickAxis EVA_X = new EVAPackXAxis();
		private static readonly StickAxis EVA_Y = new EVAPackYAxis();
		private static readonly StickAxis EVA_Z = new EVAZPackAxis();
		private static readonly StickAxis EVA_YAW = new EVAYawAxis();

		private static readonly StickAxis[] ALL_AXIS = new StickAxis[] {
			PITCH, YAW, ROLL, T_X, T_Y, T_Z, ROVER_X, ROVER_Y, EVA_X, EVA_Y, EVA_Z, EVA_YAW
		};
	
		// We map those stick[axis] to cursos pitch, yaw and roll. Note that all
		// cursors does not have to be assigned. Not assigned cursors will not
		// be displayed.
		private Dictionary<JoystickPaneMode, Cursors> cursorMap =
			new Dictionary<JoystickPaneMode, Cursors> {
				{ JoystickPaneMode.YAWPITCH, new Cursors(
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1, MyResources.cursor_2, MyResources.cursor_3 },	PITCH,	YAW,	ROLL),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1 },	null,	null,	ROLL),
					null
				)},
				{ JoystickPaneMode.PITCHYAW, new Cursors(
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1, MyResources.cursor_2, MyResources.cursor_3 },	PITCH,	YAW,	ROLL),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_fwd },	null,	null,	YAW),
					null
				)},
				{ JoystickPaneMode.PITCHYAW_ROLL, new Cursors(
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1 },	null,	null,	ROLL),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1 },	null,	null,	ROLL),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_fwd },	null,	null,	null)
				)},
				{ JoystickPaneMode.TRANSLATE, new Cursors(
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1 },	null,	null,	null),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_1 },	null,	null,	ROLL),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_fwd },	null,	null,	null)
				)},
				{ JoystickPaneMode.ROVER, new Cursors(
					new CursorInfo(new TextureCursor[] { MyResources.cursor_rover_2 },	null,	null, ROVER_X),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_rover_1 },	null,	null, ROLL),
					new CursorInfo(new TextureCursor[] { MyResources.cursor_rover_2 },	null,	null, null)
				)},
				{ JoystickPaneMode.EVA_PACK, new Cursors(
					new CursorInfo(new TextureCursor[] { MyResources.cursor_eva_1 },	null,	null,	null),
					null,
					new CursorInfo(new TextureCursor[] { MyResources.cursor_eva_2 },	null,	null,	null)
				)}
			};

		// Keyboard limit is the maximum value that is reported with only the
		// keyboard as input. Default is to keep it maxed. It is meant for
		// "quick" maneuvers.
		private float keyboardLimit = 1f;

		// UI sizings and positioning.
		private Rect xyRect = new Rect();
		private Rect x2Rect = new Rect();
		private Rect y2Rect = new Rect();
		public Vector2 minsize;
	
		// State of the whole joystick in the input sense. Captured from the
		// mouse when the mouse continue to interact with the joystick even
		// when outside of it.
		// Also contains keyboard input stuff.
		private UserInputState input;

		private bool wereWeControlling = false;
		private bool restoreSAS = false;
		
		private JALRIBEXState ourstate;

		// Fading state.
		private float guiAlpha = 1f;
		private float animStartTime;
		private float? animEndTime = null;
		private bool _wasFullScreen = false;

		// The axis need to move by 1% before allowing SAS into the picture by
		// default. It's just "jitter" at that point unless someone is really
		// fiddling with it.
		private const float sasJitterThres = 1f / 100f;
	
		public JoystickPane() {
			input = new UserInputState();
		}
	
		public void init(JALRIBEXState state) {
			ourstate = state;

			this.setStickMode(JoystickPaneMode.PITCHYAW);
			this.setDisplayMode();
		}
	
		public void setKeyboardLimit(float v) {
			keyboardLimit = v;
		}
		public float getKeyboardLimit() {
			return keyboardLimit;
		}

		// Is what is controlled by this pane an EVA?
		public bool IsEVA() {
			return paneMode == JoystickPaneMode.EVA_PACK;
		}

		// Has the control for the vessel been taken out of SAS?
		public bool IsManualOverride() {
			// True only while a drag is active and SAS was on when it began.
			return this.wereWeControlling && this.restoreSAS;
		}
	
		public JoystickPaneMode getStickMode() {
			return paneMode;
		}

		private static void SetFlightUIMode(FlightUIMode mode) {
			if (FlightGlobals.ActiveVessel != null) {
				// Switching is skipped when there is no active vessel.
				FlightUIModeController.Instance.SetMode(mode);
			}
		}

		public void setStickMode(JoystickPaneMode mode) {
			bool stagingUI = true;

			paneMode = mode;

			// Store what sticks the interface (UI X-axis etc.) corresponds to.
			if (mode == JoystickPaneMode.TRANSLATE) {
				// Show to the user as H/Z (LMB)
				xStick = T_X;
				yStick = T_Y;
				x2Stick = ROLL;
				y2Stick = T_Z;
			} else if (mode == JoystickPaneMode.YAWPITCH) {
				// Show to the user as Yaw/Pitch/Roll (LMB):
				xStick = YAW;
				yStick = PITCH;
				x2Stick = ROLL;
				y2Stick = T_Z;
			} else if (mode == JoystickPaneMode.ROVER) {
				xStick = ROVER_X;
				yStick = ROVER_Y;
				x2Stick = ROLL;
				y2Stick = PITCH;
				SetFlightUIMode(FlightUIMode.DOCKING);
				InputBinding.linRotState = false;
				stagingUI = false;
			} else if (mode == JoystickPaneMode.EVA_PACK) {
				xStick = EVA_X;
				yStick = EVA_Y;
				x2Stick = EVA_YAW;
				y2Stick = EVA_Z;
				stagingUI = false;
			} else {
				// Pitch/Yaw/Roll default:
				xStick = ROLL;
				yStick = PITCH;
				x2Stick = YAW;
				y2Stick = T_Z;
			}

			// Rover and EVA modes keep their own flight UI. Other modes switch to staging unless
			// the map view is open.
			if (stagingUI && FlightUIModeController.Instance.Mode != FlightUIMode.MAPMODE) {
				SetFlightUIMode(FlightUIMode.STAGING);
			}
		}

		// The stick pane is a plane that varies from -1 to 1 in each
		// direction. Given values of two arbitrary axis, pick out the
		// corresponding pixel position on our 2d pane.
		//
		// Small values are zeroed out as jitter unless the vessel is under
		// manual override.
		private Vector2 target2Pix(Rect rect, float rx, float ry) {
			// Under 1% the value is drawn as centred, unless manual override is on. In that case
			// eps is 0 and, since zeroSmall uses a strict less-than, nothing is zeroed.
			float eps = this.IsManualOverride()
				? 0f
				: sasJitterThres;

			float px = joyToPix(zeroSmall(rx, eps), rect.x, rect.width);
			float py = joyToPix(zeroSmall(ry, eps), rect.y, rect.height);
			return new Vector2(px, py);
		}
	
		// Take the joystick's "analog" state and put the digital forms into
		// the state object.
		public void flyit(Vessel currentVessel, FlightCtrlState state, EVAControlState estate) {
			// The EVA state is reset on every call before keyboard or stick writes into it.
			estate.resetForFlyit();

			// Work the keyboard.
			bool anyKeys = false;
			// Keys are routed through the axes only when the limit is below 1 and Alt is up. At
			// the default of 1 nothing happens here.
			if (keyboardLimit < 1f && !input.alt) {
				foreach (StickAxis stickAxis in ALL_AXIS) {
					anyKeys |= stickAxis.handleKeyPos(state, estate, keyboardLimit);
				}
			}

			// Work the joystick.
			{
				bool controlling = false;
				// Trim drags never set controlling, so setting trim leaves SAS untouched.
				if (input.alt) {
					// We are setting trim!
					if (input.x.active) {
						this.xStick.setTrim(input.x.v);
					}
					if (input.y.active) {
						this.yStick.setTrim(input.y.v);
					}
					if (input.x2.active) {
						this.x2Stick.setTrim(input.x2.v);
					}
					if (input.y2.active) {
						this.y2Stick.setTrim(input.y2.v);
					}
				} else {
					if (input.x.active) {
						// Only nonzero values count as control. A drag held inside the dead band
						// reads 0, so SAS comes back as if the stick were released.
						controlling |= input.x.v != 0f;
						this.xStick.setInto(state, estate, input.x.v, false);
					}
					if (input.y.active) {
						controlling |= input.y.v != 0f;
						this.yStick.setInto(state, estate, input.y.v, false);
					}
					if (input.x2.active) {
						controlling |= input.x2.v != 0f;
						this.x2Stick.setInto(state, estate, input.x2.v, false);
					}
					if (input.y2.active) {
						controlling |= input.y2.v != 0f;
						this.y2Stick.setInto(state, estate, input.y2.v, false);
					}
				}

				// If there was joystick or mouse input, stop using SAS.
				if (controlling) {
					// SAS is captured only on the first frame of stick input, because
					// wereWeControlling is set at the end of each call. Later frames would
					// otherwise save the already switched-off state into restoreSAS.
					if (!this.wereWeControlling) {
						this.restoreSAS = FlightGlobals.ActiveVessel.ActionGroups[KSPActionGroup.SAS];
						// This toggles SAS off.
						if (this.restoreSAS == true) {
							// killRot is flipped together with the SAS group so the two stay in
							// step.
							FlightInputHandler.state.killRot = !FlightInputHandler.state.killRot;
							FlightGlobals.ActiveVessel.ActionGroups.ToggleGroup(KSPActionGroup.SAS);
						}
					}
				} else {
					// Return to normal SAS.
					if (this.wereWeControlling) {
						// Put SAS back the way it was before we took over.
						if (this.restoreSAS != FlightGlobals.ActiveVessel.ActionGroups[KSPActionGroup.SAS]) {
							// This toggles SAS.
							FlightInputHandler.state.killRot = !FlightInputHandler.state.killRot;
							// Toggles only when the current state differs from the saved one. If
							// SAS was changed during the drag and already matches, it is left
							// alone.
							FlightGlobals.ActiveVessel.ActionGroups.ToggleGroup(KSPActionGroup.SAS);
						}
					}
					// Cleared whenever there is no stick input, so IsManualOverride is false
					// between drags.
					this.restoreSAS = false;
				}
				this.wereWeControlling = controlling;
			}
		}

		// Check if the mouse is hovering over the joystick widget.
		public bool inside(Vector2 mousePosition) {
			Cursors stickEntry = this.cursorMap[this.getStickMode()];
			// The side strips count only when the current mode has cursors for them.
			return xyRect.Contains(mousePosition) ||
				(stickEntry.x2 != null) && x2Rect.Contains(mousePosition) ||
				(stickEntry.y2 != null) && y2Rect.Contains(mousePosition);
		}

		public void Update() {
			// A fullscreen toggle restarts the fade and resets the rect sizes.
			if (_wasFullScreen != ourstate.fullscreen) {
				setDisplayMode();
				_wasFullScreen = ourstate.fullscreen;
			}
		}
	
		public void setDisplayMode() {
			// Forget the starting and ending times..
			this.animEndTime = null;
			this.guiAlpha = 1f;

			if (ourstate.fullscreen) {
				// The fade runs only in fullscreen. Outside fullscreen, alpha stays at 1.
				this.animStartTime = Time.time;
				this.animEndTime = animStartTime + 2f;
			}

			this.resetSize();
		}

		// Reset the user-drag-size of the rects.
		public void resetSize() {
			// Zeroed sizes are replaced by the next Repaint layout, or by the fullscreen branch of
			// onGUI.
			this.xyRect.size = new Vector2(0f, 0f);
			this.x2Rect.size = new Vector2(0f, 0f);
			this.y2Rect.size = new Vector2(0f, 0f);
		}

		private bool isMouse(EventType type) {
			if (type == EventType.MouseMove ||
				type == EventType.MouseDown ||
				type == EventType.MouseUp) {
				return true;
			}
			if (type == EventType.MouseDrag) {
				return true;
			}
			return false;
		}

		public void onGUI(FlightCtrlState state,  EVAControlState estate) {
			int controlID = GUIUtility.GetControlID(FocusType.Passive);

			bool isFullscreen = ourstate.fullscreen;
			bool isSmallMode = ourstate.smallMode;

			if (ourstate.fullscreen) {
				this.minsize = new Vector2(
						Screen.width * ourstate.fullscreenSize,
						Screen.height * ourstate.fullscreenSize);
			} else if (isSmallMode) {
				this.minsize = new Vector2(150f, 150f);
			} else {
				this.minsize = new Vector2(300f, 300f);
			}

			Event formouse = Event.current;
			EventType t = formouse.GetTypeForControl(controlID);
			Vector2 mousePos = formouse.mousePosition;

			bool isDown = false;
			bool isUp = false;
			if (isFullscreen) {
				// Fullscreen: the stick follows the mouse while a button is held.
				isDown = Input.GetMouseButton(0) ||
					Input.GetMouseButton(1) ||
					Input.GetMouseButton(2);
				isUp = !isDown;
			} else {
				// Not fullscreen, just use the mouse.
				isDown = t == EventType.MouseDown && formouse.button == 0;
				isUp   = t == EventType.MouseUp   && formouse.button == 0;
			}

			// Grab the joystick when the mouse goes down inside the joystick.
			if (isDown) {
				// The active flags are recomputed from the rects on every press. The x and y axes
				// share the main area.
				input.x.active  = xyRect.Contains(mousePos);
				input.y.active  = input.x.active;
				input.x2.active = x2Rect.Contains(mousePos);
				input.y2.active = y2Rect.Contains(mousePos);

				if (!isFullscreen) {
					if (this.inside(mousePos)) {
						// Taking hotControl keeps drag events arriving after the pointer leaves
						// the pane. The main-area value is then clamped to the edge.
						GUIUtility.hotControl = controlID; // Grab all mouse events.
					}
				}
			}
			if (isUp) {
				input.x.active  = false;
				input.y.active  = false;
				input.x2.active = false;
				input.y2.active = false;

				if (!isFullscreen) {
					if (GUIUtility.hotControl == controlID) {
						// Release the mouse.
						GUIUtility.hotControl = 0;
					}
				}
			}

			input.alt = Event.current.alt;

			if (isFullscreen || isMouse(t)) {
				if (input.x.active || input.y.active) {
					// Only the main area needs clamping. For the side strips, pixToJoy already
					// saturates to -1 or 1 beyond the edges.
					float px = Mathf.Clamp(mousePos.x, xyRect.x, xyRect.xMax);
					float py = Mathf.Clamp(mousePos.y, xyRect.y, xyRect.yMax);
					input.x.v = pixToJoy(px, xyRect.x, xyRect.width);
					input.y.v = pixToJoy(py, xyRect.y, xyRect.height);
				}
				if (input.x2.active) {
					input.x2.v = pixToJoy(mousePos.x, x2Rect.x, x2Rect.width);
				}
				if (input.y2.active) {
					input.y2.v = pixToJoy(mousePos.y, y2Rect.y, y2Rect.height);
				}
			}

			// Enough data-munching, go draw.

			// Fading in fullscreen mode throws off the drawing stuff.
			// Save the color and restore before bailing.
			Color saveColor = GUI.color;

			bool bailout = false;
			if(this.animEndTime != null) {
				float now = Time.time;
				// InverseLerp clamps to 0..1, so alpha falls from 1 to 1 - minTransparency over 2
				// seconds and then holds. For example, a minTransparency of 0.8 leaves alpha at
				// 0.2.
				float fadeProgress = Mathf.InverseLerp(this.animStartTime, this.animEndTime.Value, now);

				this.guiAlpha = 1f - Mathf.Lerp(0f, ourstate.minTransparency, fadeProgress);
				// At zero alpha all drawing is skipped. GUI.color is still restored below.
				if (Mathf.Approximately(this.guiAlpha, 0f)) {
					bailout = true;
				} else {
					GUI.color *= new Color(1f, 1f, 1f, this.guiAlpha);
				}
			}

			if (!bailout) {

				Cursors stickEntry = cursorMap[getStickMode()];
				if (!isFullscreen) {
					LayoutJoystickRects();
				} else {
					xyRect.x = 0f;
					xyRect.y = 0f;
					xyRect.width = minsize.x;
					xyRect.height = minsize.y;
				}

				drawKeyboardLimit(xyRect, keyboardLimit);
				drawDeadZone(xyRect, xStick, yStick);

				drawTrim(xyRect, xStick.trim(state), yStick.trim(state));

				drawCursor(xyRect,
					new Vector2(xStick.get(state, estate), yStick.get(state, estate)),
					state, estate,
					stickEntry.xy);

				if (!isFullscreen && stickEntry.x2 != null) {
					drawDeadZone(x2Rect, x2Stick, null);
					drawTrim(x2Rect, x2Stick.trim(state), 0f);
					drawCursor(
							x2Rect,
							new Vector2(x2Stick.get(state, estate), 0f),
							state, estate,
							stickEntry.x2);
				}

				if (!isFullscreen && stickEntry.y2 != null) {
					drawDeadZone(y2Rect, null, y2Stick);
					drawTrim(y2Rect, 0f, y2Stick.trim(state));
					drawCursor(
							y2Rect,
							new Vector2(0f, y2Stick.get(state, estate)),
							state, estate,
							stickEntry.y2);
				}

				if (!isFullscreen) {
					textMarkers();
				}
			}

			GUI.color = saveColor;
		}

		private void LayoutJoystickRects() {
			Event evt = Event.current;
			Cursors stickEntry = cursorMap[getStickMode()];

			int gap = 12;

			// Set the heights, sizes with some GUILayout singing and dancing.
			GUILayout.BeginVertical();
			GUILayout.Space(gap);
				GUILayout.BeginHorizontal();
					GUILayout.BeginVertical();
						GUIStyle boxNice = new GUIStyle(GUI.skin.box);
						boxNice.alignment = TextAnchor.UpperLeft;
						GUILayout.Box("", boxNice, GUILayout.MinWidth(minsize.x), GUILayout.MinHeight(minsize.y));
						// Rects are captured only on Repaint. During the Layout pass, GetLastRect
						// does not yet hold the final rect.
						if (evt.type == EventType.Repaint) {
							this.xyRect = GUILayoutUtility.GetLastRect();
						}
						GUILayout.Space(gap);
						if (stickEntry.x2 != null) {
							GUILayout.Space(gap);
							// Side strips are at least three dead radii thick so the 2 *
							// deadRadius band fits inside them.
							GUILayout.Box(
								"",
								GUILayout.MinWidth(minsize.x),
								GUILayout.MinHeight(ourstate.deadRadius * 3));
							if (evt.type == EventType.Repaint) {
								this.x2Rect = GUILayoutUtility.GetLastRect();
							}
						} else {
							this.x2Rect = default(Rect);
						}
					GUILayout.EndVertical();

					GUILayout.Space(gap);

					if (stickEntry.y2 != null) {
						GUILayout.Box(
							"",
							GUILayout.MinWidth(ourstate.deadRadius * 3), 
							GUILayout.Height(minsize.y));
						if (evt.type == EventType.Repaint) {
							this.y2Rect = GUILayoutUtility.GetLastRect();
						}
						GUILayout.Space(gap);
					} else {
						// Clearing y2Rect stops a mode without a y2 strip from hitting the old
						// strip's area.
						this.y2Rect = default(Rect);
					}
				GUILayout.EndHorizontal();

				GUILayout.Space(gap);
			GUILayout.EndVertical();
		}

		// Draw cursor pointing at a thing.
		// The 3-separate-entry things with "lagging" yaw and roll is because
		// that is how KSP displays things. Rolling the craft is drawn
		// separatey from the pitch, etc.. We should do that too because we are
		// faithful.
		private void drawCursor(
				Rect rect, Vector2 rtarget,
				FlightCtrlState state, EVAControlState estate,
				CursorInfo cinfo) {
			// All cursors are drawn at 70% size.
			float ds = 0.7f;

			Color saveColor = GUI.color;
			Matrix4x4 saveMatrix = GUI.matrix;

			GUI.color = new Color(0.6f, 0.6f, 0.7f, this.guiAlpha * this.guiAlpha);

			StickAxis pitchStick = cinfo.pitch;
			StickAxis yawStick   = cinfo.yaw;
			StickAxis rollStick  = cinfo.roll;

			// cursors[0] is read without a length check, so every CursorInfo needs at least one
			// texture.
			TextureCursor pc = cinfo.cursors[0];
			TextureCursor yc = cinfo.cursors.Length <= 1 ? null : cinfo.cursors[1];
			TextureCursor rc = cinfo.cursors.Length <= 2 ? null : cinfo.cursors[2];

			// Pitch is drawn with the second cursor. Without it, there is no pitch cursor.
			if (yc == null) { pitchStick = null; }
			// Yaw is drawn with the third cursor. Without it, there is no yaw cursor.
			if (rc == null) { yawStick   = null; }

			float yaw   = yawStick   == null ? 0 : yawStick  .get(state, estate);
			float pitch = pitchStick == null ? 0 : pitchStick.get(state, estate);
			float roll  = rollStick  == null ? 0 : rollStick .get(state, estate);

			// A roll of ±1 rotates all cursors by ±45 degrees.
			float rot = 45f * roll;

			Vector2 target = target2Pix(rect, rtarget.x, rtarget.y);

			// This replaces the matrix stack with a forked matrix with some bits changes.
			if (Mathf.Abs(pitch) > 0f) {
				float k = yaw;
				if (rc != null) {
					// Yaw shear on the pitch cursor is scaled by the third texture's width plus
					// height over the second texture's width.
					k = yaw * (rc.texture.width + rc.texture.height) / yc.texture.width;
				}
				this.SheerAroundPivot(1f * ds, pitch * ds, -k * ds, 0f, rot, target);

				Matrix4x4 trans1 = Matrix4x4.identity;
				Matrix4x4 trans2 = Matrix4x4.identity;
				trans1[0,3] = target.x;
				trans1[1,3] = target.y;
				trans1[2,3] = 0f;
				trans2[0,3] = -yc.offset.x;
				trans2[1,3] = -yc.offset.y;
				trans2[2,3] = 0f;

				// Subtracting the offset puts the texture's hot spot on the target.
				GUI.matrix = GUI.matrix * trans1;
				GUI.matrix = GUI.matrix * trans2;
				Rect crect = new Rect(0, 0, yc.texture.width, yc.texture.height);
				GUI.DrawTexture(crect, yc.texture);
			}

			// SheerAroundPivot multiplies onto the current matrix, so it is restored before each
			// cursor. The draw order is pitch, then yaw, then the main cursor on top.
			GUI.matrix = saveMatrix;

			if (Mathf.Abs(yaw) > 0f) {
				this.SheerAroundPivot(yaw * ds, 1f * ds, 0f, -pitch * ds, rot, target);

				Matrix4x4 trans1 = Matrix4x4.identity;
				Matrix4x4 trans2 = Matrix4x4.identity;
				trans1[0,3] = target.x;
				trans1[1,3] = target.y;
				trans1[2,3] = 0f;
				trans2[0,3] = -rc.offset.x;
				trans2[1,3] = -rc.offset.y;
				trans2[2,3] = 0f;

				GUI.matrix = GUI.matrix * trans1;
				GUI.matrix = GUI.matrix * trans2;
				Rect crect = new Rect(0, 0, rc.texture.width, rc.texture.height);
				GUI.DrawTexture(crect, rc.texture);
			}

			GUI.matrix = saveMatrix;

			if (pc != null) {
				this.SheerAroundPivot(1f * ds, 1f * ds, 0f, 0f, rot, target);

				Matrix4x4 trans1 = Matrix4x4.identity;
				Matrix4x4 trans2 = Matrix4x4.identity;
				trans1[0,3] = target.x;
				trans1[1,3] = target.y;
				trans1[2,3] = 0f;
				trans2[0,3] = -pc.offset.x;
				trans2[1,3] = -pc.offset.y;
				trans2[2,3] = 0f;
				GUI.matrix = GUI.matrix * trans1;
				GUI.matrix = GUI.matrix * trans2;
				Rect crect = new Rect(0, 0, pc.texture.width, pc.texture.height);
				GUI.DrawTexture(crect, pc.texture);
			}

			GUI.matrix = saveMatrix;
			GUI.color = saveColor;
		}

private void SheerAroundPivot(float xscale, float yscale, float xsheer, float ysheer, float rot, Vector2 target) {
	// Moved to screens.
	Vector2 crot = GUIUtility.GUIToScreenPoint(target);
	// target is converted to screen space because the matrix is applied in front of GUI.matrix.
	// Read right to left, it moves the pivot to the origin, shears, scales, rotates, then moves
	// back.
	Matrix4x4 op = Matrix4x4.TRS(
		crot,
		Quaternion.Euler(new Vector3(0f, 0f, rot)),
		new Vector3(xscale, yscale, 1f)) * Sheer4x4(xsheer, ysheer) *
		Translate4x4(-crot);

	GUI.matrix = op * GUI.matrix;
}

		private Matrix4x4 Rotate4x4(float rot) {
			float srot = Mathf.Sin(rot);
			float crot = Mathf.Sin(rot);
			Matrix4x4 cop = Matrix4x4.identity;
			cop[0,0] =  srot;
			cop[0,1] = -crot;
			cop[1,0] =  crot;
			cop[1,1] =  srot;
			return cop;
		}
		public static Matrix4x4 Translate4x4(Vector3 t) {
			Matrix4x4 cop = Matrix4x4.identity;
			cop[0,3] = t.x;
			cop[1,3] = t.y;
			cop[2,3] = t.z;
			return cop;
		}
		private static Matrix4x4 Sheer4x4(float x, float y) {
			Matrix4x4 m = Matrix4x4.identity;
			m[0,1] = x;
			m[1,0] = y;
			return m;
		}

		// Draw the key labels of the keyboard controls.
		private void textMarkers() {
			this.drawXTextMarkers(xyRect, xStick);
			this.drawYTextMarkers(xyRect, yStick);
			Cursors stickEntry = this.cursorMap[this.getStickMode()];
			if (stickEntry.x2 != null) {
				this.drawXTextMarkers(x2Rect, x2Stick);
			}
			if (stickEntry.y2 != null) {
				this.drawYTextMarkers(y2Rect, y2Stick);
			}
		}

		private void drawXTextMarkers(Rect rect, StickAxis stick) {
			drawTextMarker(new Vector2(rect.x,    rect.center.y), stick.negKey(), false, true);
			drawTextMarker(new Vector2(rect.xMax, rect.center.y), stick.posKey(), false, false);
		}
		private void drawYTextMarkers(Rect rect, StickAxis stick) {
			drawTextMarker(new Vector2(rect.center.x, rect.y),    stick.negKey(), true,  true);
			drawTextMarker(new Vector2(rect.center.x, rect.yMax), stick.posKey(), true,  false);
		}

		private void drawTextMarker(Vector2 pos, string kb, bool vert, bool neg) {
			GUIStyle numStyle = new GUIStyle(GUI.skin.label);
			// Single-character labels get the larger font.
			numStyle.fontSize = kb.Length == 1 ? 12 : 10;
			numStyle.fontStyle = FontStyle.Bold;
			numStyle.normal.textColor = new Color(0.6f, 0.6f, 0.7f, this.guiAlpha);
			numStyle.alignment = TextAnchor.MiddleCenter;
			float off = 3f;

			GUIContent n = new GUIContent(kb);
			Vector2 sz = numStyle.CalcSize(n);
			Rect  nrect = new Rect(pos.x, pos.y, sz.x, sz.y);
			// Vertical markers are centred on x, and the top one sits above the edge. Horizontal
			// markers are centred on y, and the right one is shifted left so it ends at the edge.
			if (vert) {
				nrect.x -= nrect.width / 2f;
				if (neg) {
					nrect.y -= nrect.height - off;
				}
			} else {
				nrect.y -= nrect.height / 2f - off;
				if (!neg) {
					nrect.x -= nrect.width;
				}
			}
			numStyle.Draw(nrect, n, false, false, false, false);
		}

		// scale in pixel area coordinates.
		private float pixToJoy(float v, float of, float w) {
			// Maps a pixel coordinate on a span starting at of with width w to -1..1. Within
			// deadRadius of either edge it saturates to -1 or 1, and within deadRadius of the
			// centre it is 0. Between those bands it is linear over w/2 - 2*deadRadius. Example
			// with of 0, w 300 and deadRadius 10: v 230 gives (230 - 160) / 130, about 0.54; v 150
			// gives 0; v 295 gives 1.
			float deadSpot = ourstate.deadRadius;
			float rawJoy;
			if (v < of+deadSpot) {
				// From: [of           .. of+deadSpot]
				// To:   -1
				rawJoy = -1f;
			} else if (v <= of + w / 2 - deadSpot) {
				// From: [of+deadSpot  .. of+w/2-deadSpot]
				// To:   [-1           .. 0]
				rawJoy = -(of + w / 2 - deadSpot - v) / (w / 2 - 2 * deadSpot);
			} else if (v < of + w / 2 + deadSpot) {
				// From: [of+w/2-deadSpot      .. of+w/2+deadSpot]
				// To:   0
				rawJoy = 0;
			} else if (v <= of + w - deadSpot) {
				// From: [of+w/2+deadSpot  .. of+w-deadSpot]
				// To:   [0                .. 1]
				rawJoy = (v - (of + w / 2 + deadSpot)) / (w / 2 - 2 * deadSpot);
			} else {
				rawJoy = 1f;
			}

			// Squaring with the sign kept gives finer control near the centre. The 0.54 above is
			// returned as about 0.29.
			float y = rawJoy * rawJoy;
			return rawJoy < 0 ? -y : y;
		}

		// Inverse the above.
		private float joyToPix(float u2, float of, float w) {
			// Undoes the signed square with a signed square root, then places the value on the
			// live stretch. Continuing the example, 0.29 becomes about 0.54 and lands at 160 +
			// 0.54 * 130, about 230. Exactly 0 draws at the centre, and any nonzero value draws
			// outside the dead band.
			float u = u2 < 0
				? -Mathf.Sqrt(-u2)
				:  Mathf.Sqrt(u2);

			float deadSpot = ourstate.deadRadius;

			float y;
			if (u == -1f) {
				y = of;
			} else if (u < 0f) {
				y = of + w / 2f - deadSpot + u * (w / 2f- 2f * deadSpot);
			} else if (u == 0f) {
				y = of + w / 2f;
			} else if (u < 1f) {
				y = of + w / 2f + deadSpot + u * (w / 2f - 2f * deadSpot);
			} else {
				y = of + w;
			}
			return y;
		}

		// Zero out a "small" value.
		private static float zeroSmall(float v, float eps) {
			return Mathf.Abs(v) < eps ? 0 : v;
		}

		private void drawKeyboardLimit(Rect rect, float keyboardLimit) {
			if (keyboardLimit < 1) {
				Color r = new Color(0.9f, 0.6f, 0.6f, this.guiAlpha);
				// Going through joyToPix makes the box follow the response curve. With a limit of
				// 0.25, w 300 and deadRadius 10, the right edge is 160 + 0.5 * 130 = 225.
				float x1 = joyToPix(0-keyboardLimit, rect.x, rect.width);
				float x2 = joyToPix(0+keyboardLimit, rect.x, rect.width);
				float y1 = joyToPix(0-keyboardLimit, rect.y, rect.height);
				float y2 = joyToPix(0+keyboardLimit, rect.y, rect.height);
				Drawing.DrawRect(Rect.MinMaxRect(x1, y1, x2, y2), r, 1f);
			}
		}

		// Draw the dead zone in.
		private void drawDeadZone(Rect rect, StickAxis xaxis, StickAxis yaxis) {
			float deadRadius = ourstate.deadRadius;
			// Dead-zone lines use alpha cubed, cursors alpha squared and labels plain alpha. At
			// alpha 0.5 that is 0.125, 0.25 and 0.5, so the elements fade at different rates.
			Color color = new Color(0.6f, 0.6f, 0.7f, this.guiAlpha * this.guiAlpha * this.guiAlpha);
			float x1 = rect.x;
			float y1 = rect.y;
			float x2 = rect.x + rect.width / 2;
			float y2 = rect.y + rect.height / 2;
			float x3 = rect.x + rect.width;
			float y3 = rect.y + rect.height;
			float thick = 1f;
			if (xaxis != null && yaxis != null) {
				Drawing.DrawRect(Rect.MinMaxRect(x1 + deadRadius, y1 + deadRadius, x2 - deadRadius, y2 - deadRadius), color, thick);
				Drawing.DrawRect(Rect.MinMaxRect(x2 + deadRadius, y2 + deadRadius, x3 - deadRadius, y3 - deadRadius), color, thick);
				Drawing.DrawRect(Rect.MinMaxRect(x1 + deadRadius, y2 + deadRadius, x2 - deadRadius, y3 - deadRadius), color, thick);
				Drawing.DrawRect(Rect.MinMaxRect(x2 + deadRadius, y1 + deadRadius, x3 - deadRadius, y2 - deadRadius), color, thick);
				if (ourstate.fullscreen) {
					// Draw some tick markets in fullscreen mode only.
					color = new Color(0.5f, 0.9f, 0.5f, this.guiAlpha);
					thick = 2f;
					float z = Math.Min(rect.width, rect.height) * 0.05f; // tick length

					// center
					Drawing.DrawHLine(x2 - deadRadius - z,  x2 - deadRadius, y2 - deadRadius, color, thick);
					Drawing.DrawHLine(x2 + deadRadius,      x2 + deadRadius + z, y2 - deadRadius, color, thick);
					Drawing.DrawHLine(x2 - deadRadius - z,  x2 - deadRadius, y2 + deadRadius, color, thick);
					Drawing.DrawHLine(x2 + deadRadius,      x2 + deadRadius + z, y2 + deadRadius, color, thick);
					Drawing.DrawVLine(y2 - deadRadius - z,  y2 - deadRadius, x2 - deadRadius, color, thick);
					Drawing.DrawVLine(y2 + deadRadius,      y2 + deadRadius + z, x2 - deadRadius, color, thick);
					Drawing.DrawVLine(y2 - deadRadius - z,  y2 - deadRadius, x2 + deadRadius, color, thick);
					Drawing.DrawVLine(y2 + deadRadius,      y2 + deadRadius + z, x2 + deadRadius, color, thick);

					// corners
					thick = 2f;
					Drawing.DrawHLine(x1,     x1 + z, y1, color, thick);
					Drawing.DrawHLine(x3 - z, x3,     y1, color, thick);
					Drawing.DrawHLine(x1,     x1 + z, y3, color, thick);
					Drawing.DrawHLine(x3 - z, x3,     y3, color, thick);

					// edge middles
					Drawing.DrawHLine(x2 - z, x2 + z, y1, color, thick);
					Drawing.DrawHLine(x2 - z, x2 + z, y3, color, thick);
					Drawing.DrawVLine(y1, y1 + z, x1, color, thick);
					Drawing.DrawVLine(y3 - z, y3, x1, color, thick);
					Drawing.DrawVLine(y1, y1 + z, x3, color, thick);
					Drawing.DrawVLine(y3 - z, y3, x3, color, thick);

					Drawing.DrawVLine(y2 - z, y2 + z, x1, color, thick);
					Drawing.DrawVLine(y2 - z, y2 + z, x3, color, thick);
				}
			} else if (yaxis != null) {
				Drawing.DrawHLine(x1, x3, y2 - deadRadius, color, thick);
				Drawing.DrawHLine(x1, x3, y2 + deadRadius, color, thick);
			} else if (xaxis != null) {
				Drawing.DrawVLine(y1, y3, x2 - deadRadius, color, thick);
				Drawing.DrawVLine(y1, y3, x2 + deadRadius, color, thick);
			}
		}

		// Draw fixed-keyboard trim points into the gizmos.
		private void drawTrim(Rect rect, float trimx, float trimy) {
			float dr = ourstate.deadRadius;
			if (Mathf.Abs(trimx)> 0) {
				float midY = rect.y + rect.height / 2;
				float v = joyToPix(trimx, rect.x, rect.width);
				Drawing.DrawVLine(midY-dr, midY+dr, v, MyResources.trimColor, 3);
				
			}
			if (Mathf.Abs(trimy) > 0) {
				float midX = rect.x + rect.width / 2;
				float v = joyToPix(trimy, rect.y, rect.height);
				Drawing.DrawHLine(midX-dr, midX+dr, v, MyResources.trimColor, 3);
			}
		}
	}

	public class TextureCursor {
		public Texture2D texture;
		public Vector2   offset;

		public TextureCursor(Texture2D texture, Vector2 offset) {
			this.texture = texture;
			this.offset  = offset;
		}
	}
}
