/*
 * Declares three external events for an SMEMA mimic: upstream machine ready, downstream board
 * available and downstream failed board available. Each instance gets a fresh GUID for every
 * event, while the Id and Description strings stay fixed. The properties have private setters, and
 * the constructor does nothing else, so the events are only readable from outside.
 */
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using System;

namespace MultiPlug.Ext.Hermes.Components.SMEMAmimic
{
    public class SMEMAmimicComponent : MultiPlug.Base.MultiPlugBase
    {
        /// <summary>
        /// The GUID is generated each time a component is constructed, so two instances never share
        /// event GUIDs even though their Ids match.
        /// </summary>
        public EventExternal MachineReadyToReceive { get; private set; } = new EventExternal
        {
                Guid = System.Guid.NewGuid().ToString(),
                Id = "SMEMA-Mimic-Upstream-Machine-Ready",
                Description = "SMEMA Mimic Upstream Machine Ready To Receive"
        };

        public EventExternal BoardAvailable { get;  private set; }    = new EventExternal
        {
            Guid = System.Guid.NewGuid().ToString(),
            Id = "SMEMA-Mimic-Downstream-Board-Available",
            Description = "SMEMA Mimic Downstream Board Available"
        };

        public EventExternal FailedBoardAvailable { get; private set; } = new EventExternal
        {
            Guid = System.Guid.NewGuid().ToString(),
            Id = "SMEMA-Mimic-Downstream-Failed-Board-Available",
            Description = "SMEMA Mimic Downstream Failed Board Available"
        };


        public SMEMAmimicComponent()
        {
        }
    }
}
