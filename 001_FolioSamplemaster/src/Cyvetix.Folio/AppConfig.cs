/*
 * Holds the app options, the main package key and the controller type registered for each
 * UIControllerType.
 */
using System;
using System.Collections.Generic;
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio
{
	public class AppConfig
	{
		public AppConfig()
		{
			Options = new OptionsList();
			Controllers = new Dictionary<UIControllerType, Type>();
		}

		public OptionsList Options { get; set; }

		// Id of the main content package ("<base>-v2").
		public string ShellPackageKey { get; set; }

		public Dictionary<UIControllerType, Type> Controllers { get; private set; }

		/// <summary>
		/// Registering the same kind again replaces the earlier type.
		/// </summary>
		public void RegisterController(Type type, UIControllerType kind)
		{
			Controllers[kind] = type;
		}
	}
}
