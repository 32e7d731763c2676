/*
 * Protobuf response that gathers connector data in one object of twenty-two tagged members:
 * customer identity and languages, communications and generics each paired with a ulong row
 * version, virtual bins, calendar entries, symbols, feature flags and a tree of webview services.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;
using System;

namespace Fendenia.Api.Output
{
    [ProtoContract]
    public class ApiConnectorOutputNew : ApiOutput
    {
        [ProtoMember(1)]
        public int connectorId { get; set; }
        [ProtoMember(2)]
        public int customerId { get; set; }
        [ProtoMember(3)]
        public string customerName { get; set; }
        /// <summary>
        /// Protobuf matches fields by tag number, so tag 4 has to keep its number and byte[] type
        /// for payloads that still fill it.
        /// </summary>
        [ProtoMember(4)]
        public byte[] DEPRECATED_customerLogo { get; set; }
        [ProtoMember(5)]
        public String[] supportedLangs { get; set; }
        [ProtoMember(6)]
        public string selectedLang { get; set; }
        [ProtoMember(7)]
        public ulong communicationsMaxRowversion { get; set; }
        [ProtoMember(8)]
        public List<ApiCommunication> communications { get; set; }
        [ProtoMember(9)]
        public List<ApiVirtualBin> vBins { get; set; }
        [ProtoMember(10)]
        public List<ApiCalendarEntry> calendar { get; set; }
        [ProtoMember(11)]
        public ulong genericsMaxRowversion { get; set; }
        [ProtoMember(12)]
        public List<ApiGenericNew> generics { get; set; }
        /// <summary>
        /// An array rather than a List; protobuf-net reads both as repeated fields, so the wire
        /// form is the same.
        /// </summary>
        [ProtoMember(13)]
        public ApiSym[] syms { get; set; }
        [ProtoMember(14)]
        public bool forceRelocalize { get; set; }
        [ProtoMember(15)]
        public bool environmentalRequestEnabled { get; set; }
        [ProtoMember(16)]
        public bool otocEnabled { get; set; }
        [ProtoMember(17)]
        public int otocProjectId { get; set; }
        [ProtoMember(18)]
        public bool showPub { get; set; }
        /// <summary>
        /// Each service can hold childServices, so this list is the root of a tree.
        /// </summary>
        [ProtoMember(19)]
        public List<ApiWebviewService> webviewServices { get; set; }
        [ProtoMember(20)]
        public string webviewServicesActivationPage { get; set; }
        [ProtoMember(21)]
        public string areaLogoUrl { get; set; }
        [ProtoMember(22)]
        public string subAreaName { get; set; }
    }
}
