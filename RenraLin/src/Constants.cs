/*
 * String constants: a token, plus the topic and message-type names on which view models send
 * messages to views.
 */
namespace RenraLin
{
    public class Constants
    {
        public const string TRUE_TOKEN = "TRUE";

        public const string VIEWMODELTOVIEW_MESSAGE_TOPIC = "ViewModelToViewMessage";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_DISPLAYALERT = "DisplayAlert";
        public const string VIEWMODELTOVIEW_MESSAGE_TYPE_LOADINGRICHDIALOG = "LoadingRichDialog";
    }
}
