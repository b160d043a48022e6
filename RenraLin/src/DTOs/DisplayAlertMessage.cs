/*
 * Holds the texts for an alert (title, message, two button labels) plus AcceptAction, an awaitable
 * callback taking no arguments.
 */
using System;
using System.Threading.Tasks;

namespace RenraLin.DTOs
{
    public class DisplayAlertMessage
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
        public string Accept { get;set; }

        public Func<Task> AcceptAction { get; set; }
    }
}
