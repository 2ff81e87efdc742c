/*
 * Holds the email for a password-reset request and its per-field errors. Errors raises change
 * notifications through SetProperty, while Email is a plain property.
 */
using System;

namespace QuariDex
{
    public class ForgotPasswordModel : ObservableObject
    {
        private ForgotPasswordErrors _Errors;

        public ForgotPasswordModel()
        {
            Email = String.Empty;

            Errors = null;
        }

        public string Email { get; set; }
        public ForgotPasswordErrors Errors
        {
            get { return _Errors; }
            set
            {
                SetProperty(ref _Errors, value);
            }
        }
    }

    public class ForgotPasswordErrors
    {
        public string[] Email { get; set; }
    }
}
