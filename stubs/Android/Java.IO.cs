// Stand-in for Java.IO (no Java VM here): files over System.IO.
using System;
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string m_path;

		public File(string pathname)
		{
			m_path = pathname;
		}

		public File(string parent, string child)
		{
			m_path = Path.Combine(parent, child);
		}

		public string AbsolutePath
		{
			// Path.GetFullPath resolves . and .. segments here, unlike Java's getAbsolutePath,
			// which keeps them.
			get { return Path.GetFullPath(m_path); }
		}
	}

	public class FileOutputStream : Java.Lang.Object
	{
		readonly FileStream m_stream;

		public FileOutputStream(string name)
		{
			m_stream = new FileStream(name, FileMode.Create, FileAccess.Write);
		}

		public void Write(byte[] buffer, int byteOffset, int byteCount)
		{
			m_stream.Write(buffer, byteOffset, byteCount);
		}

		public void Flush()
		{
			m_stream.Flush();
		}

		public void Close()
		{
			m_stream.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_stream.Dispose();
		}
	}
}
