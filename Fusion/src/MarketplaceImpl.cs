/*
 * Caches whether the game runs in trial mode, asking the Guide only while the state is unknown,
 * and opens the marketplace for the first player.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Fusion.Interop;

namespace Fusion
{
	public class MarketplaceImpl : IMarketplace
	{
		private enum LicenceState { UNKNOWN, TRIAL, FULL };
		private LicenceState state;

		public sbyte isTrial()
		{
			if (state == LicenceState.UNKNOWN)
			{
				state = Guide.IsTrialMode ? LicenceState.TRIAL : LicenceState.FULL;
			}

			return System.Convert.ToSByte(state == LicenceState.TRIAL);
		}

		public void showMarketplace()
		{
			// Forgetting the cached state makes the next isTrial query the Guide again.
			state = LicenceState.UNKNOWN;
			Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
		}
	}
}
