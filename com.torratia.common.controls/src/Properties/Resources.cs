/*
 * Gives the part's texts by resource name through one ResourceManager made on first use. Each
 * accessor passes its own name as the key, so a renamed method and its resx entry must stay in
 * step.
 */
using System.Resources;

namespace com.torratia.common.controls.Properties
{
	/// <summary>
	/// The part's string resources, read by name from Resources.resx. A missing entry gives back
	/// its own name.
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// Cached for the rest of the process after the first read of ResourceManager.
		/// </summary>
		private static ResourceManager resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
				{
					// The base name must match the embedded resource's full name. With a wrong
					// name, GetString throws MissingManifestResourceException instead of returning
					// null.
					resourceManager = new ResourceManager("com.torratia.common.controls.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceManager;
			}
		}

		private static string GetString(string name)
		{
			return ResourceManager.GetString(name) ?? name;
		}

		internal static string GetEmailSettingsSearchFormat() { return GetString("GetEmailSettingsSearchFormat"); }
		internal static string GetNetworkTestFailedMessage() { return GetString("GetNetworkTestFailedMessage"); }
		internal static string GetManualSetupMessage() { return GetString("GetManualSetupMessage"); }
		internal static string GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC() { return GetString("GMFIOGDCBPLACEHICBMOONELNGEIDBNJOLBC"); }
		internal static string OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP() { return GetString("OGDJDHNKCEJNEGLHLLAMIDBLKEJNCIAGLDNP"); }
		internal static string JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE() { return GetString("JPFEEAHKBIIELMEIPCAKBMNLDPBMCONCCNLE"); }
		internal static string HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB() { return GetString("HHCNIANNBFHKAHFDPDLFIOFBHJMKBNAEEILB"); }
		internal static string DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP() { return GetString("DEGMFHOAFINNCBLEOPFNHCFCOAMGOBJPDACP"); }
		internal static string EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI() { return GetString("EPLKOLJNBCDKHAPOEEBCBGBBPBLLPFBIKJPI"); }
	}
}
