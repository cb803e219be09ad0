using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.Connectors
{
    /// <summary>
    /// A string answer of the web service (for example a URL) with its result.
    /// </summary>
    public class WSStringResponse
    {
        public string Value { get; private set; }

        public WSConnectorResult Response { get; private set; }

        public WSStringResponse(string value, WSConnectorResult response)
        {
            Value = value;
            Response = response;
        }
    }
}
