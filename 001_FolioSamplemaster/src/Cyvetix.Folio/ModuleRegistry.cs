using System.Collections.Generic;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio
{
	// The module types the app knows, by their type name (e.g. "va-menu").
	public class ModuleRegistry
	{
		private Dictionary<string, ModuleDefinition> _definitions = new Dictionary<string, ModuleDefinition>();

		public void Add(string type, ModuleDefinition definition)
		{
			_definitions[type] = definition;
		}

		public ModuleDefinition Find(string type)
		{
			ModuleDefinition definition;
			return _definitions.TryGetValue(type, out definition) ? definition : null;
		}
	}
}
