/*
 * Handles messages sent from the view model. The base view tries each message first. Only messages
 * it leaves unhandled are checked here: a "RichDialog" message opens the info dialog with the
 * DTO's title, body, link and image, and a recognition-results message passes its result to
 * DisplayImageRecognitionResults. The constructor enlarges the dialog image on devices not classed
 * as small.
 */
using System;
using System.Threading.Tasks;

using RenraLin.DTOs;
using RenraLin.Helpers;

using ObraLor.Resources.Localization;
using ObraLor.ViewModels;
using ObraLor.DTOs;
using ObraLor.Helpers;
using RenraLin.Views;
using Xamarin.Forms;
using Xamanimation;
using RenraLin.Controls;
using ObraLor.Views.Base;

namespace ObraLor.Views
{
    public partial class WasteTypesView : SynoRioBaseView<WasteTypesViewModel>
    {
        public WasteTypesView() : base(null)
        {
            InitializeComponent();

            // Larger devices get a 160 by 120 dialog image, while small devices keep the dialog's
            // own size.
            if (!Helper.IsASmallDevice())
            {
                infoDialog.ImageHeight = 120;
                infoDialog.ImageWidth = 160;
            }
        }

        public override async Task<bool> ProcessMessageFromViewModel(ViewModelToViewMessage message)
        {
            var response = await base.ProcessMessageFromViewModel(message);

            // The base view returns false when it leaves a message unhandled, and only then are
            // the cases below checked.
            if (!response)
            {
                /// RichDialog control
                if (message.MessageType == "RichDialog")
                {
                    // If Content is not a RichDialogDto, no dialog opens, but the message still
                    // counts as handled below.
                    var imageDialog = message.Content as RichDialogDto;

                    if (imageDialog != null)
                    {
                        await infoDialog.ShowDialog(
                            this, () =>
                            {
                                // The title always comes from AppResources, and the other fields
                                // are copied from the DTO. ImageViewerEnabled is true only when
                                // ImageLinkUri is null.
                                return Task.FromResult(new RichDialogParameter()
                                {
                                    Title = AppResources.InfoToolbarItem,
                                    BodyTitle = imageDialog.Title,
                                    BodyHtml = imageDialog.Body,
                                    LinkText = imageDialog.LinkText,
                                    Link = imageDialog.LinkUri,
                                    ImageSourceUrl = imageDialog.ImageUrl,
                                    ImageLink = imageDialog.ImageLinkUri,
                                    ImageViewerEnabled = imageDialog.ImageLinkUri == null
                                });
                            },
                            false,
                            _loggingService,
                            null,
                            null,
                            false);
                    }

                    response = true;
                }
                else if (message.MessageType == "WasteTypeRecognitionServiceShowResults" &&
                         message.Content is RenraLin.ImageRecognition.Models.ImageRecognitionResult result)
                {
                    // This branch runs only when Content is an ImageRecognitionResult; with any
                    // other content, response stays false.
                    await this.DisplayImageRecognitionResults(result);
                    response = true;
                }
            }

            return response;
        }
    }
}
