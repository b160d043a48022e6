/*
 * Matches documents whose FieldPath equals any element of Values.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereInFilter : BaseFilter
    {
    }
}
