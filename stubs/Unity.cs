// Stand-in for the parts of Unity (UnityEngine) that AlroTro calls. It is not Unity: the maths
// is real, the GUI lays elements out plainly from the top left, and what a Repaint draws is
// recorded in GUI.drawn in place of the screen. The game's side sets Event.current, Time.time,
// Screen and Input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator -(Vector2 v) { return new Vector2(-v.x, -v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		// Degrees about z, then x, then y.
		public static Quaternion Euler(Vector3 e) {
			return about(0f, 1f, 0f, e.y) * about(1f, 0f, 0f, e.x) * about(0f, 0f, 1f, e.z);
		}
		private static Quaternion about(float x, float y, float z, float degrees) {
			float a = degrees * (float)Math.PI / 360f, s = (float)Math.Sin(a);
			return new Quaternion(x * s, y * s, z * s, (float)Math.Cos(a));
		}
		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
	}

	/// <summary>
	/// A class in this stub, where Unity's Matrix4x4 is a struct, so GUI.matrix assigned from a
	/// variable shares that one object and later changes to either show in both.
	/// </summary>
	public class Matrix4x4 {
		private readonly float[] m = new float[16];

		public static Matrix4x4 identity {
			get {
				Matrix4x4 r = new Matrix4x4();
				r[0, 0] = r[1, 1] = r[2, 2] = r[3, 3] = 1f;
				return r;
			}
		}
		public float this[int row, int col] {
			get { return m[row * 4 + col]; }
			set { m[row * 4 + col] = value; }
		}
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++) {
				for (int j = 0; j < 4; j++) {
					for (int k = 0; k < 4; k++) {
						r[i, j] += a[i, k] * b[k, j];
					}
				}
			}
			return r;
		}
		// Translation, rotation and scale: scales first, then rotates, then moves.
		public static Matrix4x4 TRS(Vector3 t, Quaternion q, Vector3 s) {
			Matrix4x4 r = identity;
			float[] rot = {
				1 - 2 * (q.y * q.y + q.z * q.z), 2 * (q.x * q.y - q.z * q.w), 2 * (q.x * q.z + q.y * q.w),
				2 * (q.x * q.y + q.z * q.w), 1 - 2 * (q.x * q.x + q.z * q.z), 2 * (q.y * q.z - q.x * q.w),
				2 * (q.x * q.z - q.y * q.w), 2 * (q.y * q.z + q.x * q.w), 1 - 2 * (q.x * q.x + q.y * q.y)
			};
			float[] scale = { s.x, s.y, s.z };
			float[] move = { t.x, t.y, t.z };
			for (int i = 0; i < 3; i++) {
				for (int j = 0; j < 3; j++) {
					r[i, j] = rot[i * 3 + j] * scale[j];
				}
				r[i, 3] = move[i];
			}
			return r;
		}
		public Vector3 MultiplyPoint(Vector3 p) {
			float w = this[3, 0] * p.x + this[3, 1] * p.y + this[3, 2] * p.z + this[3, 3];
			return new Vector3(
				(this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3]) / w,
				(this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3]) / w,
				(this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]) / w);
		}
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) {
			this.x = x; this.y = y; this.width = width; this.height = height;
		}
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }
		public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
		public Vector2 size {
			get { return new Vector2(width, height); }
			set { width = value.x; height = value.y; }
		}
		public bool Contains(Vector2 p) {
			return p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
		}
		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) {
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}
		public override string ToString() {
			return string.Format("({0:0.#}, {1:0.#}, {2:0.#}, {3:0.#})", x, y, width, height);
		}
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color operator *(Color p, Color q) { return new Color(p.r * q.r, p.g * q.g, p.b * q.b, p.a * q.a); }
		public override string ToString() {
			return string.Format("rgba({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", r, g, b, a);
		}
	}

	// A blank texture of a size.
	public class Texture2D {
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public static class Mathf {
		public static float Abs(float v) { return Math.Abs(v); }
		public static float Sqrt(float v) { return (float)Math.Sqrt(v); }
		public static float Sin(float v) { return (float)Math.Sin(v); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0f, 1f); }
		public static float InverseLerp(float a, float b, float v) { return a == b ? 0f : Clamp((v - a) / (b - a), 0f, 1f); }
		/// <summary>
		/// Uses a fixed absolute tolerance of 1e-6 in this stub; Unity scales its tolerance with
		/// the larger of the two magnitudes, so large values compare more loosely there.
		/// </summary>
		public static bool Approximately(float a, float b) { return Math.Abs(a - b) < 1e-6f; }
	}

	public static class Time {
		/// <summary>
		/// A settable field here, moved only by whoever sets it; in Unity Time.time is read-only
		/// and advances by itself every frame.
		/// </summary>
		public static float time;
	}

	public static class Screen {
		/// <summary>
		/// Settable here with a fixed 1280x720 default; in Unity these are read-only and give the
		/// real window size.
		/// </summary>
		public static int width = 1280, height = 720;
	}

	public enum KeyCode { A, D, E, H, I, J, K, L, N, Q, S, W, LeftShift, LeftControl }

	public static class Input {
		public static readonly bool[] mouseButtons = new bool[3];
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static bool GetMouseButton(int button) { return mouseButtons[button]; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
	}

	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, Repaint, Layout, Ignore }

	public class Event {
		private static Event currentEvent;
		// Setting the current event starts the GUI pass again: control ids and the layout.
		public static Event current {
			get { return currentEvent; }
			set {
				currentEvent = value;
				GUIUtility.restart();
				GUILayoutUtility.restart();
			}
		}
		public EventType type;
		public Vector2 mousePosition;
		public int button;
		public bool alt;

		// Mouse presses, releases and drags go only to the control that holds the mouse, if any.
		public EventType GetTypeForControl(int id) {
			bool held = type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag;
			return held && GUIUtility.hotControl != 0 && GUIUtility.hotControl != id ? EventType.Ignore : type;
		}
	}

	public enum FocusType { Passive }
	public enum FontStyle { Normal, Bold }
	public enum TextAnchor { UpperLeft, MiddleCenter }

	public class GUIStyleState {
		public Color textColor = new Color(1f, 1f, 1f, 1f);
	}

	public class GUIStyle {
		public int fontSize = 12;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other) {
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			normal.textColor = other.normal.textColor;
		}
		// A plain estimate: each character 0.6 of the font size wide, lines 1.5 of it high.
		public Vector2 CalcSize(GUIContent content) {
			return new Vector2(content.text.Length * fontSize * 0.6f, fontSize * 1.5f);
		}
		/// <summary>
		/// Ignores the hover, active, on and focus flags and always records normal.textColor;
		/// Unity's GUIStyle picks the style state from those flags.
		/// </summary>
		public void Draw(Rect rect, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) {
			GUI.record(rect, normal.textColor, content.text);
		}
	}

	public class GUIContent {
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUISkin {
		public GUIStyle label = new GUIStyle(), box = new GUIStyle();
	}

	// One thing drawn: its rect on the screen, its colour and the texture's size or the text.
	public class Drawn {
		public Rect rect;
		public Color color;
		public string what;
		public override string ToString() { return what + " " + rect + " " + color; }
	}

	public static class GUI {
		public static Color color = new Color(1f, 1f, 1f, 1f);
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static GUISkin skin = new GUISkin();
		// What was drawn, in order. The caller reads and clears it.
		public static readonly List<Drawn> drawn = new List<Drawn>();

		public static void DrawTexture(Rect rect, Texture2D texture) {
			record(rect, color, "texture " + texture.width + "x" + texture.height);
		}

		// Only a Repaint draws. The rect is the box around its corners under GUI.matrix.
		internal static void record(Rect rect, Color c, string what) {
			if (Event.current == null || Event.current.type != EventType.Repaint) {
				return;
			}
			float x1 = float.MaxValue, y1 = float.MaxValue, x2 = float.MinValue, y2 = float.MinValue;
			foreach (Vector2 p in new[] { new Vector2(rect.x, rect.y), new Vector2(rect.xMax, rect.y), new Vector2(rect.x, rect.yMax), new Vector2(rect.xMax, rect.yMax) }) {
				Vector3 s = matrix.MultiplyPoint(p);
				x1 = Math.Min(x1, s.x); y1 = Math.Min(y1, s.y);
				x2 = Math.Max(x2, s.x); y2 = Math.Max(y2, s.y);
			}
			drawn.Add(new Drawn { rect = Rect.MinMaxRect(x1, y1, x2, y2), color = c, what = what });
		}
	}

	public class GUILayoutOption {
		internal readonly bool width;
		internal readonly float size;
		internal GUILayoutOption(bool width, float size) { this.width = width; this.size = size; }
	}

	public static class GUILayout {
		public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption(true, w); }
		public static GUILayoutOption MinHeight(float h) { return new GUILayoutOption(false, h); }
		public static GUILayoutOption Height(float h) { return new GUILayoutOption(false, h); }

		public static void BeginVertical() { GUILayoutUtility.begin(true); }
		public static void EndVertical() { GUILayoutUtility.end(); }
		public static void BeginHorizontal() { GUILayoutUtility.begin(false); }
		public static void EndHorizontal() { GUILayoutUtility.end(); }

		// Empty room along the group's direction.
		public static void Space(float pixels) {
			GUILayoutUtility.place(new Vector2(pixels, pixels), true);
		}

		public static void Box(string text, params GUILayoutOption[] options) {
			Box(text, GUI.skin.box, options);
		}
		/// <summary>
		/// The style argument is ignored and the size comes only from the options, so a box with
		/// none is 0 by 0; Unity sizes a box from its style and content.
		/// </summary>
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) {
			Vector2 size = new Vector2();
			foreach (GUILayoutOption o in options) {
				if (o.width) { size.x = o.size; } else { size.y = o.size; }
			}
			GUI.record(GUILayoutUtility.place(size, false), GUI.color, "box" + text);
		}

		// The settings controls: each takes the next rect, and a left press inside it sets its value.
		public static int Toolbar(int selected, string[] texts) {
			string text = string.Join(" ", texts.Select((t, i) => i == selected ? "[" + t + "]" : t));
			Rect rect = control(texts.Length * 100f, text);
			return pressed(rect) ? (int)((Event.current.mousePosition.x - rect.x) / 100f) : selected;
		}
		public static bool Toggle(bool value, string text) {
			return pressed(control(100f, (value ? "[x] " : "[ ] ") + text)) != value;
		}
		/// <summary>
		/// Only a left press inside moves the value in this stub; Unity's slider also follows a
		/// drag while the mouse is held.
		/// </summary>
		public static float HorizontalSlider(float value, float left, float right) {
			Rect rect = control(100f, "slider " + value.ToString("0.##"));
			float at = (Event.current.mousePosition.x - rect.x) / rect.width;
			return pressed(rect) ? Mathf.Lerp(left, right, at) : value;
		}

		private static Rect control(float width, string text) {
			Rect rect = GUILayoutUtility.place(new Vector2(width, 20f), false);
			GUI.record(rect, GUI.color, text);
			return rect;
		}
		private static bool pressed(Rect rect) {
			Event e = Event.current;
			EventType t = e.GetTypeForControl(GUIUtility.GetControlID(FocusType.Passive));
			return t == EventType.MouseDown && e.button == 0 && rect.Contains(e.mousePosition);
		}
	}

	public static class GUILayoutUtility {
		private class Group {
			public bool vertical;
			public Vector2 origin, used;
		}
		private static readonly Stack<Group> groups = new Stack<Group>();
		private static Rect last;

		/// <summary>
		/// Gives the real rect in every event here, Layout included; Unity returns a placeholder
		/// rect during the Layout event.
		/// </summary>
		public static Rect GetLastRect() { return last; }

		internal static void restart() {
			groups.Clear();
			groups.Push(new Group { vertical = true });
			last = new Rect();
		}

		private static Vector2 next(Group g) {
			return g.vertical
				? new Vector2(g.origin.x, g.origin.y + g.used.y)
				: new Vector2(g.origin.x + g.used.x, g.origin.y);
		}

		// Takes the group's next rect; a space takes only the group's direction.
		internal static Rect place(Vector2 size, bool space) {
			Group g = groups.Peek();
			if (space) {
				size = g.vertical ? new Vector2(0f, size.y) : new Vector2(size.x, 0f);
			}
			Vector2 at = next(g);
			if (g.vertical) {
				g.used = new Vector2(Math.Max(g.used.x, size.x), g.used.y + size.y);
			} else {
				g.used = new Vector2(g.used.x + size.x, Math.Max(g.used.y, size.y));
			}
			last = new Rect(at.x, at.y, size.x, size.y);
			return last;
		}

		internal static void begin(bool vertical) {
			groups.Push(new Group { vertical = vertical, origin = next(groups.Peek()) });
		}

		internal static void end() {
			place(groups.Pop().used, false);
		}
	}

	public static class GUIUtility {
		public static int hotControl;
		private static int lastId;

		internal static void restart() { lastId = 0; }

		public static int GetControlID(FocusType focus) { return ++lastId; }

		// There are no windows or clips: a GUI point reaches the screen through GUI.matrix.
		public static Vector2 GUIToScreenPoint(Vector2 p) {
			Vector3 s = GUI.matrix.MultiplyPoint(p);
			return new Vector2(s.x, s.y);
		}
	}

	public class MonoBehaviour { }
}
