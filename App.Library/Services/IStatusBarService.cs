/*
 * Abstraction over a status bar that shows and hides a loading indicator, either at once, after a
 * delay or with text. It also shows messages, plainly or for a given TimeSpan, and hides them.
 */
using System;

namespace App.Services
{
    public interface IStatusBarService
    {
        void ShowLoadingAfter(TimeSpan span);

        void ShowLoading();

        void HideLoading();

        void ShowLoadingMessage(string text);

        void ShowMessage(string text);

        void ShowMessageFor(string text, TimeSpan span);

        void HideMessage();
    }
}
