/*
 * Holds a section's id, fixed at construction, and a settable title and thumb.
 */
namespace Cymetra.Viewer
{
	public class Section
	{
		public Section(string id)
		{
			Id = id;
		}

		public string Id { get; private set; }

		public string Title { get; set; }

		public string Thumb { get; set; }
	}
}
