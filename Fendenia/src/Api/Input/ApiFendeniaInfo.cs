/*
 * Protobuf block with app and user context, filled in the constructor from build values, the
 * stored municipality and saved preferences. Each ApiInput builds one, so the values are read once
 * for each request object.
 */
using System;
using Fendenia.Utils;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using ProtoBuf;

namespace Fendenia.Api.Input
{
	[ProtoContract]
	public class ApiFendeniaInfo
	{
		[ProtoMember(1)] public string appVersion { get; set; }
		[ProtoMember(2)] public int appBuildNumber { get; set; }
		[ProtoMember(3)] public int municipalityId { get; set; }
		[ProtoMember(4)] public int connectorTemplateId { get; set; }
		[ProtoMember(5)] public string lang { get; set; }
		[ProtoMember(6)] public string msgHubRegId { get; set; }
		[ProtoMember(7)] public string idUtenza { get; set; }

		public ApiFendeniaInfo ()
		{
			appVersion = SysUtils.appVersion;
			appBuildNumber = SysUtils.appBuildNumber;
			
			// With no stored municipality, municipalityId becomes 0 and idUtenza an empty string
			// rather than null.
			RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
			if(municipality == null) {
				municipalityId = 0; 
				idUtenza = "";
			}
			else {
				municipalityId = municipality.municipalityId;
				idUtenza = municipality.householdId;
			}
			
			// Always 0 here, because this constructor reads no template id.
			connectorTemplateId = 0;
			// Upper-cased before sending, so a stored "it" goes out as "IT".
			lang = PrefsHelper.GetSelectedLang().ToUpper();
			msgHubRegId = PrefsHelper.GetRegistrationHubId();
		}
	}
}
