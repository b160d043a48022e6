/*
 * Shows the virtual card view and handles a "RichDialog" message left unhandled by the base view
 * by opening the info dialog with the message's content.
 */
#pragma warning disable CS1591
using System;
using ObraLor.DTOs;
using RenraLin.DTOs;

namespace ObraLor.Views
{
	public partial class VirtualCardParentView : Base.SynoRioBaseView<ViewModels.VirtualCardViewModel>
	{
		public VirtualCardParentView (Abstractions.Services.ILoggingService loggingService = null) : base(loggingService)
		{
			InitializeComponent ();
		}

		public override async System.Threading.Tasks.Task<bool> ProcessMessageFromViewModel(ViewModelToViewMessage message)
		{
			var handled = await base.ProcessMessageFromViewModel(message);

			if (!handled && message.MessageType == "RichDialog")
			{
				var msg = message.Content as RichDialogDto;
				if (msg != null)
				{
					// The localized info toolbar text titles the dialog, while the DTO's own title
					// goes into the body.
					await infoDialog.ShowDialog(this, () => System.Threading.Tasks.Task.FromResult(new RenraLin.Controls.RichDialogParameter
					{ Title = ObraLor.Resources.Localization.AppResources.InfoToolbarItem, BodyTitle = msg.Title, BodyHtml = msg.Body, LinkText = msg.LinkText, Link = msg.LinkUri, ImageSourceUrl = msg.ImageUrl, ImageLink = msg.ImageLinkUri}), false, _loggingService);
				}
				// Set even when Content is not a RichDialogDto, so such a message still returns
				// true with no dialog shown.
				handled = true;
			}

			return handled;
		}
	}
}
