namespace GarlaZa.Core.Web.Services {
	/// <summary>
	/// The web services' part of the program; its unique name prefixes the session cache keys.
	/// </summary>
	public class IntegrationService {
		private static IntegrationService m_instance = new IntegrationService();

		private IntegrationService() {
		}

		public static IntegrationService Instance {
			get {
				return m_instance;
			}
		}

		public string UniqueName {
			get {
				return "GarlaZa.Core.Web.Services";
			}
		}
	}
}
