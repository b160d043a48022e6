/*
 * Matches documents whose FieldPath matches no element of Values.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereNotInFilter : BaseFilter
    {
    }
}
