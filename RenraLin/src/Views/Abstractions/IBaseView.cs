/*
 * Contract for views covering a back-button event and invoker, a loading state, and pushed and
 * popped notifications.
 */
using System;

namespace RenraLin.Views.Abstractions
{
    public interface IBaseView
    {
        event EventHandler BackButtonPressed;

        bool InvokeBackButtonPressed();

        void SetLoading(bool value);

        void InvokePopped();

        void InvokePushed();
    }
}
