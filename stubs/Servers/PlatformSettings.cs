// The stand-in meta server's platform data from settings: the game codes it redeems (TANGO_GAME_CODES: CODE=PackName
// pairs split by commas) and the router's notice it passes to each client after the hello (TANGO_ROUTER_NOTICE: a
// RoutingResultCode name, followed by ",closed" when clients may not connect).
using System;
using TangoMeta;

namespace TangoServers
{
	public static class PlatformSettings
	{
		/// <summary>Adds each code of TANGO_GAME_CODES as a campaign granting its pack, open from yesterday on, for any number of accounts.</summary>
		public static void AddGameCodes(FServerPlatformManager platform)
		{
			ulong campaignId = 0;
			foreach (string entry in FConfig.Setting("TANGO_GAME_CODES", "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				string[] parts = entry.Split('=');
				FMetaProtoPack pack = parts.Length == 2 ? FMetaProtoPackManager.GetProtoPack(parts[1]) : null;
				if (pack == null)
					FCoreUtil.Warning("Meta server: no pack for the game code {0}", entry);
				else
					platform.AddGameCode(parts[0], new GameCodeCampaign { CampaignID = ++campaignId, PackDBID = pack.DBID, Name = parts[0] }, DateTime.UtcNow.AddDays(-1), DateTime.MaxValue, 0);
			}
		}

		/// <summary>The notice TANGO_ROUTER_NOTICE names, or null.</summary>
		public static RouterNotice RouterNotice()
		{
			string[] setting = FConfig.Setting("TANGO_ROUTER_NOTICE", "").Split(',');
			RoutingResultCode code;
			if (!Enum.TryParse(setting[0], out code))
				return null;
			return new RouterNotice { ResultCode = code, CanConnect = setting.Length < 2 || setting[1] != "closed" };
		}
	}
}
