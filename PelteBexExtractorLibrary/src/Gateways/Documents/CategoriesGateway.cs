/*
 * Provides the document categories gateway as one shared instance whose _Has override returns
 * false unconditionally.
 */
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Documents
{
	public class CategoriesGateway : FrogExtractorLibrary.Gateways.Documents.CategoriesGateway
	{
		// Singleton
		private static CategoriesGateway instance;
		private Controller controller;
		private CategoriesGateway(Controller controller) { this.controller = controller; }
		public static CategoriesGateway Instance(Controller controller)
		{
			if (instance == null)
				instance = new CategoriesGateway(controller);
			return instance;
		}

		/// <summary>
		/// The answer is constant and does not depend on the school or the controller.
		/// </summary>
		protected override bool _Has()
		{
            return false;
		}
	}
} // End namespace
