// Stands in for the OCLC WorldCat Metadata API client, whose service can't be had here. Each call
// answers with the kind of response the callers read: an oclc:error element saying the service
// can't be reached.
namespace oclc_api
{
    public class oclc_api_metadata
    {
        public string Debug_Info { get; private set; } = "";
        public string LastResponseCode { get; private set; } = "";

        public void WorldCatAddRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Respond(sXml);
        }

        public void WorldCatUpdateRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Respond(sXml);
        }

        public void WorldCatAddLocalBibRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Respond(sXml);
        }

        public void WorldCatUpdateLocalBibRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Respond(sXml);
        }

        public void WorldCatDeleteLocalBibRecord(string sXml, string sSchema, string sHoldingsCode, string sInstCode)
        {
            Respond(sXml);
        }

        private void Respond(string sXml)
        {
            LastResponseCode = "<oclc:error xmlns:oclc=\"http://worldcat.org/xmlschemas/response\"><oclc:code>503</oclc:code>"
                + "<oclc:message>The WorldCat service can't be reached from here.</oclc:message></oclc:error>";
            Debug_Info = sXml + "\n" + LastResponseCode;
        }
    }
}
