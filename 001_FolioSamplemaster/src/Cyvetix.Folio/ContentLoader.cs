using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Cymetra;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using MData;
using Norralor.Models;
using Path = System.IO.Path;

namespace Cyvetix.Folio
{
	// Reads the app's configuration (assets Config.xml) and the main package's content.xml:
	// <content>
	//   <asyncDependencies><asyncDependency id="<base>-menu" clientDownload="true"/></asyncDependencies>  (read by MData)
	//   <shell><title/> <welcomeText/> <welcomeTextDate/> <options/></shell>
	//   <theme><background color="#RRGGBB"/> <options/></theme>                  options caption-color, toolbar-color, status-color
	//   <dashboard><options/> <metadata><meta key="flyout-width">0.8</meta></metadata>
	//     <widgets><widget id=""><title/> <height/> <html>file</html> <options/></widget></widgets></dashboard>
	//   <locations>
	//     <location id="1"><title/> <description/> <lat/> <lng/> <hide>false</hide> <file>omf file</file> <options/></location>
	//   </locations>
	//   <sections>
	//     <section id="main" order="1" caption="true">
	//       <module id="va-menu1" type="va-menu" title="Menu"><options/> ...the xml its repository reads...</module>
	//     </section>
	//   </sections>
	// </content>
	// <options> holds <option key="k">value</option>; with file="true" the value is a file path relative to the package
	// folder, stored full with OptionsList.SetAsFile. Paths in <file>/<html> are relative to the package folder too.
	// A location's DTOLocation is its option dto-location.
	public class ContentLoader : Parserbase
	{
		private string _path;

		public ContentLoader()
			: base(AppManager.Content.Diagnostics)
		{
		}

		public Theme Theme { get; private set; }

		public DashboardSettings Dashboard { get; private set; }

		public Locations Locations { get; private set; }

		// AppManager.Config from assets Config.xml (read through MData.MPConfig).
		public static AppConfig LoadConfig(Context context)
		{
			MPConfig file = new MPConfig(context);
			AppConfig config = new AppConfig();

			foreach (KeyValuePair<string, string> option in file.Options)
			{
				config.Options.Set(option.Key, option.Value);
			}

			config.ShellPackageKey = file.Shell.Id + "-v2";
			return config;
		}

		// Reads {contentPath}/content.xml: sets AppManager.Content.Shell (modules without their items) and fills
		// Theme, Dashboard and Locations.
		public void Load(string contentPath)
		{
			_path = contentPath;
			XElement root = XDocument.Load(Path.Combine(contentPath, "content.xml")).Root;

			XElement e = root.Element("shell");
			Shell shell = new Shell();
			shell.Title = LoadChildValue(e, "title");
			shell.WelcomeText = LoadChildValue(e, "welcomeText", false);
			shell.WelcomeTextDateEntered = LoadChildValue(e, "welcomeTextDate", false);
			shell.Options = LoadFileOptions(e);

			e = root.Element("theme");
			Theme = new Theme();
			Theme.Options = LoadFileOptions(e);
			Theme.Background.Color = Parsing.TryParseColor(LoadAttribute(e, "background", "color", true), Cymetra.UI.Color.Black);

			e = root.Element("dashboard");
			Dashboard = new DashboardSettings();
			Dashboard.Options = LoadFileOptions(e);
			foreach (XElement meta in TryParseItems(e.Element("metadata"), "meta", false))
			{
				Dashboard.Metadata.Set(LoadAttribute(meta, "key"), meta.Value);
			}
			foreach (XElement w in TryParseItems(e.Element("widgets"), "widget", false))
			{
				Widget widget = new Widget();
				widget.Id = LoadAttribute(w, "id");
				widget.Title = LoadChildValue(w, "title", false);
				widget.Height = LoadChildValue<float>(w, "height", false, 0);
				widget.Html = MakeFileValue(_path, LoadChildValue(w, "html"), "", false);
				widget.Options = LoadFileOptions(w);
				Dashboard.Widgets.Add(widget);
			}

			Locations = new Locations();
			foreach (XElement l in TryParseItems(root.Element("locations"), "location"))
			{
				Location location = new Location();
				location.Id = LoadAttribute(l, "id");
				location.Title = LoadChildValue(l, "title");
				location.Description = LoadChildValue(l, "description", false);
				location.Lat = LoadChildValue<double>(l, "lat", false, 0);
				location.Lng = LoadChildValue<double>(l, "lng", false, 0);
				location.HideLocation = LoadChildValue<bool>(l, "hide", false, false);
				location.File = MakeFileValue(_path, LoadChildValue(l, "file"), "", false);
				location.Options = LoadFileOptions(l);
				location.DTOLocation = location.Options.GetAsString("dto-location");
				Locations.All.Add(location);
			}

			foreach (XElement s in TryParseItems(root.Element("sections"), "section"))
			{
				Section section = new Section();
				section.Id = LoadAttribute(s, "id");
				section.Order = LoadAttributeAsInt(s, "order", false);
				section.EnableCaption = LoadAttributeAsBool(s, "caption", false);

				foreach (XElement m in TryParseItems(s, "module", false))
				{
					Module module = new Module();
					module.Id = LoadAttribute(m, "id");
					module.Type = LoadAttribute(m, "type");
					module.Title = LoadAttribute(m, "title", false);
					module.Section = section.Id;
					module.PackageId = Path.GetFileName(contentPath);
					module.Path = contentPath;
					module.XmlNode = m;
					module.Options = LoadFileOptions(m);
					section.Modules.Add(module);
					shell.Modules.Add(module);
				}

				shell.Sections.Add(section);
			}

			AppManager.Content.Shell = shell;
		}

		private OptionsList LoadFileOptions(XElement item)
		{
			OptionsList options = new OptionsList();

			foreach (XElement option in TryParseItems(item.Element("options"), "option", false))
			{
				string key = LoadAttribute(option, "key");

				if (LoadAttributeAsBool(option, "file", false))
				{
					options.SetAsFile(key, MakeFileValue(_path, option.Value, "", false));
				}
				else
				{
					options.Set(key, option.Value);
				}
			}

			return options;
		}
	}
}
