using UnityEngine;

namespace AlroTro {
	public static class MyResources {
		// The cursor art is missing: each cursor is a blank placeholder.
		public static readonly TextureCursor cursor_1 = blank();
		public static readonly TextureCursor cursor_2 = blank();
		public static readonly TextureCursor cursor_3 = blank();
		public static readonly TextureCursor cursor_fwd = blank();
		public static readonly TextureCursor cursor_rover_1 = blank();
		public static readonly TextureCursor cursor_rover_2 = blank();
		public static readonly TextureCursor cursor_eva_1 = blank();
		public static readonly TextureCursor cursor_eva_2 = blank();

		public static readonly Color trimColor = new Color(0.9f, 0.8f, 0.3f, 1f);

		// A 32 px blank texture with its hot spot at the centre.
		private static TextureCursor blank() {
			return new TextureCursor(new Texture2D(32, 32), new Vector2(16f, 16f));
		}
	}
}
