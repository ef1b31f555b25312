using UnityEngine;

namespace AlroTro {
	public enum JoystickPaneMode {
		PITCHYAW, YAWPITCH, PITCHYAW_ROLL, TRANSLATE, ROVER, EVA_PACK
	}

	// The cursors of a mode: the main area's and the two strips'. A null strip is not shown.
	public class Cursors {
		public CursorInfo xy;
		public CursorInfo x2;
		public CursorInfo y2;

		public Cursors(CursorInfo xy, CursorInfo x2, CursorInfo y2) {
			this.xy = xy;
			this.x2 = x2;
			this.y2 = y2;
		}
	}

	// The textures of a cursor and the axes that turn and shear it.
	public class CursorInfo {
		public TextureCursor[] cursors;
		public StickAxis pitch;
		public StickAxis yaw;
		public StickAxis roll;

		public CursorInfo(TextureCursor[] cursors, StickAxis pitch, StickAxis yaw, StickAxis roll) {
			this.cursors = cursors;
			this.pitch = pitch;
			this.yaw = yaw;
			this.roll = roll;
		}
	}

	// The mouse's hold on each stick axis, and whether Alt is down.
	public class UserInputState {
		public class Axis {
			public bool active;
			public float v;
		}

		public Axis x = new Axis();
		public Axis y = new Axis();
		public Axis x2 = new Axis();
		public Axis y2 = new Axis();
		public bool alt;
	}

	// The pane's settings.
	public class JALRIBEXState {
		public bool fullscreen = false;
		public bool smallMode = false;
		// Part of the screen that the fullscreen stick covers.
		public float fullscreenSize = 1f;
		// Pixels of the dead bands.
		public float deadRadius = 10f;
		// How far fullscreen fades.
		public float minTransparency = 0.8f;
	}

	// The EVA pack's values, written by the stick and the keys each frame.
	public class EVAControlState {
		public float x;
		public float y;
		public float z;
		public float yaw;

		public void resetForFlyit() {
			x = 0f;
			y = 0f;
			z = 0f;
			yaw = 0f;
		}
	}
}
