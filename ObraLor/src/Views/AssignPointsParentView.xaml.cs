/*
 * Code-behind for a view bound to AssignPointsViewModel that extends the base view's message
 * handling. Messages the base leaves unhandled and whose type is "RichDialog" are shown through
 * the infoDialog control, built from the message's RichDialogDto.
 */
using System.Threading.Tasks;
using ObraLor.ViewModels;
using RenraLin.DTOs;
using Xamarin.Forms.Xaml;
using ObraLor.Resources.Localization;
using ObraLor.DTOs;
using ObraLor.Views.Base;
using RenraLin.Controls;

namespace ObraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignPointsParentView : SynoRioBaseView<AssignPointsViewModel>
    {
        public AssignPointsParentView() : base()
        {
            InitializeComponent();
        }

        public override async Task<bool> ProcessMessageFromViewModel(ViewModelToViewMessage message)
        {
            // The base class gets first chance, so only messages it leaves unprocessed reach the
            // dialog handling below.
            var processed = await base.ProcessMessageFromViewModel(message);
            if (processed == false)
            {
                if (message.MessageType == "RichDialog")
                {
                    var richDialogDto = message.Content as RichDialogDto;
                    if (richDialogDto != null)
                    {
                        // DTO fields map one-to-one onto the dialog, and the header title comes
                        // from the localized info resource.
                        await infoDialog.ShowDialog(this, () => Task.FromResult(new RichDialogParameter()
                            {
                                Title = AppResources.InfoToolbarItem,
                                BodyTitle = richDialogDto.Title,
                                BodyHtml = richDialogDto.Body,
                                LinkText = richDialogDto.LinkText,
                                Link = richDialogDto.LinkUri,
                                ImageSourceUrl = richDialogDto.ImageUrl,
                                ImageLink = richDialogDto.ImageLinkUri
                            }), false, _loggingService);
                    }
                    // A RichDialog message counts as handled even when its Content is not a
                    // RichDialogDto and no dialog is shown.
                    processed = true;

                }
            }

            return processed;
        }
    }
}
