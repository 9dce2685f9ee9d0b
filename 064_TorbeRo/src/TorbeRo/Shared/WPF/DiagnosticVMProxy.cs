/*
 * Validates a diagnostic view model through the proxy: it runs the base validation, then swaps the
 * results for the user email, the problem description and a log-destination key for checks that
 * depend on the model's enabled flags. All results sit in the inherited _validationResults
 * dictionary, keyed by property name, and values are read through GetMember.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using TorbeRo.Shared.DynamicProxies;
using TorbeRo.Shared.WPF;
using CYRORIO.TrayApp.Properties;

namespace TorbeRo.Shared.WPF
{
    //ReSharper disable once HollowTypeName
    [Obfuscation]
    public class DiagnosticVMProxy : DataErrorInfoProxy
    {
        private const string UserEmailPropertyName = "UserEmail";
        private const string ProblemDescriptionPropertyName = "ProblemDescription";

        public DiagnosticVMProxy(object proxiedObject) : base(proxiedObject) {}

        /// <summary>
        /// The return value comes from the dictionary count, so errors added here and those left by
        /// other properties all count.
        /// </summary>
        public override bool Validate()
        {
            var res = base.Validate();
            var diagnosticVm = (DiagnosticVM)ProxiedObject;

            if (diagnosticVm.UserEmailIsEnabled)
            {
                // The old entry is removed first, so a value that is now valid leaves no stale
                // error behind.
                if (_validationResults.ContainsKey(UserEmailPropertyName))
                {
                    _validationResults.Remove(UserEmailPropertyName);
                }
                string emailError;
                if (!CheckUserEmails(GetMember(UserEmailPropertyName) as string, out emailError))
                {
                    AddValidationResult(UserEmailPropertyName, emailError);
                }
            }

            if (diagnosticVm.IsDescriptionRequired)
            {
                if (_validationResults.ContainsKey(ProblemDescriptionPropertyName))
                {
                    _validationResults.Remove(ProblemDescriptionPropertyName);
                }
                var problemDescription = GetMember(ProblemDescriptionPropertyName) as string;
                // A description is required only when tickets are enabled, and a null or empty
                // string fails.
                if (diagnosticVm.TicketIsEnabled && string.IsNullOrEmpty(problemDescription))
                {
                    AddValidationResult(ProblemDescriptionPropertyName, "Please enter the problem description");
                }
            }

            if (_validationResults.ContainsKey("SendLogsToEmailText"))
            {
                _validationResults.Remove("SendLogsToEmailText");
            }

            // At least one of email or ticket must be enabled, or this key gets an error.
            if (!diagnosticVm.UserEmailIsEnabled && !diagnosticVm.TicketIsEnabled)
            {
                AddValidationResult("SendLogsToEmailText", Resources.strLogDescriptionNoSelected_Text);
            }
            return _validationResults.Count == 0;
        }

        private static bool CheckUserEmails(string emailsStr, out string errorText)
        {
            errorText = string.Empty;
            if (!CheckEmail(emailsStr))
            {
                errorText = "Custom email addresses must be specified";
                return false;
            }
            var emails = emailsStr.Split(',');
            //ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0; i < emails.Length; i++)
            {
                if (!CheckEmail(emails[i]))
                {
                    errorText = string.Format("Uncorrect custom email addresses specified: '{0}'", emails[i]);
                    return false;
                }
            }
            return true;
        }

        private static bool CheckEmail(string email)
        {
            // This is only a shape check: the value must not be empty, must be at least 3
            // characters once trimmed, and must contain both '@' and '.', so "a@b" fails.
            return !(string.IsNullOrEmpty(email) || email.Trim().Length < 3 || !email.Contains('@') || !email.Contains('.'));
        }
    }
}
