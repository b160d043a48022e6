/*
 * Plain settings objects for a rich dialog: title and body text with their alignment, an image and
 * a link, and collections of options, image buttons, text buttons and list actions. They only hold
 * values; every member is an auto-property with no logic, so any defaults or precedence between
 * fields are decided by whatever reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using FFImageLoading.Forms;

using Newtonsoft.Json;
using RenraLin.Logging;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RenraLin.Controls
{
    public class RichDialogParameter
    {
        public string Title { get; set; }
        /// <summary>
        /// Nullable so that leaving it unset can be told apart from an explicit alignment.
        /// </summary>
        public TextAlignment? TitleAlignment { get; set; }
        public string BodyTitle { get; set; }
        public FormattedString Body { get; set; }

        public string BodyHtml { get; set; }

        public TextAlignment? BodyAlignment { get; set; }

        public string ImageSourceUrl { get; set; }
        public Uri ImageLink { get; set; }

        public string LinkText { get; set; }
        public Uri Link { get; set; }

        public Action LinkAction { get; set; }

        public Func<Task> LinkActionAsync { get; set; }

        public bool HasEditorEntry { get; set; }

        public bool AvoidHide { get; set; }

        public bool ImageViewerEnabled { get; set; }

        public IEnumerable<Option> Options { get; set; }

        public IEnumerable<ImageActionButton> ImageActionButtons { get; set; }

        public IEnumerable<TextActionButton> TextActionButtons { get; set; }

        public IEnumerable<ActionListItem> ActionsList { get; set; }
    }

    /// <summary>
    /// Shared base for the button and list item types: each carries a synchronous and an
    /// asynchronous delegate plus a disabled flag.
    /// </summary>
    public class ActionLauncher
    {
        public Action Action { get; set; }

        public Func<Task> ActionAsync { get; set; }

        public bool IsDisable { get; set; }
    }

    public class ImageActionButton : ActionLauncher
    {
        public ImageSource Image { get; set; }
    }

    public class TextActionButton : ActionLauncher
    {
        public string Text { get; set; }
    }


    public class ActionListItem : ActionLauncher
    {
        public string Text { get; set; }

        public ImageSource Image { get; set; }

        public Color SelectedBackgroundColor { get; set; }
    }

    public class Option
    {
        /// <summary>
        /// Typed as object so an option can carry a value of any type alongside its shown text.
        /// </summary>
        public object Value { get; set; }

        public string Text { get; set; }

        public bool IsChecked { get; set; }
    }
}
