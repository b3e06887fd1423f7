/*
 * Keys of AppConfig.Controllers; Globals.Init creates the registered type for each.
 */
namespace Cyvetix.Folio
{
	public enum UIControllerType
	{
		Custom,
		Startup,
		Primary
	}
}
