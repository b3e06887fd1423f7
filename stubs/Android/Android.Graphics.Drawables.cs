// Stand-in for Android.Graphics.Drawables (no Android SDK here): drawables that keep their colour, shape or bitmap.
using System;

namespace Android.Graphics.Drawables
{
	public enum ShapeType
	{
		Rectangle = 0,
		Oval = 1,
	}

	public class Drawable : Java.Lang.Object
	{
	}

	/// <summary>A drawable of the app's resources (Resources.GetDrawable): it keeps the resource's name.</summary>
	sealed class ResourceDrawable : Drawable
	{
		public ResourceDrawable(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }
	}

	public class GradientDrawable : Drawable
	{
		public Color Color { get; private set; }
		public int StrokeWidth { get; private set; }
		public Color StrokeColor { get; private set; }
		public ShapeType Shape { get; private set; }
		public float CornerRadius { get; private set; }

		public void SetColor(int argb)
		{
			Color = new Color(argb);
		}

		public void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}

		public void SetShape(ShapeType shape)
		{
			Shape = shape;
		}

		public void SetCornerRadius(float radius)
		{
			CornerRadius = radius;
		}
	}
}
