/*
 * Carries a document's address, name, numeric source and type codes and GUID to a viewer as one
 * navigation argument; the constructor fills the public fields in argument order.
 */
using Zalnevan.Core.Models;

namespace Zalnevan.Core.ViewModels.ParametersModels
{
    public class DocViewParameters : EmptyParameters
    {
        public string _documentURL;
        public string _documentName;
        public int _source;
        public string _fileGUID;
        public int _fileType;

        public DocViewParameters(string dU, string dN, int source, string fileGUID, int fileType)
        {
            _documentURL = dU;
            _documentName = dN;
            _source = source;
            _fileGUID = fileGUID;
            _fileType = fileType;
        }
    }
}
