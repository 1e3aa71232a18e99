// Stand-in for Acr.UserDialogs: a toast's message and looks.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        /// <summary>
        /// Duration starts at zero in this stub, unlike Acr.UserDialogs, whose ToastConfig starts
        /// it at a non-zero default.
        /// </summary>
        public TimeSpan Duration { get; set; }
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }
    }
}
