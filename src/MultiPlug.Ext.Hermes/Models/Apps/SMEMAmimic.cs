/*
 * View model for the SMEMA mimic page, holding the ids of the three SMEMA events the page
 * subscribes to.
 */
using MultiPlug.Base;

namespace MultiPlug.Ext.Hermes.Models.Apps
{
    public class SMEMAmimic : MultiPlugBase
    {
        public string SMEMABoardAvailableEventId { get; set; }
        public string SMEMAFailedBoardAvailableEventId { get; set; }
        public string SMEMAMachineReadyEventId { get; set; }
    }
}
