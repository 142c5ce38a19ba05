/*
 * Tests that run the setup form and proxy validators on sample objects and compare the names of
 * the properties that fail. A filled-in form must pass, and an empty form must fail on all seven
 * fields.
 */
using SelveVik.AD.Connector.UI.Models;
using SelveVik.AD.Connector.UI.Validators;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    public class ValidatorTests
    {
        private static HubConnection ValidForm()
        {
            return new HubConnection
            {
                HubAddress = "https://hub.example.com",
                SecretKey = "secret",
                LdapServer = "dc1.corp.example.com",
                LdapUsername = "admin",
                LdapDomain = "corp.example.com",
                LdapPassword = "password",
                LdapPort = "389"
            };
        }

        /// <summary>
        /// Reduces errors to distinct property names in the order first reported, so a field
        /// failing several rules counts once.
        /// </summary>
        private static string[] Failures(HubConnection form)
        {
            return new HubConnectionValidator().Validate(form).Errors.Select(_ => _.PropertyName).Distinct().ToArray();
        }

        [Fact]
        public void TheSetupFormNeedsEachRequiredField()
        {
            Assert.Empty(Failures(ValidForm()));

            var empty = Failures(new HubConnection());
            // Assert.Equal compares arrays element by element, so the validator must report the
            // fields in this order.
            Assert.Equal(new[] { "HubAddress", "SecretKey", "LdapServer", "LdapUsername", "LdapDomain", "LdapPassword", "LdapPort" }, empty);
        }

        [Fact]
        public void TheSetupFormNeedsAUrlAndANumericPort()
        {
            var form = ValidForm();
            // Without a scheme the address fails the URL rule, and a non-digit port fails the
            // numeric rule.
            form.HubAddress = "hub.example.com";
            form.LdapPort = "ldap";

            Assert.Equal(new[] { "HubAddress", "LdapPort" }, Failures(form));
        }

        [Fact]
        public void TheProxyNeedsAValidAddress()
        {
            var validator = new ProxyValidator();

            Assert.True(validator.Validate(new ProxySettings { Address = "http://proxy.example.com:8080" }).IsValid);
            // Assert.Single also fails if any property besides Address is reported.
            Assert.Equal("Address", Assert.Single(validator.Validate(new ProxySettings()).Errors.Select(_ => _.PropertyName).Distinct()));
            // Only the scheme differs from the passing address, so the ftp scheme alone makes it
            // fail.
            Assert.False(validator.Validate(new ProxySettings { Address = "ftp://proxy.example.com" }).IsValid);
        }
    }
}
