/*
 * Checks a HubConnection from the Setup form. The hub address must be an absolute http or https
 * URL, and the secret key and the directory server, username, domain and password must all be
 * non-empty. The port must parse as an int, which UpdateHubAsync's int.Parse depends on.
 * LdapContainer, LdapUseSSL, LdapDnsHostName and Proxy have no rules.
 */
using FluentValidation;
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Models;

namespace SelveVik.AD.Connector.UI.Validators
{
    /// <summary>
    /// The rules of the Setup form; each sits on the property that names its control.
    /// </summary>
    public class HubConnectionValidator : AbstractValidator<HubConnection>
    {
        public HubConnectionValidator()
        {
            // With FluentValidation's default cascade, both rules run, so an empty address fails
            // the URL check too and produces both messages.
            RuleFor(x => x.HubAddress).NotEmpty().WithMessage("Hub address is required.")
                .Must(UrlChecker.IsValidUrl).WithMessage("Hub address is not a valid URL.");
            RuleFor(x => x.SecretKey).NotEmpty().WithMessage("Secret key is required.");
            RuleFor(x => x.LdapServer).NotEmpty().WithMessage("Server is required.");
            RuleFor(x => x.LdapUsername).NotEmpty().WithMessage("Username is required.");
            RuleFor(x => x.LdapDomain).NotEmpty().WithMessage("Domain is required.");
            RuleFor(x => x.LdapPassword).NotEmpty().WithMessage("Password is required.");
            // int.TryParse accepts any int with surrounding spaces, so " 389 ", "0", "-5" and
            // "70000" all pass.
            RuleFor(x => x.LdapPort).NotEmpty().WithMessage("Port is required.")
                .Must(port => int.TryParse(port, out _)).WithMessage("Port must be a whole number.");
        }
    }
}
