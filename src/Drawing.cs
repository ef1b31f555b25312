/*
 * Draws outlines and straight lines with IMGUI by stretching one 1x1 white texture, tinted through
 * GUI.color, over each line's rect. Every line is centred on its coordinate, so a thickness of 2
 * covers 1 px either side of a rect's edge; fill puts GUI.color back after drawing.
 */
using UnityEngine;

namespace AlroTro {
	public static class Drawing {
		private static readonly Texture2D white = new Texture2D(1, 1);

		public static void DrawRect(Rect rect, Color color, float thick) {
			DrawHLine(rect.x, rect.xMax, rect.y, color, thick);
			DrawHLine(rect.x, rect.xMax, rect.yMax, color, thick);
			DrawVLine(rect.y, rect.yMax, rect.x, color, thick);
			DrawVLine(rect.y, rect.yMax, rect.xMax, color, thick);
		}

		public static void DrawHLine(float x1, float x2, float y, Color color, float thick) {
			fill(Rect.MinMaxRect(x1, y - thick / 2f, x2, y + thick / 2f), color);
		}

		public static void DrawVLine(float y1, float y2, float x, Color color, float thick) {
			fill(Rect.MinMaxRect(x - thick / 2f, y1, x + thick / 2f, y2), color);
		}

		private static void fill(Rect rect, Color color) {
			Color saveColor = GUI.color;
			GUI.color = color;
			GUI.DrawTexture(rect, white);
			GUI.color = saveColor;
		}
	}
}
