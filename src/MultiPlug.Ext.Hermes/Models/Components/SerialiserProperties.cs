/*
 * Settings for writing messages: the event that carries them out and the pair key for each
 * message, "value" unless set.
 */
using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Models.Components
{
    public class SerialiserProperties : MultiPlugBase
    {
        [DataMember]
        public Event WriteMessageEvent { get; set; }
        [DataMember]
        public string WriteMessageEventKey { get; set; } = "value";
    }
}
