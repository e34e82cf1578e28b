using System;
using TangoMeta;

/// <summary>Sends the rules' analytics facts; this build has no analytics transport, so each fact is logged.</summary>
public static partial class AnalyticsHelper
{
	static void Send(string fact, params object[] fields) { FCoreUtil.Log("Analytics fact {0}: {1}", fact, string.Join(", ", fields)); }

	public static void CreateAndSendAnalyticsTransportFactTangoCraftingRecipeDetail(FMetaManager metaManager, ulong transactionID, string ingredientName, RecipeIngredientType ingredientType, int rarityDBID, uint quantity)
	{
		Send("TangoCraftingRecipeDetail", transactionID, ingredientName, ingredientType, rarityDBID, quantity);
	}

	public static void CreateAndSendAnalyticsTransportFactTangoCrafting(FMetaManager metaManager, ulong transactionID, uint stationDBID, ulong stationGDBID, int recipeDBID, string recipeName, bool started)
	{
		Send("TangoCrafting", transactionID, stationDBID, stationGDBID, recipeDBID, recipeName, started);
	}

	public static void CreateAndSendAnalyticsTransportFactTangoGameCodeRedemption(ulong accountID, ulong sessionToken, ulong campaignID, ulong batchID, ulong codeID)
	{
		Send("TangoGameCodeRedemption", accountID, campaignID, batchID, codeID);
	}

	public static void CreateAndSendAnalyticsTransportFactTangoQuestAssigned(FMetaManager metaManager, Guid questInstanceID, uint questDBID)
	{
		Send("TangoQuestAssigned", questInstanceID, questDBID);
	}

	public static void CreateAndSendAnalyticsTransportFactTangoQuestCompleted(FMetaManager metaManager, Guid questInstanceID, uint questDBID, Guid gameStateID, ulong transactionID, DateTime questCreatedOnUTC)
	{
		Send("TangoQuestCompleted", questInstanceID, questDBID, gameStateID, transactionID, questCreatedOnUTC);
	}
}

/// <summary>Global item DBIDs: the entity kind in the high 32 bits and the kind's own DBID below.</summary>
public static class FItemGDBIDHelper
{
	/// <summary>False for DBID 0, which names no item.</summary>
	public static bool GetGDBID(MetaChangeEntity entity, uint dbid, ref ulong gdbid)
	{
		if (dbid == 0)
			return false;
		gdbid = ((ulong)entity << 32) | dbid;
		return true;
	}
}
