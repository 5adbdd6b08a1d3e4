/*
 * Supplies this source's detentions gateway as one lazily created shared instance whose only
 * behaviour is to return false from _Has.
 */
using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Behaviours;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Behaviour
{
    public class DetentionsGateway : FrogExtractorLibrary.Gateways.Behaviour.DetentionsGateway
	{
		// Singleton
		private static DetentionsGateway instance;
		private Controller controller;
		private DetentionsGateway(Controller controller) { this.controller = controller; }
		/// <summary>
		/// The controller passed on the first call is kept, and the argument on every later call is
		/// ignored.
		/// </summary>
		public static DetentionsGateway Instance(Controller controller)
		{
			if (instance == null)
				instance = new DetentionsGateway(controller);
			return instance;
		}

		protected override bool _Has()
		{
            return false;
		}
	}
}
