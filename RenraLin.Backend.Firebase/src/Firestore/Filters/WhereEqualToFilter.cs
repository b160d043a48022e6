/*
 * Matches documents whose FieldPath field equals Value; Values is unused.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereEqualToFilter : BaseFilter
    {
    }
}
