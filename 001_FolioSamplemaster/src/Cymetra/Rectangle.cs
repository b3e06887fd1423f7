/*
 * A frame given by x, y, width and height that cannot be changed outside the class;
 * Parsing.TryParseFrame builds one from four numbers.
 */
namespace Cymetra
{
	public class Rectangle
	{
		public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);

		public Rectangle(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public float X { get; private set; }

		public float Y { get; private set; }

		public float Width { get; private set; }

		public float Height { get; private set; }
	}
}
