/*
 * Groups three public string fields, Id, Version and Path, with no logic.
 */
using System;

namespace MData
{
	public class MPPreinstallPackage
	{		
		public string Id;
		
		public string Version;

		public string Path;
	}
}
