/*
 * Holds the Hermes message bodies, the settings that describe a machine, and the states of a
 * session. Nearly all properties are XML attributes on their message element. Some are marked
 * XmlIgnore and DataMember, so they stay out of Hermes XML and are still part of the data-contract
 * form.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MultiPlug.Ext.Hermes.Models.HermesStandard
{
    /// <summary>
    /// Members are listed in session order, from connection through both announcements and
    /// transport to disconnection.
    /// </summary>
    public enum EState
    {
        eNOT_CONNECTED,
        eSOCKET_CONNECTED,
        eSERVICE_DESCRIPTION_DOWNSTREAM,
        eNOT_AVAILABLE_NOT_READY,
        eBOARD_AVAILABLE,
        eMACHINE_READY,
        eAVAILABLE_AND_READY,
        eTRANSPORTING,
        eTRANSPORT_STOPPED,
        eTRANSPORT_FINISHED,
        eDISCONNECTED
    }

    public class ServiceDescription
    {
        [XmlAttribute, DataMember]
        public string MachineId { get; set; }

        [XmlAttribute, DataMember]
        public string LaneId { get; set; }

        /// <summary>
        /// Unlike the other attributes here, this one has no DataMember.
        /// </summary>
        [XmlAttribute]
        public string InterfaceId { get; set; }

        [XmlAttribute, DataMember]
        public string Version { get; set; }

        [DataMember]
        public SupportedFeatures SupportedFeatures { get; set; }

        /// <summary>
        /// Kept only as a setting, since XmlIgnore stops it from ever being written into a Hermes
        /// message.
        /// </summary>
        [XmlIgnore, DataMember]
        public bool ModeSMEMAAdaptor { get; set; }
    }

    /// <summary>
    /// A feature is supported when its empty element is present. The bool properties below give the
    /// same fact as true or false.
    /// </summary>
    public class SupportedFeatures
    {
        public FeatureBoardForecast FeatureBoardForecast { get; set; }

        public FeatureCheckAliveResponse FeatureCheckAliveResponse { get; set; }

        public FeatureSendBoardInfo FeatureSendBoardInfo { get; set; }

        [XmlIgnore, DataMember]
        public bool BoardForecast
        {
            get { return FeatureBoardForecast != null; }
            // Setting true keeps an element that already exists, or makes a new one. Setting false
            // removes it, so it is not written.
            set { FeatureBoardForecast = value ? FeatureBoardForecast ?? new FeatureBoardForecast() : null; }
        }

        [XmlIgnore, DataMember]
        public bool CheckAliveResponse
        {
            get { return FeatureCheckAliveResponse != null; }
            set { FeatureCheckAliveResponse = value ? FeatureCheckAliveResponse ?? new FeatureCheckAliveResponse() : null; }
        }

        [XmlIgnore, DataMember]
        public bool SendBoardInfo
        {
            get { return FeatureSendBoardInfo != null; }
            set { FeatureSendBoardInfo = value ? FeatureSendBoardInfo ?? new FeatureSendBoardInfo() : null; }
        }
    }

    public class FeatureBoardForecast
    {
    }

    public class FeatureCheckAliveResponse
    {
    }

    public class FeatureSendBoardInfo
    {
    }

    public class Board
    {
        /// <summary>
        /// A new instance is returned on every read, so a caller can change it without changing
        /// anyone else's empty board.
        /// </summary>
        public static Board Empty
        {
            get { return new Board(); }
        }

        [XmlAttribute]
        public string BoardId { get; set; }

        [XmlAttribute]
        public string BoardIdCreatedBy { get; set; }

        /// <summary>
        /// Unlike the string attributes, int and double attributes are always written, so an unset
        /// board sends FailedBoard, FlippedBoard and every size as 0.
        /// </summary>
        [XmlAttribute]
        public int FailedBoard { get; set; }

        [XmlAttribute]
        public string ProductTypeId { get; set; }

        [XmlAttribute]
        public int FlippedBoard { get; set; }

        [XmlAttribute]
        public string TopBarcode { get; set; }

        [XmlAttribute]
        public string BottomBarcode { get; set; }

        /// <summary>
        /// Length, Width and the values after it are doubles here but strings in MachineReady.
        /// </summary>
        [XmlAttribute]
        public double Length { get; set; }

        [XmlAttribute]
        public double Width { get; set; }

        [XmlAttribute]
        public double Thickness { get; set; }

        [XmlAttribute]
        public double ConveyorSpeed { get; set; }

        [XmlAttribute]
        public double TopClearanceHeight { get; set; }

        [XmlAttribute]
        public double BottomClearanceHeight { get; set; }

        [XmlAttribute]
        public double Weight { get; set; }
    }

    /// <summary>
    /// Has no XML attributes and is not referenced by any message class, so it is never part of
    /// Hermes XML.
    /// </summary>
    public class BoardInfo
    {
        public string BoardId { get; set; }

        public string Guid { get; set; }
    }

    public class CheckAlive
    {
        [XmlAttribute]
        public int Type { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    public class Notification
    {
        [XmlAttribute]
        public int NotificationCode { get; set; }

        [XmlAttribute]
        public int Severity { get; set; }

        [XmlAttribute]
        public string Description { get; set; }
    }

    public class MachineReady
    {
        /// <summary>
        /// In this message every attribute is a string. An attribute left null is not written, so
        /// each one can be left out.
        /// </summary>
        [XmlAttribute]
        public string FailedBoard { get; set; }

        [XmlAttribute]
        public string ForecastId { get; set; }

        [XmlAttribute]
        public string BoardId { get; set; }

        [XmlAttribute]
        public string ProductTypeId { get; set; }

        [XmlAttribute]
        public string FlippedBoard { get; set; }

        [XmlAttribute]
        public string Length { get; set; }

        [XmlAttribute]
        public string Width { get; set; }

        [XmlAttribute]
        public string Thickness { get; set; }

        [XmlAttribute]
        public string ConveyorSpeed { get; set; }

        [XmlAttribute]
        public string TopClearanceHeight { get; set; }

        [XmlAttribute]
        public string BottomClearanceHeight { get; set; }

        [XmlAttribute]
        public string Weight { get; set; }
    }

    /// <summary>
    /// RevokeMachineReady and RevokeBoardAvailable carry no data and are written as empty elements.
    /// </summary>
    public class RevokeMachineReady
    {
    }

    public class RevokeBoardAvailable
    {
    }

    public class StartTransport
    {
        [XmlAttribute]
        public string BoardId { get; set; }

        [XmlAttribute]
        public string ConveyorSpeed { get; set; }
    }

    public class StopTransport
    {
        /// <summary>
        /// TransferState is an int, so it is always written.
        /// </summary>
        [XmlAttribute]
        public int TransferState { get; set; }

        [XmlAttribute]
        public string BoardId { get; set; }
    }

    public class TransportFinished
    {
        [XmlAttribute]
        public int TransferState { get; set; }

        [XmlAttribute]
        public string BoardId { get; set; }
    }

    public class QueryBoardInfo
    {
        [XmlAttribute]
        public string TopBarcode { get; set; }

        [XmlAttribute]
        public string BottomBarcode { get; set; }
    }
}
