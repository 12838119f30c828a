/*
 * Defines the login screen's actions: logging in with an FCM token, requesting a password reset
 * and dismissing.
 */
using System;
using Core.Presentation.Base;
using static Core.Presentation.Login.LoginPresenter;

namespace Core.Presentation.Login
{
    public interface ILoginPresenter
    {
        void LoginUser(string username, string pass, string fcmToken);

        void RequestPasswordReset(String email);

        void DismissLogin();
    }
}
