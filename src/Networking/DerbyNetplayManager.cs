/*
 * Exposes the registered NetplayManager as a DerbyNetplayManager, cast once on first access and
 * cached in a static field.
 */
using AlvoLor.Core;
using AlvoLor.Networking;

namespace Derby.Networking
{
	public class DerbyNetplayManager : NetplayManager
	{
		private static DerbyNetplayManager instance;

		public static DerbyNetplayManager Instance
		{
			get
			{
				if (instance == null)
					instance = (DerbyNetplayManager)AlvoLor.Core.Manager<NetplayManager>.Instance;

				return instance;
			}
		}
	}
}
