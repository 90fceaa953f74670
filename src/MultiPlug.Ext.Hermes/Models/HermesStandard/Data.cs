/*
 * Defines the XML documents exchanged with other machines, each one a Hermes root element that
 * holds one message element. Every wrapper class maps to the same root name, so each message can
 * be written on its own while HermesRoot can hold any of them.
 */
using System;
using System.Xml.Serialization;

namespace MultiPlug.Ext.Hermes.Models.HermesStandard
{
    // The <Hermes> root element that carries each message; a message that is written gets the time of writing.
    public abstract class HermesData
    {
        private string m_Timestamp;

        [XmlAttribute]
        public string Timestamp
        {
            // The value is not stored when it is read, so an unset timestamp gives a new local
            // time on each read. The format shows year, month, day, then T and time to the
            // millisecond.
            get { return m_Timestamp ?? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff"); }
            set { m_Timestamp = value; }
        }
    }

    /// <summary>
    /// Holds an element for every message. A reader can therefore take in any incoming document and
    /// check which element is not null.
    /// </summary>
    [XmlRoot("Hermes")]
    public class HermesRoot : HermesData
    {
        public CheckAlive CheckAlive { get; set; }
        public ServiceDescription ServiceDescription { get; set; }
        /// <summary>
        /// BoardAvailable and SendBoardInfo both use Board, so they carry the same attributes under
        /// different element names.
        /// </summary>
        public Board BoardAvailable { get; set; }
        public RevokeBoardAvailable RevokeBoardAvailable { get; set; }
        public TransportFinished TransportFinished { get; set; }
        public Notification Notification { get; set; }
        public MachineReady MachineReady { get; set; }
        public RevokeMachineReady RevokeMachineReady { get; set; }
        public StartTransport StartTransport { get; set; }
        public StopTransport StopTransport { get; set; }
        public QueryBoardInfo QueryBoardInfo { get; set; }
        public Board SendBoardInfo { get; set; }
    }

    /// <summary>
    /// Each class below carries one message element. Sharing the Hermes root name means the written
    /// XML looks the same as the matching HermesRoot with one element set.
    /// </summary>
    [XmlRoot("Hermes")]
    public class CheckAliveData : HermesData
    {
        public CheckAlive CheckAlive { get; set; }
    }

    [XmlRoot("Hermes")]
    public class ServiceDescriptionData : HermesData
    {
        public ServiceDescription ServiceDescription { get; set; }
    }

    [XmlRoot("Hermes")]
    public class BoardAvailableData : HermesData
    {
        // The board queue's key, not part of the message.
        [XmlIgnore]
        public string Guid { get; set; }

        /// <summary>
        /// Only this element and the inherited Timestamp are written.
        /// </summary>
        public Board BoardAvailable { get; set; }
    }

    [XmlRoot("Hermes")]
    public class RevokeBoardAvailableData : HermesData
    {
        public RevokeBoardAvailable RevokeBoardAvailable { get; set; }
    }

    [XmlRoot("Hermes")]
    public class TransportFinishedData : HermesData
    {
        public TransportFinished TransportFinished { get; set; }
    }

    [XmlRoot("Hermes")]
    public class NotificationData : HermesData
    {
        public Notification Notification { get; set; }
    }

    [XmlRoot("Hermes")]
    public class MachineReadyData : HermesData
    {
        public MachineReady MachineReady { get; set; }
    }

    [XmlRoot("Hermes")]
    public class RevokeMachineReadyData : HermesData
    {
        public RevokeMachineReady RevokeMachineReady { get; set; }
    }

    [XmlRoot("Hermes")]
    public class StartTransportData : HermesData
    {
        public StartTransport StartTransport { get; set; }
    }

    [XmlRoot("Hermes")]
    public class StopTransportData : HermesData
    {
        public StopTransport StopTransport { get; set; }
    }

    [XmlRoot("Hermes")]
    public class QueryBoardInfoData : HermesData
    {
        public QueryBoardInfo QueryBoardInfo { get; set; }
    }

    [XmlRoot("Hermes")]
    public class SendBoardInfoData : HermesData
    {
        public Board SendBoardInfo { get; set; }
    }
}
