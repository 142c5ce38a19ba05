using FluentValidation;
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Models;

namespace SelveVik.AD.Connector.UI.Validators
{
    /// <summary>
    /// The rules of the Proxy form: the address is needed, the credentials are optional.
    /// </summary>
    public class ProxyValidator : AbstractValidator<ProxySettings>
    {
        public ProxyValidator()
        {
            RuleFor(x => x.Address).NotEmpty().WithMessage("Proxy address is required.")
                .Must(UrlChecker.IsValidUrl).WithMessage("Proxy address is not a valid URL.");
        }
    }
}
