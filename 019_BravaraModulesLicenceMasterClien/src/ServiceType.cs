/*
 * Selects which wrapper CreateServiceWrapper builds and which configured address it uses.
 */
namespace Bravara.Modules.LicenceMaster.Client {
	public enum ServiceType {
		Installation,
		Application,
	}
}
