/*
 * A Document whose IsAddDocumentWildcard returns true, marking the add-document placeholder in a
 * document list.
 */
namespace Zalnevan.Core.Models.NonFirebaseModels
{
    public class DocumentWildcard : Document
    {
        public override bool IsAddDocumentWildcard()
        {
            return true;
        }
    }
}
