/*
 * Matches documents whose FieldPath field differs from Value.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereNotEqualToFilter : BaseFilter
    {
    }
}
