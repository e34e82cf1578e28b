/*
 * Data holders for game code redemption. One holds the status and IDs returned when a code is
 * validated; the other is a campaign record whose PackDBID names the pack the code grants.
 */
using System;

namespace TangoMeta
{

    public class GameCodeRedemption
    {
        public eGameCodeRedemptionStatus Status { get; set; }
        public UInt64 CampaignID { get; set; }
        public UInt64 BatchID { get; set; }
        public UInt64 CodeID { get; set; }

        /// <summary>
        /// Only Status and CampaignID are set here; BatchID and CodeID keep their default of 0
        /// until assigned.
        /// </summary>
        public GameCodeRedemption(eGameCodeRedemptionStatus status)
        {
            Status = status;
            CampaignID = 0;
        }
    }

    public class GameCodeCampaign
    {
        public UInt64 CampaignID { get; set; }
        /// <summary>
        /// FMetaCommandRedeemGameCode looks up the granted pack by this DBID.
        /// </summary>
        public uint PackDBID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
